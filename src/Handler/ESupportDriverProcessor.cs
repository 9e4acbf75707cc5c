/*
 * Routes driver-related eSupport commands to handlers that read stored scan and install data,
 * start, poll or cancel scans and installs through the driver manager plugin, or restart the
 * machine. Scans and installs run asynchronously. Each start method subscribes the shared event
 * processor to driver progress events, records the operation in the service state and job details,
 * and registers a timeout callback with the message tracker. Later status requests read the event
 * processor's shared DriverResponse. Several callers can join one scan, each with its own job id,
 * and the scan's shared data is cleared only after the last job id is removed, while
 * CanProcessRequest keeps a scan and an install from overlapping.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    /// <summary>
    /// This class will process the requests from esupport for Driver such as Scan, Install, status etc
    /// </summary>
    public class ESupportDriverProcessor : IESupportDriverProcessor
    {
        #region Private Variables...

        /// <summary>
        /// Starts the restart process and answers whether the current user has admin rights; the
        /// admin check gates every data and scan path except install.
        /// </summary>
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        /// <summary>
        /// Source of device details, last scan results, current application state and the
        /// service-state markers that CanProcessRequest reads.
        /// </summary>
        private readonly IDbHandler _dbHandler;
        private readonly IPluginResolver _pluginResolver;
        /// <summary>
        /// Keeps the list of job ids handed out for a driver scan; the scan counts as joined while
        /// any id remains, and shared data is cleared when the list empties.
        /// </summary>
        private readonly IESupportJobStatus _eSupportJobStatus;
        /// <summary>
        /// Holds the DriverResponse shared between the progress event handler and the status
        /// methods, so status replies return that same object rather than a fresh one.
        /// </summary>
        private readonly IEsupportDriverEventProcessor _eSupportDriverEventProcessor;
        /// <summary>
        /// Watches scan and install progress, calling HandleTimeOut or InstallHandleTimeOut when
        /// the registered limit passes; status polls reset it, and final replies unregister it.
        /// </summary>
        private readonly IMessageTracker _messageTracker;
        /// <summary>
        /// Set by the scan timeout callback and read on the next GetDriverScanStatus call, which
        /// turns it into a timeout error and clears it once the reply is final.
        /// </summary>
        private bool DriverScanTimeOut;
        /// <summary>
        /// Set by the install timeout callback; HandleInstallTimeout reads it to mark every file as
        /// timed out, and GetInstallationStatus clears it on a final reply.
        /// </summary>
        bool DriverInstallTimeOut = false;
        #endregion Private Variables...

        private readonly ILogger Logger = LogManager.GetLogger(typeof(ESupportDriverProcessor), null);

        /// <summary>
        /// Stores the injected collaborators as given, with no null checks, so a missing dependency
        /// only fails when a handler first uses it.
        /// </summary>
        public ESupportDriverProcessor(IPluginResolver pluginResolver, IESupportJobStatus eSupportJobStatus, IEsupportDriverEventProcessor esupportDriverEventProcessor, IMessageTracker messageTracker, IServiceWindowLauncher serviceWindowLauncher, IDbHandler dbHandler)
        {
            _pluginResolver = pluginResolver;
            _eSupportJobStatus = eSupportJobStatus;
            _eSupportDriverEventProcessor = esupportDriverEventProcessor;
            _messageTracker = messageTracker;
            _serviceWindowLauncher = serviceWindowLauncher;
            _dbHandler = dbHandler;
        }

        #region Public Methods...

        /// <summary>
        /// This will process the Request depending on the key and provide the response
        /// </summary>
        /// <param name="requestObj"></param>
        /// <returns> EsupportDriverServiceResponse</returns>

        public EsupportDriverServiceResponse ProcessRequest(EsupportRequest requestObj)
        {
            // Entry point for every driver command. Unknown keys and GetCyberProtectDetails leave
            // the default-constructed response in place, so the caller receives an empty response
            // without error.
            this.Logger.Info("Processing E-Support request for Driver Processor");

            EsupportDriverServiceResponse response = new EsupportDriverServiceResponse();

            try
            {
                switch (requestObj.CommandKey)
                {
                    case ESupportKeys.Devicedrivers:
                        response = Getdevicedrivers();
                        break;
                    case ESupportKeys.InstalledDriverDetails:
                        response = GetInstalledDriverDetails();
                        break;
                    case ESupportKeys.Restart:
                        response = RestartSystem();
                        break;
                    case ESupportKeys.RunDriverScan:
                        response = RunDriverScan(requestObj);
                        break;
                    case ESupportKeys.GetDriverScanStatus:
                        response = GetDriverScanStatus(requestObj);
                        break;
                    case ESupportKeys.CancelDriverScan:
                        response = CancelDriverScan(requestObj);
                        break;
                    case ESupportKeys.DownloadAndInstallDriver:
                        response = DownloadAndInstallDriver(requestObj);
                        break;
                    case ESupportKeys.DLLCommand:
                        response = GetInstallationStatus(requestObj);
                        break;
                    case ESupportKeys.GetCyberProtectDetails:
                        break;

                }
            }
            catch (Exception ex)
            {
                // Any exception from a handler replaces its partial response with a fresh default
                // one before the error code is added, so no half-built data leaks into the reply.
                response = DetectUtility.GetDriverServiceResponse();
                Logger.Error("Error in ProcessRequest method : " + ex.Message);
                ServiceErrorResponse.UploadLogsOnFailure();
                ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateS2DProcessRequestFailure, ref response, EDriverOperationCategory.None, ex.Message);

            }
            // Runs after the try/catch, so the service version is stamped on success, error and
            // unknown-command replies alike.
            response.BDBServiceVersion = Convert.ToString(AppConstants.Agent.DynamicValueGet("BDBServiceVersion"));
            return response;
        }
        /// <summary>
        /// Method to restart system
        /// </summary>
        /// <returns></returns>
        private EsupportDriverServiceResponse RestartSystem()
        {
            // Starts from the standard driver response; exceptions while starting the process are
            // only logged, so the caller still receives this response.
            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            try
            {
                response.ICsource = ICSource.DRIVER_SCAN.ToString();
                Logger.Info("Restart system Initiated");
                // Runs ShutDown from the system directory with the restart switch and returns
                // without waiting for the machine to go down.
                _serviceWindowLauncher.StartProcess(Path.Combine(Environment.SystemDirectory, "ShutDown"), "-r", true, null, null);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in RestartSystem method : " + ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Method to get device driver details
        /// </summary>
        /// <returns></returns>
        private EsupportDriverServiceResponse Getdevicedrivers()
        {
            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            try
            {
                // Without admin rights the reply carries an admin-check exception and success
                // false, and no stored data is read.
                if (_serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
                {
                    DeviceDetails deviceDetails = _dbHandler.DeviceDetails;
                    List<DriverScanDetails> driverScanDetails = _dbHandler.GetLastScanDriverDetail();
                    DriverScan driverScan = _dbHandler.GetLastScanDriver();
                    response.ICsource = ICSource.DRIVER_SCAN.ToString();
                    // A zero ModifiedTime means no scan has been recorded; skipping it leaves
                    // LastScanRunTime and ScanSource unset instead of reporting the Unix epoch.
                    if (driverScan.ModifiedTime > 0)
                    {
                        // The stored Unix timestamp is converted, shifted to local time and
                        // formatted as year/month/day hours:minutes:seconds with the UTC offset.
                        response.LastScanRunTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(driverScan.ModifiedTime).ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss zzz");
                        response.ScanSource = driverScan.ScanType.ToString();
                    }
                    // This reply is built entirely from stored data, so it is final at once and no
                    // follow-up polling is needed.
                    response.FinalResponse = true;

                    ProductDeviceUpdates updates = new ProductDeviceUpdates()
                    {
                        ProductScanEnabled = true,
                        ProductCode = deviceDetails.Model,
                        ServiceTag = deviceDetails.ServiceTag,
                        OSLocale = CultureInfo.CurrentUICulture.Name,
                        Error = null,
                        Message = null,
                        Status = null
                    };
                    // Fills the updates object from the last scan's driver details through the ref
                    // parameter before it is attached as the response data.
                    ProcessRequestUtility.ConstructDriverResponse(driverScanDetails, ref updates);
                    response.data = updates;
                    Logger.Debug($"Driver Service Response : {response.data}");
                }
                else
                {
                    ResponseMethods.AdminCheckFailureException adminCheckFailureException = new ResponseMethods.AdminCheckFailureException();
                    response.success = false;
                    response.Exception.Code = ResponseMethods.AdminCheckFailed;
                    response.Exception.Type = adminCheckFailureException.GetType().ToString();
                    response.Exception.Message = adminCheckFailureException.Message;
                    Logger.Error("User is not admin, " + response.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in Getdevicedrivers method :" + ex.Message);
            }
            return response;
        }

        /// <summary>
        /// This will get the installed driver details
        /// </summary>
        /// <returns></returns>
        private EsupportDriverServiceResponse GetInstalledDriverDetails()
        {
            // Same admin gate as Getdevicedrivers, but the data comes from a live query of
            // installed components rather than the last scan.
            this.Logger.Info("called GetInstalledDriverDetails method");

            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            try
            {
                if (_serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
                {
                    DeviceDetails deviceDetails = _dbHandler.DeviceDetails;
                    response.ICsource = ICSource.DRIVER_SCAN.ToString();
                    response.FinalResponse = true;

                    ProductDeviceUpdates updates = new ProductDeviceUpdates()
                    {
                        ProductCode = deviceDetails.Model,
                        ServiceTag = deviceDetails.ServiceTag,
                        OSLocale = CultureInfo.CurrentUICulture.Name,
                        Error = null,
                        Message = null,
                        Status = null
                    };
                    // InstalledDriverIds blocks on the driver manager's async call, so this
                    // request waits until the installed component list is available.
                    ProcessRequestUtility.ConstructInstallDetailsResponse(InstalledDriverIds(), ref updates);
                    response.data = updates;
                    Logger.Info($"Driver Install Response : {response.data}");
                }
                else
                {
                    ResponseMethods.AdminCheckFailureException adminCheckFailureException = new ResponseMethods.AdminCheckFailureException();
                    response.success = false;
                    response.Exception.Code = ResponseMethods.AdminCheckFailed;
                    response.Exception.Type = adminCheckFailureException.GetType().ToString();
                    response.Exception.Message = adminCheckFailureException.Message;
                    Logger.Error("User is not admin, " + response.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in GetInstalledDriverDetails method :" + ex.Message);
                // Unlike Getdevicedrivers, a failure here also records an error code in the
                // response, not just a log entry.
                ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateGetInstalledDriverDetailsProcessRequestFailure, ref response, EDriverOperationCategory.None, ex.Message);
            }

            return response;
        }

        /// <summary>
        /// This will list all the installed driverids
        /// </summary>
        /// <returns>List<string></returns>
        private List<string> InstalledDriverIds()
        {
            // A fresh request id is used only for this query; it is not added to the job details,
            // so it does not affect scan or install tracking.
            RequestDetails requestDetails = new RequestDetails()
            {
                RequestId = Guid.NewGuid().ToString(),
                ScanSource = EScanSource.User
            };

            // Blocks synchronously on the async call. If the resolved plugin is not an
            // IDriverManager, the as cast yields null and the call throws into the caller's catch.
            List<string> installedids = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)) as IDriverManager).GetInstalledComponentListAsync(requestDetails).ConfigureAwait(false).GetAwaiter().GetResult();

            // A null or empty result becomes a new empty list, so callers never receive null.
            if (installedids != null && installedids.Count > 0)
            {
                return installedids;
            }
            return new List<string>();
        }

        /// <summary>
        /// This will run the driver scan for esupport
        /// </summary>
        /// <param name="requestObj">EsupportRequest</param>
        /// <returns>EsupportDriverServiceResponse</returns>
        private EsupportDriverServiceResponse RunDriverScan(EsupportRequest requestObj)
        {
            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            try
            {
                // Marked final before any checks, so both the start acknowledgement and an admin
                // or in-progress error are returned as complete replies; scan progress is fetched
                // later through GetDriverScanStatus.
                response.FinalResponse = true;
                // Short-circuit order matters: when the user is not an admin, CanProcessRequest is
                // not called, so no stale service state is removed for a non-admin caller.
                if (IsUserAdmin(ref response) && CanProcessRequest(EDriverOperationCategory.Scan, ref response))
                {
                    Dictionary<string, string> requestArguments = CommonFunctions.GetESupportRequestParams(requestObj);
                    // Missing sessionId or domain arguments default to empty strings and are
                    // passed on to the scan as they are.
                    string sessionId = requestArguments.ContainsKey(BaseRequestArgs.sessionId.ToString()) ? requestArguments[BaseRequestArgs.sessionId.ToString()] : string.Empty;
                    string domain = requestArguments.ContainsKey(RequestArguments.domain.ToString()) ? requestArguments[RequestArguments.domain.ToString()].ToString() : string.Empty;
                    RequestDetails requestDetails = new RequestDetails()
                    {
                        RequestId = Guid.NewGuid().ToString(),
                        ScanSource = EScanSource.User,
                        LaunchContext = ELaunchContext.Local,
                    };
                    IDriverManager driverManager = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)) as IDriverManager);
                    // Must run before the job id check below; otherwise job ids left from a scan
                    // the driver manager no longer reports would make this request join a scan
                    // that is not running.
                    CheckAndRemoveInvalidJob(driverManager);

                    // An empty job id means no scan is in progress, so a new one is started;
                    // otherwise this caller only joins the running scan and receives its own job
                    // id below.
                    if (string.IsNullOrEmpty(this._eSupportJobStatus.GetJobId(ESupportJobType.DriverScan)))
                    {
                        // Resets the shared response so status polls for the new scan do not see
                        // the previous scan's final result.
                        _eSupportDriverEventProcessor.DriverResponse = DetectUtility.GetDriverServiceResponse();
                        Logger.Info("Started scan for fresh session");
                        // Unsubscribing before subscribing keeps exactly one handler attached
                        // across repeated scans, so each progress event updates the shared
                        // response once.
                        driverManager.DriverProgressChangedEvent -= new EventHandler<MessageResponse>(_eSupportDriverEventProcessor.DriverManager_DriverProgressChangedEvent);
                        driverManager.DriverProgressChangedEvent += new EventHandler<MessageResponse>(_eSupportDriverEventProcessor.DriverManager_DriverProgressChangedEvent);

                        // Recorded before the scan starts so that an install request arriving
                        // meanwhile sees a scan in progress in CanProcessRequest.
                        _dbHandler.SetServiceState(EOperationType.DriverScan);
                        // Registers HandleTimeOut with the limit 900; each status poll resets this
                        // progress, and a final reply or a cancel unregisters it.
                        _messageTracker.Register(EMessageTrackerkey.SupportAssistProgress, HandleTimeOut, 900);
                        // Started without waiting for its result; progress and the final result
                        // arrive through DriverProgressChangedEvent into the shared response.
                        driverManager.ScanAsync(requestDetails, sessionId, domain, false, null);
                    }
                    // Runs for every admitted request, including ones that join a running scan,
                    // recording its request id under the DriverScan message id that
                    // CanProcessRequest checks.
                    HandlerUtilities.AddJobDetails(requestDetails.RequestId, EApiMessageId.DriverScan);

                    // Each caller gets its own job id, which it must send back in
                    // GetDriverScanStatus so that id can be removed when the scan completes.
                    response.JobId = this._eSupportJobStatus.AddJobId(ESupportJobType.DriverScan);

                    response.SessionId = sessionId;
                    response.ICsource = ICSource.DRIVER_SCAN.ToString();
                }
            }
            catch (Exception ex)
            {
                ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateRunDriverScanProcessRequestFailure, ref response, EDriverOperationCategory.Scan, ex.Message);
                Logger.Error($"Error occurred in run driver scan {ex.Message}");
                // Clears the shared scan data after a failure so the next request starts from a
                // clean state.
                _eSupportDriverEventProcessor.ClearAllData(null, EApiMessageId.DriverScan);
                ServiceErrorResponse.UploadLogsOnFailure();
            }
            return response;
        }

        /// <summary>
        /// When the driver manager reports no current progress but scan job ids remain, those ids
        /// belong to a scan that is no longer running and are all removed.
        /// </summary>
        private void CheckAndRemoveInvalidJob(IDriverManager driverManager)
        {
            Logger.Debug($"Checking current driver progress and removing invalid job");
            // Blocks on the async progress query; a null result is taken to mean nothing is
            // running.
            var progress = driverManager.GetCurrentDriverProgressAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            List<string> jobIds = this._eSupportJobStatus.GetJobIdList(ESupportJobType.DriverScan);
            if (progress == null && jobIds.Count > 0)
            {
                foreach (var item in jobIds)
                {
                    _eSupportJobStatus.RemoveJobId(ESupportJobType.DriverScan, item);
                }
            }
        }

        /// <summary>
        /// Returns false and writes an in-progress error into the response when a conflicting
        /// operation is active. An install blocks every category, while a scan blocks only
        /// download-and-install.
        /// </summary>
        private bool CanProcessRequest(EDriverOperationCategory eDriverOperationCategory, ref EsupportDriverServiceResponse response)
        {
            List<StateInfo> stateInfoList = _dbHandler.CurrentAppState();
            // An install state counts only while job details still hold an install request id; a
            // state without one is stale, so it is removed and the request is admitted.
            if (stateInfoList.Any(item => item.OperationType == EOperationType.DriverInstall))
            {
                Logger.Debug("Checking if Driver install is in progress");
                if (string.IsNullOrWhiteSpace(HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.DriverInstall)))
                {
                    _dbHandler.RemoveServiceState(EOperationType.DriverInstall);
                    // Returns at once after clearing stale install state, so for a
                    // download-and-install request the scan state is not checked on this path.
                    return true;
                }
                Logger.Info("Currently driver install is in progress, so sending error to esupport");
                response = HandleErrorOpInPrgress(eDriverOperationCategory, response, EDriverUpdateErrorCode.DriverUpdateOperationInProgressDriverInstall);
                return false;
            }
            else
            {
                Logger.Info("No installation is in progress");
                // Scan requests may proceed while another scan runs, because RunDriverScan joins
                // it; only an install must wait for a scan to finish.
                if (eDriverOperationCategory == EDriverOperationCategory.DriverDownloadAndInstall)
                {
                    if (stateInfoList.Any(item => item.OperationType == EOperationType.DriverScan))
                    {
                        // A scan state without a scan request id in job details is stale; it is
                        // removed and the install is allowed.
                        if (string.IsNullOrWhiteSpace(HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.DriverScan)))
                        {
                            _dbHandler.RemoveServiceState(EOperationType.DriverScan);
                            return true;
                        }
                        Logger.Info("Currently driver scan  is in progress,install cannot be done. so sending error to esupport");
                        response = HandleErrorOpInPrgress(eDriverOperationCategory, response, EDriverUpdateErrorCode.DriverUpdateOperationInProgressDriverScan);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the in-progress error and attaches the driver manager's current progress, so the
        /// caller learns which operation is running and how far it has got.
        /// </summary>
        private EsupportDriverServiceResponse HandleErrorOpInPrgress(EDriverOperationCategory eDriverOperationCategory, EsupportDriverServiceResponse response, EDriverUpdateErrorCode code)
        {
            Logger.Debug("Handling error for operation in progress");
            var progress = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)) as IDriverManager).GetCurrentDriverProgressAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The error message is left empty; the error code and the attached operation info
            // describe the conflict.
            ProcessRequestUtility.CreateErrorResponse(code, ref response, eDriverOperationCategory, "");
            ProcessRequestUtility.SetOperationInfo(ref response, progress);
            return response;
        }

        /// <summary>
        /// On failure the error is always recorded under the Scan category, since RunDriverScan is
        /// the only caller.
        /// </summary>
        private bool IsUserAdmin(ref EsupportDriverServiceResponse response)
        {
            Logger.Info("Checking if user is admin or not");
            bool isAdmin = _serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
            if (!isAdmin)
            {
                ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateIsUserAdminCheckFailed, ref response, EDriverOperationCategory.Scan, "");
            }
            return isAdmin;
        }

        /// <summary>
        /// This will get the driver scan status
        /// </summary>
        /// <param name="requestObj">EsupportRequest</param>
        /// <returns>EsupportDriverServiceResponse</returns>
        private EsupportDriverServiceResponse GetDriverScanStatus(EsupportRequest requestObj)
        {
            // Stays empty when the request has no JobId argument, and the removal further down is
            // then called with an empty id.
            string jobId = string.Empty;
            // Works on the shared response that the progress event handler fills, so the fields
            // set here persist into later polls and other callers.
            EsupportDriverServiceResponse response = _eSupportDriverEventProcessor.DriverResponse;
            try
            {
                // Each poll resets the tracker's progress for the scan key, so the timeout
                // measures time since the last poll rather than since the scan started.
                _messageTracker.ResetProgress(EMessageTrackerkey.SupportAssistProgress);
                Dictionary<string, string> requestArguments = CommonFunctions.GetESupportRequestParams(requestObj);
                jobId = requestArguments.ContainsKey(RequestArguments.JobId.ToString()) ? requestArguments[RequestArguments.JobId.ToString()] : string.Empty;
                string sessionId = requestArguments.ContainsKey(RequestArguments.sessionId.ToString()) ? requestArguments[RequestArguments.sessionId.ToString()] : string.Empty;
                response.JobId = jobId;
                response.SessionId = sessionId;
                // The timeout callback only sets the flag; it becomes an error on the next poll,
                // and whether the reply ends the scan is decided by FinalResponse below.
                if (DriverScanTimeOut)
                {
                    Logger.Debug("Setting scan timeout exception");
                    ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateDriverScanTimeout, ref response, EDriverOperationCategory.Scan, "Time out occurred before scan finishes!");
                }
                // Until the event handler marks the response final, the reply carries no data, and
                // the caller keeps polling with the same job id.
                if (response.FinalResponse)
                {
                    response.ICsource = ICSource.DRIVER_SCAN.ToString();
                    DriverScanTimeOut = false;
                    // Only a successful scan reloads the stored scan results into the reply; a
                    // failed or timed-out one keeps the error that is already set.
                    if (response.success == true)
                    {
                        List<DriverScanDetails> driverScanDetails = _dbHandler.GetLastScanDriverDetail();
                        DeviceDetails deviceDetails = _dbHandler.DeviceDetails;
                        ProductDeviceUpdates updates = new ProductDeviceUpdates()
                        {
                            ProductScanEnabled = true,
                            ProductCode = deviceDetails.Model,
                            ServiceTag = deviceDetails.ServiceTag,
                            OSLocale = CultureInfo.CurrentUICulture.Name,
                            Error = null,
                            Message = null,
                            Status = null
                        };

                        ProcessRequestUtility.ConstructDriverResponse(driverScanDetails, ref updates);
                        response.data = updates;
                        // Uses the current time rather than a stored value, as the scan has just
                        // completed.
                        response.LastScanRunTime = DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss zzz");
                    }
                    // Removes only this caller's job id, so other callers that joined the same
                    // scan can still collect the final result.
                    _eSupportJobStatus.RemoveJobId(ESupportJobType.DriverScan, jobId);
                    response.ScanSource = EScanSource.User.ToString();

                    // The last caller to collect the result clears the shared data and stops the
                    // timeout tracker; earlier callers leave both in place.
                    if(string.IsNullOrEmpty(_eSupportJobStatus.GetJobId(ESupportJobType.DriverScan)))
                    {
                        Logger.Info("No job id exist");
                        _eSupportDriverEventProcessor.ClearAllData(null, EApiMessageId.DriverScan);
                        _messageTracker.UnRegister(EMessageTrackerkey.SupportAssistProgress);
                    }
                
                }
                else
                {
                    response.data = null;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in GetDriverScanStatus method :" + ex.Message);
            }
            return response;
        }

        /// <summary>
        /// This will cancel the driver scan
        /// </summary>
        /// <param name="requestObj">EsupportRequest</param>
        /// <returns>EsupportDriverServiceResponse</returns>
        private EsupportDriverServiceResponse CancelDriverScan(EsupportRequest requestObj)
        {
            // Resolved outside the try block, so a failure while resolving the plugin is not
            // caught here but in ProcessRequest.
            IDriverManager driverManager = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)) as IDriverManager);
            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            try
            {
                Dictionary<string, string> requestArguments = CommonFunctions.GetESupportRequestParams(requestObj);
                string source = requestArguments.ContainsKey(RequestArguments.source.ToString()) ? requestArguments[RequestArguments.source.ToString()] : string.Empty;
                string sessionId = requestArguments.ContainsKey(BaseRequestArgs.sessionId.ToString()) ? requestArguments[BaseRequestArgs.sessionId.ToString()] : string.Empty;
                string jobId = requestArguments.ContainsKey(RequestArguments.JobId.ToString()) ? requestArguments[RequestArguments.JobId.ToString()] : string.Empty;
                // Looks up the message id of a driver operation in progress; Unknown means nothing
                // is running, so there is nothing to cancel.
                RequestDetails requestDetails = new RequestDetails()
                {
                    RequestId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress("Driver").ToString(),
                    ScanSource = EScanSource.User
                };
                if (requestDetails.RequestId != EApiMessageId.Unknown.ToString())
                {
                    driverManager.CancelAsync(requestDetails, sessionId);
                    // Blocks for at most 60 seconds until the progress handler marks the shared
                    // response final.
                    WaitForCancel();
                }
                // The reply reports success whether or not a cancel was sent or completed, and the
                // job id, service state and tracker are cleared in every case.
                response.SessionId = sessionId;
                response.FinalResponse = true;
                response.success = true;
                // ICsource echoes the caller's source argument, which is empty when the argument
                // is missing.
                response.ICsource = source.ToString();
                response.JobId = jobId;
                _eSupportJobStatus.RemoveJobId(ESupportJobType.DriverScan, jobId);
                _dbHandler.RemoveServiceState(EOperationType.DriverScan);
                _messageTracker.UnRegister(EMessageTrackerkey.SupportAssistProgress);

            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in CancelDriverScan method :" + ex.Message);
            }

            return response;
        }

        /// <summary>
        /// This will download and install the drivers
        /// </summary>
        /// <param name="requestObj">EsupportRequest</param>
        /// <returns>EsupportDriverServiceResponse</returns>
        private EsupportDriverServiceResponse DownloadAndInstallDriver(EsupportRequest requestObj)
        {
            // Final from the start, like a scan start; installation progress is fetched later
            // through GetInstallationStatus with the DLLCommand key.
            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            response.FinalResponse = true;

            try
            {
                // Only the in-progress check gates this path; no admin check is made here.
                if (CanProcessRequest(EDriverOperationCategory.DriverDownloadAndInstall, ref response))
                {
                    IDriverManager driverManager = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)) as IDriverManager);
                    ICentralDataStore centralDataStore = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore);

                    InstallDrivers(requestObj, driverManager, centralDataStore, ref response);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in DownloadAndInstallDriver method" + ex.Message);
                ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateS2DDriverInstallProcessRequestFailure, ref response, EDriverOperationCategory.DriverDownloadAndInstall, ex.Message);
                // Clears shared install data after a failure so that a half-started install does
                // not block later requests.
                _eSupportDriverEventProcessor.ClearAllData(null, EApiMessageId.DriverInstall);
                ServiceErrorResponse.UploadLogsOnFailure();
            }

            return response;
        }
        /// <summary>
        /// This will get the installation status
        /// </summary>
        /// <param name="requestObj">EsupportRequest</param>
        /// <returns>EsupportDriverServiceResponse</returns>
        private EsupportDriverServiceResponse GetInstallationStatus(EsupportRequest requestObj)
        {
            // Reads the shared response filled by install progress events; the cancel action and
            // timeout handling below change it in place.
            EsupportDriverServiceResponse response = _eSupportDriverEventProcessor.DriverResponse;
            try
            {
                this.Logger.Info("Getting ESupport Installation Status For Drivers");
                // Each poll resets the tracker's progress for the install, so the install timeout
                // counts from the last poll.
                _messageTracker.ResetProgress(EMessageTrackerkey.SupportAssistProgress);
                Dictionary<string, string> requestArguments = CommonFunctions.GetESupportRequestParams(requestObj);
                string action = requestArguments.ContainsKey(RequestArguments.action.ToString()) ? requestArguments[RequestArguments.action.ToString()].ToString() : string.Empty;
                string sessionId = requestArguments.ContainsKey(RequestArguments.sessionId.ToString()) ? requestArguments[RequestArguments.sessionId.ToString()].ToString() : string.Empty;
                response.SessionId = sessionId;
                // Any other action, or none, is a plain status poll that returns the shared
                // response as it stands.
                if (action.Equals("cancel", StringComparison.CurrentCultureIgnoreCase))
                {
                    IDriverManager driverManager = (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)) as IDriverManager);
                    this.Logger.Info("cancel operation from Esupport");
                    RequestDetails requestDetails = new RequestDetails()
                    {
                        RequestId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress("Driver").ToString(),
                        ScanSource = EScanSource.User,
                        LaunchContext = ELaunchContext.Local
                    };
                    // Unknown from the job details lookup means nothing is running; the reply is
                    // still marked final and successful.
                    if (requestDetails.RequestId != EApiMessageId.Unknown.ToString())
                    {
                        driverManager.CancelAsync(requestDetails, sessionId);
                        WaitForCancel();
                    }
                    response.success = true;
                    response.FinalResponse = true;
                }
                // Must run before the FinalResponse check, because a timeout sets FinalResponse
                // and the reply then follows the final path below.
                HandleInstallTimeout(response);
                if (response.FinalResponse)
                {
                    DriverInstallTimeOut = false;
                    // Clearing runs on a thread-pool task and is not awaited, so it does not hold
                    // up this reply.
                    Task.Run(() =>
                    {
                        _eSupportDriverEventProcessor.ClearAllData(null, EApiMessageId.DriverInstall);

                    });
                    _messageTracker.UnRegister(EMessageTrackerkey.SupportAssistProgress);
                    Logger.Info("Final response sent and logs uploaded");
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error in Get InstallationStatus method : " + ex.Message);
                ProcessRequestUtility.CreateErrorResponse(EDriverUpdateErrorCode.DriverUpdateGetInstallationStatusProcessRequestFailure, ref response, EDriverOperationCategory.DriverDownloadAndInstall, ex.Message);
                ServiceErrorResponse.UploadLogsOnFailure();
            }
            return response;
        }

        /// <summary>
        /// Polls the shared response every five seconds for up to twelve rounds, 60 seconds in
        /// total. The event is never signalled, so each wait simply times out.
        /// </summary>
        private void WaitForCancel()
        {
            using AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            for (int i = 0; i < 12; i++)
            {
                autoResetEvent.WaitOne(TimeSpan.FromSeconds(5));
                // Leaves early once the progress handler has marked the response final; if that
                // never happens, the loop ends after the twelfth wait.
                if (_eSupportDriverEventProcessor.DriverResponse.FinalResponse)
                    break;
            }
        }

        private void HandleInstallTimeout(EsupportDriverServiceResponse response)
        {
            if (DriverInstallTimeOut)
            {
                // Converts the data object to DlmResponse by serializing and deserializing it with
                // the shared converter options.
                DlmResponse dlmObj = JsonSerializer.Deserialize<DlmResponse>(JsonSerializer.Serialize(response.data), JsonSerializerOptionsUtility.JsonSerializeConverterOptions());
                // Every file in the progress list is marked Timeout, whatever status it had
                // before.
                dlmObj.FileProgress.ForEach(x => x.Status = EDriverInstallationStatus.Timeout);
                // Data is replaced by a JSON string of the updated object rather than the object
                // itself.
                response.data = JsonSerializer.Serialize(dlmObj);
                response.FinalResponse = true;
            }

        }
        /// <summary>
        /// This will initiate the installation as the user user has started the installation
        /// </summary>
        /// <param name="requestObj">EsupportRequest</param>
        /// <param name="driverManager">IDriverManager</param>
        /// <param name="centralDataStore">ICentralDataStore</param>
        /// <param name="response">EsupportDriverServiceResponse</param>
        private void InstallDrivers(EsupportRequest requestObj, IDriverManager driverManager, ICentralDataStore centralDataStore, ref EsupportDriverServiceResponse response)
        {
            // The new request id becomes the install's key in the job details, which
            // CanProcessRequest and the cancel lookup read.
            RequestDetails requestDetails = new RequestDetails()
            {
                RequestId = Guid.NewGuid().ToString(),
                ScanSource = EScanSource.User,
                LaunchContext = ELaunchContext.Local
            };

            Dictionary<string, string> requestArguments = CommonFunctions.GetESupportRequestParams(requestObj);
            // args carries a JSON array of driver id and file unique id pairs selecting which
            // scanned drivers to install.
            string driverFiles = requestArguments.ContainsKey(RequestArguments.args.ToString()) ? requestArguments[RequestArguments.args.ToString()] : string.Empty;
            string sessionId = requestArguments.ContainsKey(RequestArguments.sessionId.ToString()) ? requestArguments[RequestArguments.sessionId.ToString()] : string.Empty;
            string locale = requestArguments.ContainsKey(RequestArguments.locale.ToString()) ? requestArguments[RequestArguments.locale.ToString()].ToString() : string.Empty;

            response.SessionId = sessionId;
            // Also outputs the filtered last scan details, and these are the only drivers passed
            // to the install.
            EDriverUpdateErrorCode errorCode = CanStartInstallation(centralDataStore, driverFiles, out List<DriverScanDetails> lastScanDriverDetails);
            if (errorCode == EDriverUpdateErrorCode.DriverUpdateDriverDetailsNotAvailable)
            {
                Logger.Error("Driver details is null. So not proceeding further");
                ProcessRequestUtility.CreateErrorResponse(errorCode, ref response, EDriverOperationCategory.DriverDownloadAndInstall, "Driver details is null.So not proceeding further");
            }
            else
            {
                Logger.Info("Starting driver installation");
                // Must precede DownloadInstallAsync so that the event subscription, job details
                // and service state exist before any progress event arrives.
                UpdateValues(driverManager, requestDetails);
                // Not awaited; the reply returned now only acknowledges the start.
                driverManager.DownloadInstallAsync(requestDetails, sessionId, lastScanDriverDetails, null, locale);
            }
        }

        /// <summary>
        /// This will verify if the installation can be initiated
        /// </summary>
        /// <param name="centralDataStore">ICentralDataStore</param>
        /// <param name="driverFiles">string</param>
        /// <param name="lastScanDriverDetails">List<DriverScanDetails></param>
        /// <returns>EDriverUpdateErrorCode</returns>
        private EDriverUpdateErrorCode CanStartInstallation(ICentralDataStore centralDataStore, string driverFiles, out List<DriverScanDetails> lastScanDriverDetails)
        {
            Logger.Info("checking if can do installation..");
            // Blocks on the async read of the last scan results from the central data store.
            lastScanDriverDetails = centralDataStore.GetLastScanDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // An empty or malformed args string makes JsonSerializer throw, which is caught in
            // DownloadAndInstallDriver and reported as an install request failure.
            List<DriverInstallData> driverList = JsonSerializer.Deserialize<List<DriverInstallData>>(driverFiles);
            // Keeps only scanned drivers whose id appears in the request. For example, scan
            // results A, B, C with a request listing only B leave the single entry B.
            lastScanDriverDetails = lastScanDriverDetails.Where(x => driverList.Any(y => y.driverId == x.DriverId.ToString())).ToList();
            lastScanDriverDetails.ForEach(x =>
            {
                // Copies the requested fileUniqueId onto each kept driver; in the example, B
                // receives the file id sent with B in args.
                x.FileUniqueId = driverList.Where(y => y.driverId == x.DriverId).Select(m => m.fileUniqueId).FirstOrDefault();
            });
            // If none of the requested ids match the last scan, the details-not-available code
            // stops the install before anything is started.
            if (lastScanDriverDetails.Count > 0)
                return EDriverUpdateErrorCode.DriverUpdateNoError;

            return EDriverUpdateErrorCode.DriverUpdateDriverDetailsNotAvailable;
        }

        /// <summary>
        /// This will update the values in database and set the variables such as driver install for operation category
        /// </summary>
        /// <param name="driverManager">IDriverManager</param>
        /// <param name="requestDetails">RequestDetails</param>
        private void UpdateValues(IDriverManager driverManager, RequestDetails requestDetails)
        {
            // Same unsubscribe-then-subscribe step as the scan path, so one handler stays attached
            // whether a scan or an install subscribed last.
            driverManager.DriverProgressChangedEvent -= new EventHandler<MessageResponse>(_eSupportDriverEventProcessor.DriverManager_DriverProgressChangedEvent);
            driverManager.DriverProgressChangedEvent += new EventHandler<MessageResponse>(_eSupportDriverEventProcessor.DriverManager_DriverProgressChangedEvent);

            HandlerUtilities.AddJobDetails(requestDetails.RequestId, EApiMessageId.DriverInstall);

            // Marks the install as running so that later scan and install requests are refused by
            // CanProcessRequest.
            _dbHandler.SetServiceState(EOperationType.DriverInstall);

            // Registers InstallHandleTimeOut with the limit 1020; GetInstallationStatus resets it
            // on each poll and unregisters it on a final reply.
            _messageTracker.Register(EMessageTrackerkey.SupportAssistProgress, InstallHandleTimeOut, 1020);
        }

        /// <summary>
        /// This will set the scan timeout
        /// </summary>
        private void HandleTimeOut()
        {
            // Only sets the flag; the error itself is produced on the next GetDriverScanStatus
            // poll.
            DriverScanTimeOut = true;
            Logger.Error("Scan time out occurred");
        }
        private void InstallHandleTimeOut()
        {
            // Only sets the flag; HandleInstallTimeout acts on it during the next
            // GetInstallationStatus poll.
            Logger.Error("Driver Install time out occurred");
            DriverInstallTimeOut = true;
        }
        #endregion Public Methods...
    }
}
