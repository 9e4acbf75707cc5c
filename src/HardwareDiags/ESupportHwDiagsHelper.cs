using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AppConstants = Torritix.SupportAssist.Client.Plugin.Esupport.Helper.AppConstants;
using InstallationUtility = Torritix.SupportAssist.Client.Plugin.Esupport.Helper.InstallationUtility;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    /// <summary>
    /// esupport hardware diags helper class
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ESupportHwDiagsHelper : IESupportHwDiagsHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ESupportHwDiagsHelper));

        /// <summary>
        /// sync object for the event registration state and device list data
        /// </summary>
        private static object _syncObject = new object();

        /// <summary>
        /// plugin sync object
        /// </summary>
        private static object _pluginSyncobj = new object();
        /// <summary>
        /// Used to read and write Diags Result to the SDi script output data file.
        /// </summary>
        private static object _syncDiagsResult = new object();
        /// <summary>
        /// represents sync object for getdevicelist
        /// </summary>
        private static object _syncEnumerationObject = new object();

        /// <summary>
        /// represents sync object for rundiags
        /// </summary>
        private static object _syncRundiagObject = new object();

        /// <summary>
        /// represents hardware diagnostics event registration
        /// </summary>
        private bool _isHardwareDiagsInitialized;


        /// <summary>
        /// Helper class to ensure thread Access for IsHardwareDiagsInitialized variable
        /// </summary>
        private bool IsHardwareEvntRegistered
        {
            get
            {
                // Both accessors lock _syncObject, the same static lock GetDataFromDeviceList
                // takes, so the flag is not read or written while that method is building
                // device-list data. The lock is static and shared by every instance of the class,
                // while the flag itself belongs to each instance.
                lock (_syncObject)
                {
                    return _isHardwareDiagsInitialized;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isHardwareDiagsInitialized = value;
                }
            }
        }

        /// <summary>
        /// gets or sets the plugin resolver
        /// </summary>
        private IPluginResolver PluginResolver { get; set; }

        /// <summary>
        /// gets or sets the message router
        /// </summary>
        private IMessageRouterManager MessageRouter { get; set; }

        /// <summary>
        /// gets or set the job status
        /// </summary>
        private Interface.IESupportJobStatus JobStatus { get; set; }

        /// <summary>
        /// gets the hardware diag plugin
        /// </summary>
        private IHardwareDiagnostics HardwareDiags
        {
            get
            {
                lock (_pluginSyncobj)
                {
                    // Each access asks the resolver again instead of keeping the result, so
                    // callers that need one instance for several steps take a local copy first, as
                    // RegisterToProgressChangeEvent does. The lock on _pluginSyncobj serialises
                    // every resolver lookup in this class, including Policy, DataStore and
                    // TpmHelper. A null result means the plugin could not be resolved, which
                    // IsHwPluginLoaded turns into an error reply.
                    return (IHardwareDiagnostics)PluginResolver.GetExternalPlugin(AppConstants.Agent, typeof(IHardwareDiagnostics), EServiceType.HardwareDiags);
                }
            }
        }

        /// <summary>
        /// gets the agent policy manager
        /// </summary>
        private IPolicyManager Policy
        {
            get
            {
                lock (_pluginSyncobj)
                {
                    // Resolved on every access like HardwareDiags. GetSelectedDeviceInfo tests it
                    // for null before asking it for script file names, whereas
                    // ProcessRunTestRequest calls GetFeatureStateAsync on it directly and blocks
                    // on the result.
                    return (IPolicyManager)PluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IPolicyManager));
                }
            }
        }

        /// <summary>
        /// gets the agent data store
        /// </summary>
        private ICentralDataStore DataStore
        {
            get
            {
                lock (_pluginSyncobj)
                {
                    // Supplies install paths, device details, app settings, app state and scan
                    // history to this class. Each use blocks on the async call through
                    // GetAwaiter().GetResult(), except UpdateCurrentAppState, which starts the
                    // save without waiting.
                    return (ICentralDataStore)PluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore));
                }
            }
        }

        /// <summary>
        /// gets tpm helper
        /// </summary>
        private ITpmHelper TpmHelper
        {
            get
            {
                lock (_pluginSyncobj)
                {
                    // SignDiagnoticTestWithTpm reads this property three times, so one signing
                    // makes three separate resolver lookups; a null result skips signing entirely.
                    return (ITpmHelper)PluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ITpmHelper));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of ESupportHwDiagsHelper class
        /// </summary>
        /// <param name="pluginResolver">represents plugin resolver</param>
        /// <param name="messageRouter">represents message router</param>
        /// <param name="eSupportJobStatus">status helper</param>
        public ESupportHwDiagsHelper(IPluginResolver pluginResolver, IMessageRouterManager messageRouter, Interface.IESupportJobStatus eSupportJobStatus)
        {
            // The three collaborators are stored before the event registration below, which hooks
            // OnMspInstallationProgressChanged to the agent so installer progress can update
            // AppConstants.InstallerProgress from construction on. The hardware progress event is
            // not subscribed here; that happens when enumeration or a test run starts.
            PluginResolver = pluginResolver;
            MessageRouter = messageRouter;
            JobStatus = eSupportJobStatus;
            RegisterMspInstallationProgressChangeEvent();
        }

        /// <summary>
        /// Method to Register the HwScan OnProgress event
        /// </summary>
        public void RegisterToProgressChangeEvent()
        {
            // Takes one snapshot of the plugin so the unsubscribe, subscribe and flag update all
            // act on the same resolved instance. The -= before += keeps the handler from being
            // attached twice to that instance if the flag was cleared while a subscription was
            // still in place. Nothing happens when the plugin is unavailable or the flag already
            // says registered; TriggerEnumeration and TriggerRunTestScan both call this before
            // starting work, so repeated calls are normally no-ops.
            IHardwareDiagnostics hardwareDiags = HardwareDiags;
            if (hardwareDiags != null && !IsHardwareEvntRegistered)
            {
                hardwareDiags.OnProgressChanged -= OnScanProgressChanged;
                hardwareDiags.OnProgressChanged += OnScanProgressChanged;
                IsHardwareEvntRegistered = true;
                Logger.Info("Subscribed to hardware diags progress change event");
            }
        }

        /// <summary>
        /// Method to UnRegister the hwScan OnProgress event
        /// </summary>
        public void UnRegisterToProgressChangeEvent()
        {
            // Detaches the handler and clears the flag so the next RegisterToProgressChangeEvent
            // subscribes again; when the plugin cannot be resolved, both the subscription and the
            // flag are left as they are.
            IHardwareDiagnostics hardwareDiagnostics = HardwareDiags;
            if (hardwareDiagnostics != null)
            {
                hardwareDiagnostics.OnProgressChanged -= OnScanProgressChanged;
                IsHardwareEvntRegistered = false;
                Logger.Info("Un-Subscribed to hardware diags progress change event");
            }
        }

        /// <summary>
        /// Handles hardware enumeration request
        /// </summary>
        /// <param name="request">represents request details</param>
        public void ProcessHardwareEnumerationRequest(EsupportRequest request)
        {
            // Holding _syncEnumerationObject for the whole method keeps another device-list
            // request, and any device-list status poll, waiting until this one has registered its
            // job and set its reply. The enumeration itself runs later on the task
            // TriggerEnumeration starts, outside this lock. locale starts empty so the catch block
            // can still build a reply if reading the arguments fails.
            lock (_syncEnumerationObject)
            {
                var locale = string.Empty;
                try
                {
                    var enumerationRequestParams = GetArguments(request);
                    // A request without a locale argument asks for en-US, but
                    // GetApplicableLanguage then prefers the locale of the cached enumeration
                    // data; for example a cache in fr-FR makes a request for de-DE answer in
                    // fr-FR.
                    locale = enumerationRequestParams.ContainsKey(RequestArguments.locale.ToString()) ? enumerationRequestParams[RequestArguments.locale.ToString()].ToString() : "en-US";
                    locale = GetApplicableLanguage(locale);
                    string timestamp = enumerationRequestParams.ContainsKey(RequestArguments.timestamp.ToString()) ? enumerationRequestParams[RequestArguments.timestamp.ToString()].ToString() : string.Empty;
                    Logger.Debug("Get Device List request received at timestamp : " + timestamp);
                    // Only a force value equal to "true" in any letter case selects a hard
                    // enumeration: "TRUE" gives Hard, while "yes", "1" or no force argument stay
                    // Soft.
                    var iforecefetch = enumerationRequestParams.ContainsKey(RequestArguments.force.ToString()) ? enumerationRequestParams[RequestArguments.force.ToString()].ToString() : string.Empty;
                    EEnumerationType enumerationType = EEnumerationType.Soft;
                    if (iforecefetch.Equals(Boolean.TrueString, StringComparison.InvariantCultureIgnoreCase))
                    {
                        enumerationType = EEnumerationType.Hard;
                    }

                    // Two early exits come first: if the MSP service is not ready the installer is
                    // launched and an installing reply sent, and if the hardware plugin cannot be
                    // resolved an error reply is sent. Each helper has already called SetResponse
                    // when it returns true, so this method only returns.
                    if (IsFullPackageInstalledHandled(request, ESupportJobType.DeviceList, locale))
                    {
                        Logger.Info("Full package installation case handled: " + true);
                        return;
                    }

                    if (IsHwPluginLoaded(request, ESupportJobType.DeviceList, locale))
                    {
                        return;
                    }

                    // The completion flag splits three cases: completed data with a soft request
                    // is reported as finished at once; otherwise a running diagnostic blocks the
                    // request, or the cache is cleared and the status reset before a fresh
                    // enumeration. The same flag and type are passed to TriggerEnumeration, which
                    // repeats this test on its task.
                    bool isEnumerationCompleted = IsEnumerationCompleted();
                    if (isEnumerationCompleted && enumerationType is EEnumerationType.Soft)
                    {
                        // Reports with the same values TriggerEnumeration writes when it logs that
                        // enumeration is already completed, so a status poll can finish without a
                        // new scan.
                        JobStatus.UpdateDiagsScanStatus("1", "100", null, null, 0);
                    }
                    else
                    {
                        // A live diagnostic job blocks the enumeration.
                        // CheckIfAnotherRunDiagScanRunning also drops a run job whose last
                        // response is 30 or more seconds old, and enumeration then goes ahead. The
                        // reply is built with isSuccess false, so no device-list job id is
                        // registered for it.
                        if (CheckIfAnotherRunDiagScanRunning())
                        {
                            var deviceListResponse = GetDefaultDeviceListResponse(request, ESupportJobType.DeviceList, false, locale);
                            var exception = CommonFunctions.GetEsupportException(EsupportErrorCode.WebScanInProgress, "Another web Scan is already in Progress", false);
                            var esupportResponse = GetEsupportFinalResponse(deviceListResponse, exception, ESupportJobType.RunDiags, false);
                            CommonFunctions.SetResponse(request, esupportResponse);
                            return;
                        }

                        Logger.Info("Enumeration not done. setting requested language as : " + locale);
                        // Clearing the cache makes IsEnumerationCompleted report false and lets
                        // GetApplicableLanguage fall back to the requested locale until
                        // TriggerEnumeration stores a new EnumerationData carrying the chosen
                        // locale.
                        HardwareDiagsUtility.CachedEnumerationData = null;
                        if (!isEnumerationCompleted)
                        {
                            // isEnumerationCompleted was read before the cache was cleared, so the
                            // language is only changed when there was no completed data; a hard
                            // refresh of completed data keeps the current language.
                            JobStatus.SetLanguage(locale, locale);
                        }

                        JobStatus.UpdateDiagsScanStatus("1", "0", null, null, 0);
                    }

                    // With isSuccess true this registers a new device-list job id and locale and
                    // queues the original request under that id, where ExecuteQueuedRequest can
                    // find it by job type. The reply is set before the enumeration task starts, so
                    // the caller gets its job id without waiting for the scan.
                    var deviceResponse = GetDefaultDeviceListResponse(request, ESupportJobType.DeviceList, true, locale);

                    var response = GetEsupportFinalResponse(deviceResponse, null, ESupportJobType.DeviceList);
                    CommonFunctions.SetResponse(request, response);
                    TriggerEnumeration(enumerationType, isEnumerationCompleted, locale);
                }
                catch (Exception ex)
                {
                    {
                        // Any exception in the steps above produces an Error_Enumeration reply
                        // built with isSuccess false, so no job id is added; locale is whatever
                        // had been read before the failure, possibly empty.
                        Logger.Error("Error occurred while processing Get Device list: " + ex.Message);
                        var exception = GetException(EsupportErrorCode.Error_Enumeration, "Error occurred while processing Get Device list", false);

                        var deviceListResponse = GetDefaultDeviceListResponse(request, ESupportJobType.DeviceList, false, locale);
                        var esupportResponse = GetEsupportFinalResponse(deviceListResponse, exception, ESupportJobType.DeviceList);
                        CommonFunctions.SetResponse(request, esupportResponse);
                    }
                }

            }
        }

        /// <summary>
        /// Handles hardware enumeration status request
        /// </summary>
        /// <param name="request">represents request details</param>
        public void ProcessHardwareEnumerationStatusRequest(EsupportRequest request)
        {
            // Shares _syncEnumerationObject with ProcessHardwareEnumerationRequest, so a status
            // poll waits until a running start request has registered its job. The locale is read
            // up front so the catch block can answer in it.
            lock (_syncEnumerationObject)
            {
                var arguments = GetArguments(request);
                var jobId = arguments.ContainsKey(RequestArguments.JobId.ToString()) ? arguments[RequestArguments.JobId.ToString()].ToString() : string.Empty;
                string locale = JobStatus.GetLocale(ESupportJobType.DeviceList, jobId);

                // A stored error with a non-empty code is returned before the job id is validated
                // and before the try block, so an exception from these job-status calls is not
                // turned into an Error_EnumerationProgress reply. The stored data and exception
                // are sent as they are.
                if (JobStatus.GetDeviceListStatusResponse(jobId).Exception != null && !string.IsNullOrEmpty(JobStatus.GetDeviceListStatusResponse(jobId).Exception.Code))
                {
                    Logger.Info("Processing received error code for Enumeration");
                    var deviceListStatusResponse = JobStatus.GetDeviceListStatusResponse(jobId);
                    var serviceResponse = GetEsupportFinalResponse((DeviceListStatusResponse)deviceListStatusResponse.Data, deviceListStatusResponse.Exception, ESupportJobType.DeviceList);
                    CommonFunctions.SetResponse(request, serviceResponse);
                    return;
                }

                try
                {
                    // An unknown job id is answered with JobStatus.GetCurrentLocale instead of the
                    // job's locale, together with an InvalidJobID error.
                    if (!JobStatus.IsJobIdValid(ESupportJobType.DeviceList, jobId))
                    {
                        Logger.Info("Invalid Job ID :" + jobId);
                        DeviceListStatusResponse deviceListStatusResponse = new DeviceListStatusResponse()
                        {
                            Locale = JobStatus.GetCurrentLocale(),
                            JobId = jobId
                        };

                        var deviceListException = CommonFunctions.GetEsupportException(EsupportErrorCode.InvalidJobID, "Job Id passed in arguments is not valid in get device list status", false);
                        var serviceResponseObj = GetEsupportFinalResponse(deviceListStatusResponse, deviceListException, ESupportJobType.DeviceList);
                        CommonFunctions.SetResponse(request, serviceResponseObj);
                        return;
                    }

                    // Until the MSP service is ready there is no scan progress, so the reply
                    // carries installer stage and progress from GetInstallationProgress plus the
                    // device-list exception JobStatus holds, which ProcessInstallError may have
                    // added.
                    if (!ApplicationConstants.IsMspServiceReady)
                    {
                        GetInstallationProgress(out Progress progress, out string stage);
                        DeviceListStatusResponse deviceListStatusResponse = new DeviceListStatusResponse()
                        {
                            JobId = jobId,
                            Locale = locale,
                            Progress = progress,
                            CurrentStage = stage,
                        };
                        var deviceListException = JobStatus.GetException(ESupportJobType.DeviceList);
                        var serviceRes = GetEsupportFinalResponse(deviceListStatusResponse, deviceListException, ESupportJobType.DeviceList);
                        CommonFunctions.SetResponse(request, serviceRes);
                        return;
                    }

                    // On the first poll after the service becomes ready, a request queued during
                    // installation is replayed and cleared, which starts the enumeration that
                    // could not run earlier.
                    ExecuteQueuedRequest(ESupportJobType.DeviceList);
                    var deviceListDetails = GetDataFromDeviceList(jobId);
                    // GetDataFromDeviceList sets DiagCategories to a list whenever the stored
                    // stage is Result, so null categories at 100 mean the stage has not yet moved
                    // to Result. The AutoResetEvent is local and never signalled, so WaitOne is
                    // simply a one-second pause before reading the status once more.
                    if ((DeviceListStatusResponse)deviceListDetails.Data != null && ((DeviceListStatusResponse)deviceListDetails.Data).DiagCategories == null && ((DeviceListStatusResponse)deviceListDetails.Data).Progress.CurrentValue is 100)
                    {
                        AutoResetEvent waitHandler = new(false);
                        waitHandler.WaitOne(TimeSpan.FromSeconds(1));
                        Logger.Debug("DiagCategories re-binded");
                        deviceListDetails = GetDataFromDeviceList(jobId);
                        waitHandler.Dispose();
                    }

                    ESupportDiagScanResponse finalResponse = GetEsupportFinalResponse((DeviceListStatusResponse)deviceListDetails.Data, deviceListDetails.Exception, ESupportJobType.DeviceList);
                    CommonFunctions.SetResponse(request, finalResponse);
                }
                catch (Exception dex)
                {
                    // The error reply carries a fresh DeviceListStatusResponse holding only the
                    // job id and locale read before the try, plus an Error_EnumerationProgress
                    // error.
                    Logger.Error("Error occurred while invoking Get device list status. " + dex.Message);
                    var deviceResponse = new DeviceListStatusResponse { Locale = locale, JobId = jobId };
                    var exception = GetException(EsupportErrorCode.Error_EnumerationProgress, "Error occurred in ProcessHardwareEnumerationStatusRequest method", false);
                    var esupportResponse = GetEsupportFinalResponse(deviceResponse, exception, ESupportJobType.DeviceList);
                    CommonFunctions.SetResponse(request, esupportResponse);
                }
            }
        }

        /// <summary>
        /// Handles run diagnostic request
        /// </summary>
        /// <param name="request">represents request details</param>

        public void ProcessRunTestRequest(EsupportRequest request)
        {
            // Held for the whole method, _syncRundiagObject serialises start and status requests
            // for diagnostics; the test itself runs on a Task.Run task that outlives the lock. An
            // empty locale argument ends, through GetApplicableLanguage, at the cached enumeration
            // locale, the Language app setting or en-US.
            lock (_syncRundiagObject)
            {
                var requestArguments = GetArguments(request);

                var locale = requestArguments.ContainsKey(RequestArguments.locale.ToString()) ? requestArguments[RequestArguments.locale.ToString()].ToString() : string.Empty;
                locale = GetApplicableLanguage(locale);
                var timestamp = requestArguments.ContainsKey(RequestArguments.timestamp.ToString()) ? requestArguments[RequestArguments.timestamp.ToString()].ToString() : string.Empty;
                Logger.Debug("Run Diagnostic request received with time stamp : " + timestamp);
                var diagsResponse = new StartDiagsResponse();
                ServiceException exception = null;
                ESupportDiagScanResponse finalResponse = null;
                try
                {
                    // These two helpers answer and return true when the MSP service is not ready
                    // or the plugin cannot be resolved. In the first case a successful installer
                    // launch queues the request under a new RunDiags job id, so a status poll can
                    // start the run later.
                    if (IsFullPackageInstalledHandled(request, ESupportJobType.RunDiags, locale))
                    {
                        Logger.Info("Full package installation case handled: " + true);
                        return;
                    }

                    if (IsHwPluginLoaded(request, ESupportJobType.RunDiags, locale))
                        return;

                    // The Hardware feature state for the local context gates the run; when it is
                    // false the reply reports a non-admin error with StartDiags false, and no job
                    // id is created.
                    if (!Policy.GetFeatureStateAsync(EFeatureName.Hardware, ELaunchContext.Local).ConfigureAwait(false).GetAwaiter().GetResult())
                    {
                        exception = GetException(EsupportErrorCode.NonAdmin, "User is not Admin", false);
                        finalResponse = GetEsupportFinalResponse(new StartDiagsResponse { Locale = locale, StartDiags = false }, exception, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, finalResponse);
                        return;
                    }

                    // GetSelecetdDevices returns null instead of an empty list when no script was
                    // found and fills exception with an error chosen by scan category;
                    // diagFlowType is carried into TriggerRunTestScan to record Quick, Full or
                    // Dynamic.
                    List<SelectedDeviceInfo> selectedDevices = GetSelecetdDevices(requestArguments, out exception, out EDiagnosticFlowType diagFlowType);

                    if (selectedDevices == null)
                    {
                        finalResponse = GetEsupportFinalResponse(new StartDiagsResponse { Locale = locale, StartDiags = false }, exception, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, finalResponse);
                        return;
                    }

                    // A running job blocks a new one only when this request is not the same scan.
                    // CheckIfSameScanRunning answers true when every running script and device
                    // pair is also in this request, so resending the request for the scan in
                    // progress gets a fresh job id instead of a WebScanInProgress error.
                    if (CheckIfAnotherRunDiagScanRunning() && !CheckIfSameScanRunning(selectedDevices))
                    {
                        exception = GetException(EsupportErrorCode.WebScanInProgress, "Another web Scan is already in Progress", false);
                        finalResponse = GetEsupportFinalResponse(new StartDiagsResponse { Locale = locale, StartDiags = false }, exception, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, finalResponse);
                        return;
                    }

                    // The job id and locale are registered before the reply is built so status
                    // polls can find the job. The request is not queued here, unlike
                    // SendResponseforDiagScan, because the scan is started directly on the task
                    // below.
                    diagsResponse.JobId = JobStatus.AddJobId(ESupportJobType.RunDiags);
                    diagsResponse.Locale = locale;
                    diagsResponse.StartDiags = true;
                    JobStatus.AddLocale(ESupportJobType.RunDiags, locale, diagsResponse.JobId);
                    finalResponse = GetEsupportFinalResponse(diagsResponse, exception, ESupportJobType.RunDiags);
                    // The scan starts on a separate task so the reply does not wait for
                    // TriggerRunTestScan, which marks the app busy, subscribes to progress and
                    // calls RunTestAsync.
                    Task.Run(() =>
                    {
                        TriggerRunTestScan(requestArguments, locale, selectedDevices, diagFlowType);
                    });

                }
                catch (Exception e)
                {
                    // SendResponseforDiagScan with false returns a StartDiagsResponse with only
                    // the locale and StartDiags false, so no job id is added. This GetException
                    // call leaves recovery at its default of false.
                    Logger.Error("Error in GetStartDiagsStatus method " + e.Message);
                    diagsResponse.StartDiags = false;
                    exception = GetException(EsupportErrorCode.Error_RunDiagnostics, "Error Occurred in RunDiagnostics method");
                    finalResponse = GetEsupportFinalResponse(SendResponseforDiagScan(false, request, locale), exception, ESupportJobType.RunDiags);
                }
                // Reached after the success path and after the catch; every earlier exit sets its
                // own response and returns before this line.
                CommonFunctions.SetResponse(request, finalResponse);
            }

        }

        /// <summary>
        /// Handles run diagnostic status request
        /// </summary>
        /// <param name="request">represents request details</param>
        public void ProcessRunTestStatusRequest(EsupportRequest request)
        {
            // Shares _syncRundiagObject with ProcessRunTestRequest. jobId and locale start empty
            // so the catch can still build a reply, and a request without a JobId argument keeps
            // jobId empty for the checks below.
            lock (_syncRundiagObject)
            {
                var arguments = GetArguments(request);
                var jobId = string.Empty;
                var locale = string.Empty;
                try
                {
                    var timestamp = arguments.ContainsKey(RequestArguments.timestamp.ToString()) ? arguments[RequestArguments.timestamp.ToString()].ToString() : string.Empty;
                    Logger.Debug("RunTest Status request received with time stamp: " + timestamp);
                    if (arguments.ContainsKey(RequestArguments.JobId.ToString()))
                    {
                        jobId = arguments[RequestArguments.JobId.ToString()].ToString();
                    }

                    // A stored error with a code is returned ahead of the job id check, with the
                    // requested job id copied onto the stored status data so the caller can match
                    // the reply to its job.
                    if (JobStatus.GetDiagsStatusResponse(jobId).Exception != null && !string.IsNullOrEmpty(JobStatus.GetDiagsStatusResponse(jobId).Exception.Code))
                    {
                        Logger.Info("Processing received error code for RunDiagnostics");
                        var errorServiceResponse = JobStatus.GetDiagsStatusResponse(jobId);
                        var errorStatusResponse = (DiagsStatusResponse)errorServiceResponse.Data;
                        errorStatusResponse.JobId = jobId;
                        var errorResponse = GetEsupportFinalResponse(errorStatusResponse, errorServiceResponse.Exception, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, errorResponse);
                        return;
                    }

                    // locale is read before the validity test; the reply for an unknown id uses
                    // JobStatus.GetCurrentLocale instead.
                    bool isJobIdValid = JobStatus.IsJobIdValid(ESupportJobType.RunDiags, jobId);
                    locale = JobStatus.GetLocale(ESupportJobType.RunDiags, jobId);
                    if (!isJobIdValid)
                    {
                        Logger.Info("Invalid Job ID :" + jobId);
                        DiagsStatusResponse invalidJobResponse = new DiagsStatusResponse
                        {
                            Locale = JobStatus.GetCurrentLocale(),
                            JobId = jobId
                        };
                        var invalidJobException = CommonFunctions.GetEsupportException(EsupportErrorCode.InvalidJobID, "Job Id passed in arguments is not valid in Diagnostic status.", false);
                        var invalidJobServiceResponse = GetEsupportFinalResponse(invalidJobResponse, invalidJobException, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, invalidJobServiceResponse);
                        return;
                    }

                    // Before the MSP service is ready there is no diagnostic progress, so the
                    // reply reports installer stage and progress together with any RunDiags
                    // exception JobStatus holds.
                    if (!ApplicationConstants.IsMspServiceReady)
                    {
                        Logger.Info("Yet to load full service");
                        GetInstallationProgress(out Progress progress, out string stage);
                        DiagsStatusResponse installStatusResponse = new DiagsStatusResponse
                        {
                            JobId = jobId,
                            Locale = locale,
                            Progress = progress,
                            CurrentStage = stage
                        };
                        var installException = JobStatus.GetException(ESupportJobType.RunDiags);
                        var installServiceResponse = GetEsupportFinalResponse(installStatusResponse, installException, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, installServiceResponse);
                        return;
                    }

                    // Replays a run request queued during installation. ExecuteRunDiagnostic
                    // resets the status and starts TriggerRunTestScan on another task, so the
                    // status read just after may still show the reset values.
                    ExecuteQueuedRequest(ESupportJobType.RunDiags);
                    var statusServiceResponse = JobStatus.GetDiagsStatusResponse(jobId);
                    var currentStatus = (DiagsStatusResponse)statusServiceResponse.Data;
                    // A new DiagsStatusResponse is filled from the stored one, so the job id and
                    // locale are set on the reply without writing them into the stored status
                    // object.
                    var diagsStatusResponse = new DiagsStatusResponse
                    {
                        TestCompleted = currentStatus.TestCompleted,
                        TestRunning = currentStatus.TestRunning,
                        ScanCompletedList = currentStatus.ScanCompletedList,
                        IsMultipleComponentScanTriggered = currentStatus.IsMultipleComponentScanTriggered,
                        CurrentStage = currentStatus.CurrentStage,
                        CurrentTask = currentStatus.CurrentTask,
                        JobId = jobId,
                        Locale = locale,
                        Progress = currentStatus.Progress
                    };
                    Logger.Info($"current stage is:{diagsStatusResponse.CurrentStage} and percent: {diagsStatusResponse.Progress.CurrentValue}");
                    var finalResponse = new ESupportDiagScanResponse();
                    // Three outcomes follow. Enumeration or Diagnostic stage below
                    // AppConstants.HundredPercentCompletion gives a progress reply. Result stage,
                    // or Diagnostic stage at exactly that value, gives the final reply and ends
                    // the job. Anything else, such as Enumeration stage at that value, matches
                    // neither branch and sends the empty ESupportDiagScanResponse created above.
                    bool isRunningStage = diagsStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Enumeration.ToString()
                        || diagsStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Diagnostic.ToString();
                    if (isRunningStage && diagsStatusResponse.Progress.CurrentValue < AppConstants.HundredPercentCompletion)
                    {
                        Logger.Info("Forming diagnostics response on diagnostics stage");
                        finalResponse = GetEsupportFinalResponse(diagsStatusResponse, statusServiceResponse.Exception, ESupportJobType.RunDiags);
                    }
                    else if (diagsStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Result.ToString()
                        || (diagsStatusResponse.Progress.CurrentValue == AppConstants.HundredPercentCompletion && diagsStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Diagnostic.ToString()))
                    {
                        // GetDiagsScanFinalResponse is told an error exists whenever any exception
                        // is stored, which leaves the file contents out. Removing the job id and
                        // clearing DiagnosticScanInformation and RequestedDevicesInfo ends the
                        // run, so CheckIfSameScanRunning no longer finds a running scan.
                        Logger.Info("Forming diagnostics response on result stage");
                        DiagsScanFinalResponse diagsFinalResponse = GetDiagsScanFinalResponse(diagsStatusResponse, statusServiceResponse.Exception != null);
                        JobStatus.RemoveJobId(ESupportJobType.RunDiags, jobId);
                        AppConstants.DiagnosticScanInformation = null;
                        AppConstants.RequestedDevicesInfo = null;
                        Logger.LogESupportMessageInfo("Final diagnostics response send: " + JsonSerializer.Serialize(diagsFinalResponse));
                        finalResponse = GetEsupportFinalResponse(diagsFinalResponse, statusServiceResponse.Exception, ESupportJobType.RunDiags);
                    }
                    CommonFunctions.SetResponse(request, finalResponse);
                }
                catch (Exception ex)
                {
                    // Errors are reported with Error_RunDiagnosticsProgress; the data object
                    // carries only the job id and locale read so far.
                    Logger.Error("Error occurred while Processing RunTest Status Request. " + ex.Message);
                    var deviceResponse = new DeviceListStatusResponse { Locale = locale, JobId = jobId };
                    var exception = GetException(EsupportErrorCode.Error_RunDiagnosticsProgress, "Error occurred in ProcessRunTestStatusRequest method", false);
                    var esupportResponse = GetEsupportFinalResponse(deviceResponse, exception, ESupportJobType.RunDiags);
                    CommonFunctions.SetResponse(request, esupportResponse);
                }
            }
        }

        /// <summary>
        /// Maps any letter case of pass or fail to Passed and Failed, so "PASS" becomes "Passed";
        /// any other value, such as "Aborted", is returned unchanged with its original case. result
        /// must not be null, as ToLower is called on it.
        /// </summary>
        private static string GetMappedResult(string result)
        {
            var normalResult = result.ToLower();
            return normalResult switch
            {
                "pass" => "Passed",
                "fail" => "Failed",
                _ => result,
            };
        }

        /// <summary>
        /// Rewrites each device's Result in place and returns the same list object; a null list is
        /// iterated as empty and returned as null.
        /// </summary>
        private static List<DeviceTestDetails> GetMappedDeviceTestResult(List<DeviceTestDetails> devices)
        {
            foreach (var d in devices ?? new List<DeviceTestDetails>())
            {
                d.Result = GetMappedResult(d.Result);
            }
            return devices;
        }

        /// <summary>
        /// Handles DiagsScanHistory request
        /// </summary>
        /// <param name="request">Request object</param>
        public void ProcessDiagsScanHistoryRequest(EsupportRequest request)
        {
            // The response object is created outside the try so the catch can attach the error to
            // it; data is only assigned when the history has at least one entry.
            ESupportDiagScanResponse diagsServiceResponse = CommonFunctions.GetDiagsServiceResponse();
            try
            {
                // Period is parsed as a day count and capped at 90. A non-numeric or absent value
                // leaves result at 0, so the window runs from now to now; Period 120 becomes 90,
                // giving the last 90 days up to now.
                var isSuccess = int.TryParse(CommonFunctions.GetESupportRequestParams(request).GetValueOrDefault(RequestArguments.Period.ToString()), out int result);
                Logger.Debug($"Scan history period parsing status: {isSuccess}");
                result = result > 90 ? 90 : result;
                var startDate = DateTime.Now.AddDays(-result);
                var endDate = DateTime.Now;
                var diagScanHistory = GetHardwareTestHistoryDetails(startDate, endDate);
                if (diagScanHistory != null && diagScanHistory.Count > 0)
                {
                    // Each history entry becomes one DiagScanTestHistory with pass and fail
                    // reworded by GetMappedResult; start and end time both take the entry's single
                    // Time value. Select is lazy, so the mapping runs when ToList is called, still
                    // inside the try.
                    var scanHistory = diagScanHistory.Select((testHistory) =>
                    {
                        var scanData = new DiagScanTestHistory
                        {
                            ScanName = testHistory.ScanName,
                            ScanType = testHistory.Type,
                            FinalResult = GetMappedResult(testHistory.FinalResult),
                            FinalResultKey = testHistory.FinalResultKey,
                            ScanStartTime = testHistory.Time,
                            ScanEndTime = testHistory.Time,
                            TriggerType = testHistory.Triggered,
                            DeviceTestStatus = GetMappedDeviceTestResult(testHistory.DeviceTestStatus)
                        };
                        return scanData;
                    });
                    diagsServiceResponse.data = scanHistory.ToList();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error in GetDiagScanHistory method : " + e.Message);
                diagsServiceResponse.Exception = GetException(EsupportErrorCode.Error_ScanHistory, "Error in GetDiagScanHistory");
            }
            CommonFunctions.SetResponse(request, diagsServiceResponse);
        }

        /// <summary>
        /// Handles cancel hwscan request
        /// </summary>
        /// <param name="request">request object</param>
        public void ProcessCancelHardwareScanRequest(EsupportRequest request)
        {
            // The job type is looked up from the id alone, so one cancel entry point serves both
            // device-list and run jobs. These reads happen before the try, so a failure here is
            // not turned into an Error_CancelDiagnostics reply.
            var requestArguments = CommonFunctions.GetESupportRequestParams(request);

            var jobId = requestArguments.ContainsKey(RequestArguments.JobId.ToString()) ? requestArguments[RequestArguments.JobId.ToString()].ToString() : string.Empty;

            var currentJob = JobStatus.GetESupportJobType(jobId);
            var timestamp = requestArguments.ContainsKey(RequestArguments.timestamp.ToString()) ? requestArguments[RequestArguments.timestamp.ToString()].ToString() : string.Empty;
            Logger.Debug("Cancel Scan request received at timestamp : " + timestamp);
            var locale = requestArguments.ContainsKey(RequestArguments.locale.ToString()) ? requestArguments[RequestArguments.locale.ToString()].ToString() : string.Empty;
            locale = GetApplicableLanguage(locale);
            try
            {
                // Convert.ToBoolean throws on anything but "true" or "false", which the catch turns
                // into an error response.
                bool responseRequired = requestArguments.ContainsKey(RequestArguments.ResponseRequired.ToString()) && Convert.ToBoolean(requestArguments[RequestArguments.ResponseRequired.ToString()].ToString());

                // Validation uses the job type found for the id, and the invalid-id reply is built
                // as a RunDiags reply whatever that type was.
                if (!JobStatus.IsJobIdValid(currentJob, jobId))
                {
                    Logger.Info("Invalid Job ID : " + jobId);
                    DiagsStatusResponse diagsStatusResponse = new DiagsStatusResponse
                    {
                        Locale = JobStatus.GetCurrentLocale(),
                        JobId = jobId
                    };
                    var exception = CommonFunctions.GetEsupportException(EsupportErrorCode.InvalidJobID, "Job Id passed in arguments is not valid in Cancel Scan", false);
                    var serviceResponseObj = GetEsupportFinalResponse(diagsStatusResponse, exception, ESupportJobType.RunDiags);
                    CommonFunctions.SetResponse(request, serviceResponseObj);
                    return;
                }

                // This mirrors the status requests: before the MSP service is ready there is no
                // plugin job to stop, so the job is dropped with an installation-stage reply;
                // afterwards the plugin is asked to cancel.
                if (!ApplicationConstants.IsMspServiceReady)
                {
                    CancelScanWhenFullServiceIsNotLoaded(request, currentJob, jobId, locale, responseRequired);
                    return;
                }
                CancelScanWhenFullServiceLoaded(request, currentJob, jobId, locale, responseRequired);
            }
            catch (Exception e)
            {
                Logger.Error("Error in Cancel scan method : " + e.Message);
                var exception = CommonFunctions.GetEsupportException(EsupportErrorCode.Error_CancelDiagnostics, "Error occurred while processing cancel scan request", false);
                var serviceResponse = GetEsupportFinalResponse(null, exception, currentJob);
                CommonFunctions.SetResponse(request, serviceResponse);
            }

        }

        /// <summary>
        /// handles the cancel scan when full service or mspservice is not loaded
        /// </summary>
        /// <param name="request">request object</param>
        /// <param name="currentJob">current job type</param>
        /// <param name="jobId">represents jobid</param>
        /// <param name="locale">represents language</param>
        /// <param name="responseRequired">represents isResponsereqed</param>
        private void CancelScanWhenFullServiceIsNotLoaded(EsupportRequest request, ESupportJobType currentJob, string jobId, string locale, bool responseRequired)
        {
            // Replies with the stage from GetInstallationProgress but progress forced to 100 of
            // 100, and removes the job id for both known job types. Data is attached only when
            // responseRequired is true. For any other job type no case matches, so the reply has
            // null data and no exception.
            GetInstallationProgress(out Progress progress, out string stage);
            DiagsStatusServiceResponse diagsServiceResponse = new DiagsStatusServiceResponse();
            switch (currentJob)
            {
                case ESupportJobType.DeviceList:
                    DeviceListStatusResponse deviceListStatusResponse = new DeviceListStatusResponse()
                    {
                        JobId = jobId,
                        Locale = locale,
                        DiagCategories = null,
                        CurrentStage = stage,
                        Progress = new Progress() { CurrentValue = 100, MaxValue = 100 },
                    };
                    // The stored device-list exception is carried into the reply, while the
                    // RunDiags case copies no stored exception.
                    var listServiceResponse = JobStatus.GetDeviceListStatusResponse(jobId);
                    diagsServiceResponse.Exception = listServiceResponse.Exception;
                    diagsServiceResponse.Data = null;
                    if (responseRequired)
                    {
                        diagsServiceResponse.Data = deviceListStatusResponse;
                    }
                    JobStatus.RemoveJobId(currentJob, jobId);
                    break;
                case ESupportJobType.RunDiags:
                    DiagsScanFinalResponse diagsStatusResponse = new DiagsScanFinalResponse()
                    {
                        JobId = jobId,
                        Locale = locale,
                        CurrentStage = stage,
                        Progress = new Progress { CurrentValue = 100, MaxValue = 100 },
                    };
                    diagsServiceResponse.Data = null;
                    if (responseRequired)
                    {
                        // With a response requested, the RunDiags reply includes system details
                        // built from the data store's OS architecture and version; these calls
                        // block on their async results.
                        DeviceDetails deviceDetails = DataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        string osArchitecture = deviceDetails.OSArchitecture;
                        string version = deviceDetails.OSVersion;
                        diagsStatusResponse.SystemDetails = JobStatus.GetSystemDetails(osArchitecture, version);
                        diagsServiceResponse.Data = diagsStatusResponse;
                    }
                    JobStatus.RemoveJobId(currentJob, jobId);
                    break;
            }
            var esupportResponse = GetEsupportFinalResponse((BaseServiceResponse)diagsServiceResponse.Data, diagsServiceResponse.Exception, currentJob);
            CommonFunctions.SetResponse(request, esupportResponse);
        }

        /// <summary>
        /// Handles when full service is loaded to cancel scan
        /// </summary>
        /// <param name="request">request message</param>
        /// <param name="currentJob">current job</param>
        /// <param name="jobId">represents jobid</param>
        /// <param name="locale">current language</param>
        /// <param name="responseRequired">represents responserequired qualifier</param>
        private void CancelScanWhenFullServiceLoaded(EsupportRequest request, ESupportJobType currentJob, string jobId, string locale, bool responseRequired)
        {
            // tempServiceResponse is created first so the catch has data to send; in the None case
            // it also carries the job id and locale of the invalid-id reply.
            StatusServiceResponse tempServiceResponse = new StatusServiceResponse();
            ESupportDiagScanResponse cancelResponse = new ESupportDiagScanResponse();
            try
            {
                switch (currentJob)
                {
                    case ESupportJobType.None:
                        tempServiceResponse.JobId = jobId;
                        tempServiceResponse.Locale = locale;
                        var exception = GetException(EsupportErrorCode.InvalidJobID, "Job Id passed in arguments is not valid in Cancel Scan", false);
                        var response = GetEsupportFinalResponse(tempServiceResponse, exception, ESupportJobType.None);
                        CommonFunctions.SetResponse(request, response);
                        break;
                    case ESupportJobType.DeviceList:
                        var deviceStatusResponse = JobStatus.GetDeviceListStatusResponse(jobId);
                        var deviceResponse = deviceStatusResponse.Data as DeviceListStatusResponse;

                        // The cache is read once into a local, so the null checks and
                        // GetHardwareDeviceInfoList work on the same object. Categories are only
                        // filled when the stored stage is Result; in any other stage
                        // deviceResponse is sent as stored.
                        var enumerationData = HardwareDiagsUtility.CachedEnumerationData;
                        if (deviceResponse.CurrentStage == Helper.DiagnosticScanStage.Result.ToString())
                        {
                            // No cache, no device-list message or an empty device list gives an
                            // empty category list rather than null.
                            if (enumerationData?.systemInformation?.DeviceListMessage == null || enumerationData.systemInformation.DeviceListMessage.Devices.Count <= 0)
                            {
                                deviceResponse.DiagCategories = new List<EnumerationDiagCategory>();
                            }
                            else
                            {
                                deviceResponse.DiagCategories = GetHardwareDeviceInfoList(enumerationData);
                            }
                        }
                        JobStatus.RemoveJobId(ESupportJobType.DeviceList, jobId);
                        // The final response is built first, so the data chosen below by
                        // responseRequired is what it sends.
                        cancelResponse = GetEsupportFinalResponse(deviceResponse, deviceStatusResponse.Exception, ESupportJobType.DeviceList);
                        cancelResponse.data = null;
                        if (responseRequired)
                        {
                            cancelResponse.data = deviceResponse;
                        }
                        CommonFunctions.SetResponse(request, cancelResponse);
                        break;
                    case ESupportJobType.RunDiags:

                        // The cancel call runs on its own task and is not awaited; completion is
                        // instead detected by polling the stored stage in
                        // WaitAndWatchScanComletion, which holds this request thread for up to 280
                        // seconds.
                        Task.Run(() =>
                        {
                            HardwareDiags.CancelJobAsync(new RequestDetails
                            {
                                LaunchContext = ELaunchContext.Local,
                                RequestId = currentJob.ToString(),
                                ScanSource = EScanSource.Esupport,
                            });
                        });

                        // A timeout records an Error_CancelDiagnostics error on the job status,
                        // and the reply is still built from whatever status is stored.
                        if (!WaitAndWatchScanComletion(jobId))
                        {
                            JobStatus.AddErrorInfo(EsupportErrorCode.Error_CancelDiagnostics, "Max Time waited to cancel the scan.", false);
                        }

                        var statusResponse = JobStatus.GetDiagsStatusResponse(jobId);
                        var diagResponse = (DiagsStatusResponse)statusResponse.Data;
                        statusResponse.Data = null;
                        Logger.Debug($"Response required: {responseRequired}");
                        // Result data is attached only when a response was requested and the
                        // enumeration cache is complete; otherwise Data stays null.
                        if (CanDataBeAddedInResponse(responseRequired))
                        {
                            statusResponse.Data = GetDiagsScanFinalResponse(diagResponse, statusResponse.Exception != null);
                        }
                        JobStatus.RemoveJobId(ESupportJobType.RunDiags, jobId);
                        // The cast passes a null Data through, so a reply without requested data
                        // carries only the stored exception.
                        cancelResponse = GetEsupportFinalResponse((DiagsScanFinalResponse)statusResponse.Data, statusResponse.Exception, ESupportJobType.RunDiags);
                        CommonFunctions.SetResponse(request, cancelResponse);
                        break;
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred in CancelDiagnostics method " + ex.Message);
                ServiceException exception = GetException(EsupportErrorCode.Error_CancelDiagnostics, "Error occurred in CancelDiagnostics method", false);
                var serviceResponseDetails = GetEsupportFinalResponse(tempServiceResponse, exception, currentJob);
                CommonFunctions.SetResponse(request, serviceResponseDetails);
            }
        }

        /// <summary>
        /// Check if data can be added to response 
        /// </summary>
        /// <param name="responseRequired">response qualifier</param>
        /// <returns>true if condition suffice , false if not</returns>
        private static bool CanDataBeAddedInResponse(bool responseRequired)
        {
            // Both conditions must hold; for example responseRequired true with an empty
            // enumeration cache gives false, so a cancelled run's reply carries no result data.
            return responseRequired && IsEnumerationCompleted();
        }

        /// <summary>
        /// waits for certain amount of time till the scan stage set to result, 
        /// which signifies end of scancancellation and also result stage
        /// </summary>
        /// <param name="jobId">represents job id key</param>
        /// <returns>returns whether scan completion has happened or not</returns>
        private bool WaitAndWatchScanComletion(string jobId)
        {
            // Returns true at once if the stage is already Result. Otherwise it polls every 2
            // seconds for at most 140 rounds, 280 seconds in all, and returns false if Result
            // never appears. The AutoResetEvent is local and never signalled, so each WaitOne is
            // just a 2-second pause.
            var diagsServiceResponse = JobStatus.GetDiagsStatusResponse(jobId);
            var diagsStatusResponse = (DiagsStatusResponse)diagsServiceResponse.Data;
            if (diagsStatusResponse.CurrentStage == ESupportScanStage.Result.ToString())
            {
                Logger.Info("Scan cancel status:true");
                return true;
            }

            using AutoResetEvent waitHandler = new(false);
            bool status = false;
            for (int i = 0; i < 140; i++)
            {
                waitHandler.WaitOne(TimeSpan.FromSeconds(2));
                diagsServiceResponse = JobStatus.GetDiagsStatusResponse(jobId);
                diagsStatusResponse = (DiagsStatusResponse)diagsServiceResponse.Data;
                if (diagsStatusResponse.CurrentStage == ESupportScanStage.Result.ToString())
                {
                    status = true;
                    break;
                }
            }
            Logger.Info($"Scan cancel status:{status}");
            return status;
        }

        /// <summary>
        /// Set the Final Response
        /// </summary>
        /// <returns>returns final response to esupport side</returns>
        private DiagsScanFinalResponse GetDiagsScanFinalResponse(DiagsStatusResponse diagsStatusResponse, bool haserror)
        {
            // The build runs under _syncDiagsResult so two callers never read the result files at
            // the same time. Any exception is logged and the partly filled object is returned; for
            // example an absent device file makes ReadAllText throw, giving a reply without
            // progress, stage or system details.
            DiagsScanFinalResponse diagsFinalResponse = new DiagsScanFinalResponse();
            try
            {
                lock (_syncDiagsResult)
                {
                    // File contents are added only when no error is stored and the stage is
                    // Diagnostic or Result. The device file is then read unconditionally, while
                    // the test file is optional; only when it exists are the tests formatted and
                    // signed.
                    if (!haserror && (diagsStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Diagnostic.ToString() || diagsStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Result.ToString()))
                    {
                        Logger.Info("Forming final diags result");
                        InstallDetails installDetails = DataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        string devices = File.ReadAllText(DiagnosticUtility.GetHwDiagResultsFilePath(installDetails.ProgramDataDir, EHwDiagFileType.DeviceInfo));
                        // The device file text is substituted into the SysInfoXMLString format,
                        // and the test text below is wrapped the same way with
                        // DiagsScanInfoXMLString.
                        diagsFinalResponse.Devices = string.Format(AppConstants.SysInfoXMLString, devices);
                        string testFilePath = DiagnosticUtility.GetHwDiagResultsFilePath(installDetails.ProgramDataDir, EHwDiagFileType.DiagInfo);
                        bool isFileExist = File.Exists(testFilePath);
                        Logger.Info($"Is DiagInfo file exist:{isFileExist}");
                        if (isFileExist)
                        {
                            string tests = File.ReadAllText(testFilePath);
                            diagsFinalResponse.Tests = string.Format(AppConstants.DiagsScanInfoXMLString, tests);
                            SignDiagnoticTestWithTpm(diagsFinalResponse);
                        }
                    }
                    // Progress keeps the stored current value but always reports a maximum of 100;
                    // stage and job id are copied, and locale comes from the current locale of the
                    // job status, not from the job.
                    diagsFinalResponse.Progress = new Progress
                    {
                        CurrentValue = diagsStatusResponse.Progress.CurrentValue,
                        MaxValue = 100
                    };
                    diagsFinalResponse.CurrentStage = diagsStatusResponse.CurrentStage;
                    diagsFinalResponse.JobId = diagsStatusResponse.JobId;
                    diagsFinalResponse.Locale = JobStatus.GetCurrentLocale();
                    // System details are fetched from the data store on each call, and OSName is
                    // overwritten with the device's operating system after GetSystemDetails builds
                    // them.
                    DeviceDetails deviceDetails = DataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    string osArchitecture = deviceDetails.OSArchitecture;
                    string version = deviceDetails.OSVersion;
                    diagsFinalResponse.SystemDetails = JobStatus.GetSystemDetails(osArchitecture, version);
                    diagsFinalResponse.SystemDetails.OSName = deviceDetails.OperatingSystem;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error in sending final response " + e.Message);
            }
            return diagsFinalResponse;
        }

        /// <summary>
        /// Signing needs a resolved TPM helper and a true first item from CheckTpmStatusAsync. The
        /// signed text is the ToUnixTimeStamp value, a colon, then the formatted tests, and that
        /// same timestamp string is stored in TimeStamp next to SignedTests because it is part of
        /// the signed text. An empty signature leaves both fields unset.
        /// </summary>
        private void SignDiagnoticTestWithTpm(DiagsScanFinalResponse response)
        {
            if (TpmHelper is null)
            {
                return;
            }

            if (TpmHelper.CheckTpmStatusAsync(false).GetAsyncResult().Item1)
            {
                var timestamp = DateTime.UtcNow.ToUnixTimeStamp().ToString();
                var toBeSigned = $"{timestamp}:{response.Tests}";

                var base64SignedData = TpmHelper.GetSignedDataAsync(toBeSigned).GetAsyncResult();

                if (!string.IsNullOrEmpty(base64SignedData))
                {
                    response.SignedTests = base64SignedData;
                    response.TimeStamp = timestamp;
                    Logger.Info("DiagsScanFinalResponse is succesfully signed with Tpm");
                }
            }
        }

        /// <summary>
        /// Gets the progress value for the installation check
        /// </summary>
        /// <param name="progress">represents current progress</param>
        /// <param name="stage">represents current stage</param>
        private void GetInstallationProgress(out Progress progress, out string stage)
        {
            // Maps the installer model in this order: no model yet gives Downloading at 0 of 100;
            // progress below 100 gives Downloading at that value; progress of exactly 100 with an
            // error exit code goes to ProcessInstallError; anything else, including an empty exit
            // code or a value above 100, gives Installing at 0 of 0. A ready MSP service overrides
            // every case with Enumeration at 0 of 100.
            InstallerProgressModel installerModel = AppConstants.InstallerProgress;
            if (installerModel is null)
            {
                stage = Helper.DiagnosticScanStage.Downloading.ToString();
                progress = new Progress { CurrentValue = 0, MaxValue = 100 };
            }
            //If progress is not 100, read the progressvalue
            else if (installerModel.Progress < 100)
            {
                // For example a model progress of 45 gives stage Downloading with 45 of 100.
                Logger.Info($"Current progress is downloading with value as {installerModel.Progress}");
                stage = Helper.DiagnosticScanStage.Downloading.ToString();
                progress = new Progress { CurrentValue = installerModel.Progress, MaxValue = 100 };
            }
            else
            {
                // When  ExitCode is empty we are not in install stage yet.
                if (installerModel.Progress is 100 && !string.IsNullOrEmpty(installerModel.ExitCode)
                    && installerModel.ExitCode != ExitCode.success.ToString() && installerModel.ExitCode != ExitCode.SupportAssistAgentHigherVersionNotAvailable.ToString())
                {
                    // The two exit codes excluded in the condition above are not treated as
                    // errors, so either one falls into the Installing branch.
                    ProcessInstallError(installerModel, out progress, out stage);
                }
                else
                {
                    // This block executed while which triggering msp thread
                    Logger.Info("Current progress is installing");
                    stage = Helper.DiagnosticScanStage.Installing.ToString();
                    progress = new Progress { CurrentValue = 0, MaxValue = 0 };
                }
            }
            // This block executed only after full service thread started loading.
            if (ApplicationConstants.IsMspServiceReady)
            {
                Logger.Info("Msp service is ready");
                stage = Helper.DiagnosticScanStage.Enumeration.ToString();
                progress = new Progress { CurrentValue = 0, MaxValue = 100 };
            }

        }

        /// <summary>
        /// handles the error while installing
        /// </summary>
        /// <param name="installerModel">model which carries info of the valuesbetween installation and agent</param>
        /// <param name="progress">progress value</param>
        /// <param name="stage">stage value</param>
        private void ProcessInstallError(InstallerProgressModel installerModel, out Progress progress, out string stage)
        {
            // Starts from Downloading with the model's progress, then adjusts. The switch below
            // matches exact, case-sensitive exit code names and records the matching error; for
            // example nonetworkavailable stays Downloading at 100 of 100, since this method is
            // only reached at progress 100, and records NetworkNotAvaialbleError. A code matching
            // no case and lacking the prefix records nothing.
            Logger.Error("Error occurred while processing the installation of Support Assist - " + installerModel.ExitCode);
            stage = Helper.DiagnosticScanStage.Downloading.ToString();
            progress = new Progress { CurrentValue = installerModel.Progress, MaxValue = 100 };
            // Exit code starts with mspinstallationfailed, we know this is install failure, double to check 
            if (installerModel.ExitCode.StartsWith(ExitCode.mspinstallationfailed.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                stage = Helper.DiagnosticScanStage.Installing.ToString();
                progress = new Progress { CurrentValue = 0, MaxValue = 0 };
                JobStatus.AddErrorInfo(EsupportErrorCode.InstallationError, "Install Error - " + installerModel.ExitCode + ".");
            }
            switch (installerModel.ExitCode)
            {
                case nameof(ExitCode.mspdownloadfailed):
                    JobStatus.AddErrorInfo(EsupportErrorCode.ApplicationDownloadError, "Application Download Error");
                    break;
                case nameof(ExitCode.nonetworkavailable):

                    JobStatus.AddErrorInfo(EsupportErrorCode.NetworkNotAvaialbleError, "No Network Available");
                    break;
                case nameof(ExitCode.cabdownloadFailed):

                    JobStatus.AddErrorInfo(EsupportErrorCode.CabDownloadError, "Cab Download Error ");
                    break;
                case nameof(ExitCode.cabvalidationfailed):

                    JobStatus.AddErrorInfo(EsupportErrorCode.CabValidationError, "Cab Validation Error");
                    break;
                case nameof(ExitCode.mspvalidationfailed):

                    JobStatus.AddErrorInfo(EsupportErrorCode.ApplicationValidationError, "Application Validation Error");
                    break;
                case nameof(ExitCode.msphashvalidationfailed):

                    JobStatus.AddErrorInfo(EsupportErrorCode.ApplicationHashValidationError, "Application Hash Validation Error");
                    break;
                case nameof(ExitCode.space):

                    JobStatus.AddErrorInfo(EsupportErrorCode.SpaceNotAvailableError, "Space Not Available Error");
                    break;
                case nameof(ExitCode.cabdecompressionfailed):

                    JobStatus.AddErrorInfo(EsupportErrorCode.CabDecompressionError, "Cab Decompression Error");
                    break;
                case nameof(ExitCode.error):

                    // Only the generic error code also moves the stage to Installing, keeping the
                    // progress value set above.
                    stage = Helper.DiagnosticScanStage.Installing.ToString();
                    JobStatus.AddErrorInfo(EsupportErrorCode.UnknownInstallationError, "Unknown error occurred during installation");
                    break;
                case nameof(ExitCode.cancel):

                    JobStatus.AddErrorInfo(EsupportErrorCode.ApplicationDownloadCanceled, "SupportAssist Application download canceled");
                    break;
            }
        }

        /// <summary>
        /// registers to msp installer change listener
        /// </summary>
        private void RegisterMspInstallationProgressChangeEvent()
        {
            Logger.Info("Msp progress event registration initiated");
            var mspEvent = Constants.ClientPluginEvents.MspInstallationProgress.ToString();
            // Called from the constructor, so each instance registers its own handler on the agent
            // for the installer progress event.
            AppConstants.Agent.RegisterForEvent(mspEvent, OnMspInstallationProgressChanged);
        }

        /// <summary>
        /// Handles msp installation change listener
        /// </summary>
        /// <param name="sender">represents sender</param>
        /// <param name="e">represents value to set</param>
        private void OnMspInstallationProgressChanged(object sender, EventManagerArgs e)
        {
            var mspEvent = Constants.ClientPluginEvents.MspInstallationProgress.ToString();
            // Other event names are ignored. The tag is read as JSON text for
            // InstallerProgressModel and replaces AppConstants.InstallerProgress, which
            // GetInstallationProgress reads; an empty or non-string tag leaves the old value, and
            // malformed JSON makes Deserialize throw out of this handler.
            if (e.EventName == mspEvent)
            {
                var progressModel = e.Tag as string;
                Logger.Info("Msp progress received as: " + progressModel);
                if (!string.IsNullOrEmpty(progressModel))
                {
                    AppConstants.InstallerProgress = JsonSerializer.Deserialize<InstallerProgressModel>(progressModel);
                }
            }
        }

        /// <summary>
        /// set the ui status as busy
        /// </summary>
        /// <param name="operationType">operatation type</param>
        private void UpdateCurrentAppState(EOperationType operationType)
        {
            // Marks both service and UI busy with eSupport as owner for the given operation.
            // GetAwaiter is called without GetResult, so the save is started but not waited for,
            // and nothing is saved when the data store cannot be resolved.
            Logger.Info($"Setting AppState by ESupport as :{operationType}");
            DataStore?.SaveCurrentAppStateAsync(new StateInfo
            {
                Context = ELaunchContext.Local,
                CurrentOwner = EScanSource.Esupport,
                IsServiceBusy = true,
                IsUIBusy = true,
                OperationType = operationType
            }).GetAwaiter();
        }

        /// <summary>
        /// Method to trigger the Hardware scan
        /// </summary>
        /// <param name="requestArguments">request argument</param>
        /// <param name="newLocalce">get locale from jobstatus</param>
        /// <param name="selectedDeviceInfos">deviceinfo which has scripts and id</param>
        /// <param name="diagnosticFlowType">diag flow type quick or superscan</param>
        private void TriggerRunTestScan(Dictionary<string, string> requestArguments, string newLocalce, List<SelectedDeviceInfo> selectedDeviceInfos, EDiagnosticFlowType diagnosticFlowType)
        {
            // Steps run in this order: app state marked busy, progress events subscribed, status
            // reset, then the request is built and the test started. The sessionId argument must
            // be present, since the dictionary indexer throws for an absent key, and the process
            // id found for it is also stored in AppConstants.ParentProcessId.
            UpdateCurrentAppState(EOperationType.Diagnostics);
            RegisterToProgressChangeEvent();
            JobStatus.UpdateDiagsScanStatus("1", "0", null, null, 0);
            var sessionId = requestArguments[RequestArguments.sessionId.ToString()];
            // An unknown session or a non-numeric value leaves processId at 0.
            int.TryParse(ServiceUtility.SessionInfo.FirstOrDefault(x => x.Key == sessionId).Value, out int processId);
            AppConstants.ParentProcessId = processId;
            RunTestRequest runTestRequest = new()
            {
                Language = newLocalce,
                ProcessId = processId,
                ParentHandle = 0,
                SelectedDevices = new List<SelectedDeviceInfo>()
            };
            // RequestId is the RunDiags job type name, the same value the cancel path sends to
            // CancelJobAsync.
            runTestRequest.RequestDetails = new RequestDetails
            {
                LaunchContext = ELaunchContext.Local,
                RequestId = ESupportJobType.RunDiags.ToString(),
                ScanSource = EScanSource.Esupport,
            };
            runTestRequest.SelectedDevices = selectedDeviceInfos;
            // The flow type and device list are published in AppConstants before the test starts;
            // CheckIfSameScanRunning compares later requests against this list, and the
            // result-stage status reply clears both fields.
            SetDiagnosticScanInformation(diagnosticFlowType, selectedDeviceInfos);

            // A missing or empty device list records a static component error in place of running
            // a test.
            if (runTestRequest.SelectedDevices?.Count > 0)
            {
                // The returned task is not awaited, so this method ends once the call has started;
                // progress is then seen through OnScanProgressChanged and the status polls.
                HardwareDiags.RunTestAsync(runTestRequest);
            }
            else
            {
                JobStatus.AddErrorInfo(EsupportErrorCode.Error_StaticComponent, "Error occurred for static component", false);
            }
        }

        /// <summary>
        /// Save the diagnostics information
        /// </summary>
        /// <param name="diagnosticsFlowType">Diagnostic flow type</param>
        /// <param name="selectedDeviceInfos">List of selected devices</param>
        private static void SetDiagnosticScanInformation(EDiagnosticFlowType diagnosticsFlowType, List<SelectedDeviceInfo> selectedDeviceInfos)
        {
            AppConstants.DiagnosticScanInformation = new DiagnosticScanInformation
            {
                ScanSource = EScanSource.Esupport,
                DiagnosticFlowType = diagnosticsFlowType
            };
            AppConstants.RequestedDevicesInfo = selectedDeviceInfos;
        }

        /// <summary>
        /// Get Scripts for respective devices requested
        /// </summary>
        /// <param name="arguments">representing arguments containing info about the devices</param>
        /// <param name="diagFlowType">flow type consists of quick or superscan</param>
        /// <param name="scanCategory"> represents the category to which the devices belongs</param>
        /// <returns>List of selected device information</returns>
        private List<SelectedDeviceInfo> GetSelectedDeviceInfo(Dictionary<string, string> arguments, out EDiagnosticFlowType diagFlowType, out EsupportHardwareDiagCategory scanCategory)
        {
            // Defaults are Quick flow and Quick category with an empty list, and each invalid step
            // returns that empty list early: no arguments, no args entry, a null deserialized
            // request, a category that fails Enum.TryParse, or an unresolved policy plugin. A
            // failed parse sets scanCategory to the enum's default value, and GetSelecetdDevices
            // uses that value to pick the error.
            diagFlowType = EDiagnosticFlowType.Quick;
            scanCategory = EsupportHardwareDiagCategory.Quick;
            List<SelectedDeviceInfo> selectedDeviceInfos = new();
            if (arguments == null || !arguments.TryGetValue(RequestArguments.args.ToString(), out var inputJson))
            {
                return selectedDeviceInfos;
            }
            // Deserialize throws on malformed JSON; from ProcessRunTestRequest that surfaces as an
            // Error_RunDiagnostics reply.
            RunDiagnosticRequest runDiagnosticRequest = JsonSerializer.Deserialize<RunDiagnosticRequest>(inputJson);
            if (runDiagnosticRequest is null)
            {
                return selectedDeviceInfos;
            }

            if (!Enum.TryParse(runDiagnosticRequest.category, out scanCategory))
            {
                return selectedDeviceInfos;
            }

            // getting Pluginpolicy as null check
            if (Policy is null)
            {
                return selectedDeviceInfos;
            }
            // Get the corresponding Scripts for selected devices
            switch (scanCategory)
            {
                case EsupportHardwareDiagCategory.Quick:
                    {
                        // Quick and Full look up one script by the flow type name, so each yields
                        // at most one entry, and that entry has no device id.
                        GetScripts(EDiagnosticFlowType.Quick.ToString(), ref selectedDeviceInfos);
                        diagFlowType = EDiagnosticFlowType.Quick;
                        break;
                    }

                case EsupportHardwareDiagCategory.Full:
                    {
                        GetScripts(EDiagnosticFlowType.Full.ToString(), ref selectedDeviceInfos);
                        diagFlowType = EDiagnosticFlowType.Full;
                        break;
                    }

                case EsupportHardwareDiagCategory.StaticComponent:
                    {
                        // Each static device name is lowercased and looked up as its own script
                        // key; names without a script are skipped, and a null device list gives no
                        // entries.
                        foreach (var device in runDiagnosticRequest.devices ?? new())
                        {
                            GetScripts(device.ToLower(), ref selectedDeviceInfos);
                        }
                        diagFlowType = EDiagnosticFlowType.Dynamic;
                        break;
                    }

                case EsupportHardwareDiagCategory.DynamicComponent:
                    {
                        // Dynamic components name their script explicitly and keep their DeviceId,
                        // so one request can list several devices each with its own script;
                        // entries whose script lookup returns an empty name are dropped.
                        foreach (var devicescript in runDiagnosticRequest.devicescripts)
                        {
                            var scriptFilename = Policy.GetHwDiagnosticScriptsAsync(devicescript.Script).ConfigureAwait(false).GetAwaiter().GetResult();
                            if (!string.IsNullOrEmpty(scriptFilename))
                            {
                                selectedDeviceInfos.Add(new SelectedDeviceInfo()
                                {
                                    ScriptFileName = scriptFilename,
                                    DeviceId = devicescript.DeviceId
                                });
                            }
                        }
                        diagFlowType = EDiagnosticFlowType.Dynamic;
                        break;
                    }

                default:
                    break;
            }
            return selectedDeviceInfos;
        }

        /// <summary>
        /// Gets the scripts for Quick , Full and static scans
        /// </summary>
        /// <param name="device">Devices requested</param>
        /// <param name="selectedDeviceInfos">List of selected Device info</param>
        private void GetScripts(string device, ref List<SelectedDeviceInfo> selectedDeviceInfos)
        {
            // Blocks on the policy lookup and appends an entry only when a non-empty file name
            // comes back.
            var scriptFilename = Policy.GetHwDiagnosticScriptsAsync(device).ConfigureAwait(false).GetAwaiter().GetResult();
            if (!string.IsNullOrEmpty(scriptFilename))
            {
                selectedDeviceInfos.Add(new SelectedDeviceInfo { ScriptFileName = scriptFilename });
            }
        }

        /// <summary>
        /// Create and return exception object
        /// </summary>
        /// <param name="code">Exception code</param>
        /// <param name="message">Exception message</param>
        /// <returns>Instance of ServiceException</returns>
        private ServiceException GetException(EsupportErrorCode code, string message, bool recovery = false)
        {
            // The error code is the numeric value of the enum written as text, and the exception
            // type is looked up from the job status by that code. recovery defaults to false,
            // which GetEsupportFinalResponse treats as non-recoverable and uses to remove job ids.
            return new()
            {
                Code = Convert.ToString((int)code),
                Message = message,
                Recovery = recovery,
                Type = JobStatus.GetTypeOfException(code)
            };
        }

        /// <summary>
        /// send response for diag scan
        /// </summary>
        /// <param name="isSuccess">indicates any exception thrown as true or false</param>
        /// <param name="requestObj">request intance object of type EsupportRequest</param>
        /// <param name="locale">locale to use for getting localized object</param>
        /// <returns>returns StartDiagsResponse</returns>
        private StartDiagsResponse SendResponseforDiagScan(bool isSuccess, EsupportRequest requestObj, string locale)
        {
            // With isSuccess true this creates a RunDiags job id and locale and queues the
            // original request under it, so ExecuteQueuedRequest can start the run later; with
            // false only locale and StartDiags are set.
            StartDiagsResponse responseDetails = new();
            responseDetails.Locale = locale;
            responseDetails.StartDiags = isSuccess;
            if (isSuccess)
            {
                var jobId = JobStatus.AddJobId(ESupportJobType.RunDiags);
                JobStatus.AddLocale(ESupportJobType.RunDiags, locale, jobId);
                responseDetails.JobId = jobId;
                JobStatus.AddRequest(new EnqueuedRequest()
                {
                    JobId = jobId,
                    JobType = ESupportJobType.RunDiags,
                    Request = requestObj,
                    Locale = locale
                });
            }
            return responseDetails;
        }

        /// <summary>
        /// starts the enumeration thread if not already loaded
        /// </summary>
        /// <param name="enumerationType">represents the enumeration type</param>
        /// <param name="isEnumerationCompleted">represent is device enumeration completed</param>
        /// <param name="locale">represets the locale</param>
        private void TriggerEnumeration(EEnumerationType enumerationType, bool isEnumerationCompleted, string locale)
        {
            // Runs on a discarded task, so callers return at once. Completed data with a soft
            // request only reports completion. Otherwise the cache is cleared, the status reset,
            // and a new EnumerationData holding only the locale put in place, which keeps
            // IsEnumerationCompleted false while GetApplicableLanguage already returns this locale
            // for later requests. The progress handler is subscribed before GetSystemInfoAsync is
            // called.
            _ = Task.Run(() =>
            {
                if (isEnumerationCompleted && enumerationType == EEnumerationType.Soft)
                {
                    Logger.Info("Enumeration already completed.");
                    JobStatus.UpdateDiagsScanStatus("1", "100", null, null, 0);
                    return;
                }
                HardwareDiagsUtility.CachedEnumerationData = null;
                JobStatus.UpdateDiagsScanStatus("1", "0", null, null, 0);

                HardwareDiagsUtility.CachedEnumerationData = new EnumerationData { Locale = locale };

                RegisterToProgressChangeEvent();

                Logger.Info($"Enumeration triggered with mode: {enumerationType} and Locale :{locale}");
                RunDeviceEunmeration(enumerationType, locale);
            });
        }

        /// <summary>
        /// Gets request arguments
        /// </summary>
        /// <param name="requestObj">request instance object of type EsupportRequest</param>
        /// <returns></returns>
        private static Dictionary<string, string> GetArguments(EsupportRequest requestObj)
        {
            // Returns an empty dictionary when Request is null; a non-null Request of another type
            // yields null from the as cast.
            Dictionary<string, string> arguments = new Dictionary<string, string>();

            if (requestObj.Request != null)
            {
                arguments = requestObj.Request as Dictionary<string, string>;
            }
            return arguments;
        }
        /// <summary>
        /// determines if the enumeration is completed or not
        /// </summary>
        /// <returns>returns whether the enumeration is completed or not</returns>
        private static bool IsEnumerationCompleted()
        {
            // Completion needs every level present: cache, system information, a device-list
            // message with at least one device, a diags-list message, and at least one diag
            // category. For example a cache that TriggerEnumeration created with only a locale
            // fails the system-information test and counts as not completed.
            bool isEnumerationCompleted = true;
            EnumerationData enumerationCache = HardwareDiagsUtility.CachedEnumerationData;
            if (enumerationCache is null || enumerationCache.systemInformation is null || enumerationCache.systemInformation.DeviceListMessage is null
                || enumerationCache.systemInformation.DeviceListMessage.Devices.Count is <= 0 || enumerationCache.systemInformation.DiagsListMessage is null
                || enumerationCache.DiagCategories is null || enumerationCache.DiagCategories.Count is <= 0)
            {
                isEnumerationCompleted = false;
            }
            Logger.Debug($"Is enumeration completed: {isEnumerationCompleted}");
            return isEnumerationCompleted;
        }

        /// <summary>
        /// Trigger the enumeration.
        /// </summary>
        /// <param name="enumerationType">Indicates whether the request is for soft or hard enumeration.</param>
        /// <param name="locale">Language for which enumeration is to be done.</param>
        private void RunDeviceEunmeration(EEnumerationType enumerationType, string locale)
        {
            // The request id is the DeviceList job type name and the language is the locale chosen
            // by the caller; GetSystemInfoAsync is not awaited.
            SystemInfoRequest request = new SystemInfoRequest
            {
                RequestDetails = new RequestDetails
                {
                    RequestId = ESupportJobType.DeviceList.ToString(),
                    ScanSource = EScanSource.Esupport,
                    LaunchContext = ELaunchContext.Local
                },
                EnumerationType = enumerationType,
                Language = locale
            };

            HardwareDiags.GetSystemInfoAsync(request);
        }

        /// <summary>
        /// Check for fp install
        /// </summary>
        /// <param name="request">represents request</param>
        /// <param name="jobType">represents job type</param>
        /// <param name="locale">represents language</param>
        /// <returns>returns is condition is handled </returns>
        private bool IsFullPackageInstalledHandled(EsupportRequest request, ESupportJobType jobType, string locale)
        {
            // Applies only while the MSP service is not ready: it launches the installer, answers
            // with a queued job when the launch succeeded or with InstallerLaunchError and no job
            // when it failed, and returns true so callers stop. On a successful launch the
            // exception is null, so GetEsupportFinalResponse removes nothing and the new job id
            // stays.
            var returnStatus = false;
            if (!ApplicationConstants.IsMspServiceReady)
            {
                Logger.Info("MSP service not ready yet. Launching installer to install Full service");
                var isAgentInstalling = InstallationUtility.InstallOrUpdateSupportAssist();
                ServiceException exception = null;
                if (!isAgentInstalling)
                {
                    exception = CommonFunctions.GetEsupportException(EsupportErrorCode.InstallerLaunchError, "Error occurred while launching Support Assist installer.", false);
                }

                object response = null;
                switch (jobType)
                {
                    case ESupportJobType.DeviceList:
                        var deviceResponse = GetDefaultDeviceListResponse(request, jobType, isAgentInstalling, locale);
                        response = GetEsupportFinalResponse(deviceResponse, exception, jobType, !isAgentInstalling);
                        break;
                    case ESupportJobType.RunDiags:
                        var diagsResponse = SendResponseforDiagScan(isAgentInstalling, request, locale);
                        response = GetEsupportFinalResponse(diagsResponse, exception, ESupportJobType.RunDiags);
                        break;
                }
                CommonFunctions.SetResponse(request, response);
                returnStatus = true;
            }
            return returnStatus;
        }

        /// <summary>
        /// Check hw plugin is loaded status
        /// </summary>
        /// <param name="request">request details</param>
        /// <param name="jobType"> represent job type</param>
        /// <param name="locale">represents locale</param>
        /// <returns>returns status</returns>
        private bool IsHwPluginLoaded(EsupportRequest request, ESupportJobType jobType, string locale)
        {
            // Returns true, after setting a FailedToLoadHWPlugin reply, when the plugin cannot be
            // resolved. The reply helpers are called with isSuccess true, so a job id is created
            // and the request queued before the error is attached through
            // GetEsupportFinalResponse.
            var returnStatus = false;
            object response = null;
            if (HardwareDiags is null)
            {
                var exception = CommonFunctions.GetEsupportException(EsupportErrorCode.FailedToLoadHWPlugin, "Failed To Load Hardware Plugin.", false);
                switch (jobType)
                {
                    case ESupportJobType.DeviceList:
                        var deviceResponse = GetDefaultDeviceListResponse(request, jobType, true, locale);
                        response = GetEsupportFinalResponse(deviceResponse, exception, ESupportJobType.DeviceList);
                        break;
                    case ESupportJobType.RunDiags:
                        var diagsResponse = SendResponseforDiagScan(true, request, locale);
                        response = GetEsupportFinalResponse(diagsResponse, exception, ESupportJobType.RunDiags);
                        break;
                }
                CommonFunctions.SetResponse(request, response);
                returnStatus = true;
            }
            return returnStatus;
        }

        /// <summary>
        /// Progress message received from HwScan application is notified to UI through this method
        /// </summary>
        /// <param name="sender">object represents sender</param>
        /// <param name="responseMessage">object type of MessageResponse</param>
        private void OnScanProgressChanged(object sender, MessageResponse responseMessage)
        {
            // Each plugin progress message is wrapped as a ProgressResponse command and handed to
            // the message router's internal request handling; RegisterToProgressChangeEvent
            // attaches this handler.
            Logger.Debug($"Progress message received: {responseMessage.Progress}");
            HardwareDiagsResponseArguments arguments = new HardwareDiagsResponseArguments
            {
                ProgressResponse = responseMessage
            };
            BaseCommand command = new BaseCommand
            {
                MessageId = "ProgressResponse",
                Arguments = arguments
            };

            MessageRouter.ProcessInternalRequest(command);
        }

        /// <summary>
        /// Gets the default device definitions 
        /// </summary>
        /// <param name="requestObj">Request object</param>
        /// <param name="jobType">Enumearation type request</param>
        /// <param name="isSuccess">represents whether the device enumeration request  from agent side has got triggered similar case for rundiags</param>
        /// <param name="locale">represents the locale</param>
        /// <returns></returns>
        private DeviceListResponse GetDefaultDeviceListResponse(EsupportRequest requestObj, ESupportJobType jobType, bool isSuccess, string locale)
        {
            // StartDeviceList mirrors isSuccess. Only on success is a job id created for the given
            // job type, its locale stored, and the original request queued under that id for
            // ExecuteQueuedRequest.
            DeviceListResponse responseDetails = new()
            {
                Locale = locale,
                StartDeviceList = isSuccess,
            };
            if (isSuccess)
            {
                var jobId = JobStatus.AddJobId(jobType);
                JobStatus.AddLocale(jobType, locale, jobId);
                responseDetails.JobId = jobId;
                JobStatus.AddRequest(new EnqueuedRequest() { JobId = jobId, JobType = jobType, Request = requestObj, Locale = locale });
            }

            return responseDetails;
        }
        /// <summary>
        /// Gets the esupport interface required response vairable
        /// </summary>
        /// <param name="data">data which is used for assigning as a value in success response</param>
        /// <param name="exception">exception which is thrown which will be assigned in error response</param>
        /// <param name="eSupportJobType">job type</param>
        /// <returns>returns response object to esupport</returns>
        private ESupportDiagScanResponse GetEsupportFinalResponse(BaseServiceResponse data, ServiceException exception, ESupportJobType eSupportJobType, bool removeJobId = true)
        {
            // Job cleanup happens only when data is null or the exception is not recoverable, and
            // only when removeJobId is true. With data present, only that data's job id is
            // removed; with no data and a non-recoverable exception, RemoveJobsOnError is called
            // for the job type. For example InvalidJobID from GetException with data removes the
            // data's job id, while null data with a null exception removes nothing. success is set
            // to false for any exception.
            ESupportDiagScanResponse diagsServiceResponse = CommonFunctions.GetDiagsServiceResponse();
            if (data is null || (exception is not null && !exception.Recovery))
            {
                if (data is not null && removeJobId)
                {
                    JobStatus.RemoveJobId(eSupportJobType, data.JobId);
                }
                else if (exception is not null && !exception.Recovery && removeJobId)
                {
                    JobStatus.RemoveJobsOnError(eSupportJobType);
                }
            }
            if (exception is not null)
            {
                diagsServiceResponse.success = false;
            }
            diagsServiceResponse.data = data;
            diagsServiceResponse.Exception = exception;
            return diagsServiceResponse;
        }

        /// <summary>
        /// this method will check if the the request is already present in the queue and process it using the original argument
        /// </summary>
        /// <param name="eSupportJobType">job type</param>
        private void ExecuteQueuedRequest(ESupportJobType eSupportJobType)
        {
            // Nothing happens when no request is queued for the type. A queued device-list request
            // restarts enumeration and a queued run request restarts the test, both on background
            // tasks, and the queue entry for the type is cleared after either.
            var requestedModel = JobStatus.GetRequestedModel(eSupportJobType);
            if (requestedModel is null)
            {
                return;
            }
            switch (eSupportJobType)
            {
                case ESupportJobType.DeviceList:
                    ExecuteGetDeviceList(requestedModel);
                    break;
                case ESupportJobType.RunDiags:
                    ExecuteRunDiagnostic(requestedModel);
                    break;
            }
            JobStatus.ClearRequest(eSupportJobType);
        }

        /// <summary>
        /// Get data  for device list as JSON data as per the client
        /// </summary>
        /// <param name="jobid">jobid</param>
        /// <returns>Here returns only keys for the Enum values. For example, Enumeration will be converted to "Enumeration"</returns>
        private DiagsStatusServiceResponse GetDataFromDeviceList(string jobid)
        {
            // Takes _syncObject, shared with the registration flag. The stored status object is
            // changed in place: MaxValue is forced to 100 and job id and locale are set. At Result
            // stage the categories are rebuilt from the cached fields, or left as an empty list if
            // enumeration is not complete, and the device-list job id is removed once the Result
            // data is built.
            lock (_syncObject)
            {
                var diagsServiceResponse = JobStatus.GetDeviceListStatusResponse(jobid);
                var deviceListStatusResponse = (DeviceListStatusResponse)diagsServiceResponse.Data;
                deviceListStatusResponse.Progress.MaxValue = 100;
                deviceListStatusResponse.JobId = jobid;
                deviceListStatusResponse.Locale = JobStatus.GetLocale(ESupportJobType.DeviceList, jobid);
                Logger.Info($"Progress received {deviceListStatusResponse.Progress.CurrentValue}");
                if (deviceListStatusResponse.CurrentStage == Helper.DiagnosticScanStage.Result.ToString())
                {
                    deviceListStatusResponse.DiagCategories = new List<EnumerationDiagCategory>();
                    if (IsEnumerationCompleted())
                    {
                        Logger.Info("Binding Diag categories");
                        EnumerationData enumerationCache = new EnumerationData
                        {
                            DiagCategories = HardwareDiagsUtility.CachedEnumerationData.DiagCategories,
                            systemInformation = HardwareDiagsUtility.CachedEnumerationData.systemInformation,
                            Locale = HardwareDiagsUtility.CachedEnumerationData.Locale
                        };
                        deviceListStatusResponse.DiagCategories = GetHardwareDeviceInfoList(enumerationCache);
                    }
                    JobStatus.RemoveJobId(Helper.ESupportJobType.DeviceList, jobid);
                }
                return diagsServiceResponse;
            }
        }

        /// <summary>
        /// Get Hardware Device Info List
        /// </summary>
        /// <param name="enumerationData">Cached device Information</param>
        /// <param name="isFetchAllData">Indicates whether to get all the devices supported or not.</param>
        /// <returns>The list of hardware devices supported</returns>
        public static List<EnumerationDiagCategory> GetHardwareDeviceInfoList(EnumerationData enumerationData, bool isFetchAllData = false)
        {
            // Returns an empty list when any top-level part is absent. A device is listed under a
            // category only when it is matched, has scripts, is not already in that category,
            // belongs to the category chosen for it by CategoriesCanContinue, and, unless
            // isFetchAllData, does not repeat a Type already listed in a category whose id
            // contains system. Categories that end up with no devices are dropped.
            List<EnumerationDiagCategory> categoryList = new List<EnumerationDiagCategory>();

            if (enumerationData is null || enumerationData.systemInformation is null || enumerationData.DiagCategories is null)
            {
                return categoryList;
            }
            // Matching uses the child devices of the first device-list entry only; the other
            // entries of DeviceListMessage.Devices are not searched.
            List<Device> enumeratedDevices = enumerationData.systemInformation.DeviceListMessage.Devices.FirstOrDefault()?.Devices;
            var diagCategories = enumerationData.systemInformation.DiagsListMessage.DiagCategories;
            // Iteration goes over the categories in the diags-list message, while the guard above
            // checks the separate DiagCategories field of enumerationData.
            foreach (var category in diagCategories)
            {
                if (category.Devices != null)
                {
                    EnumerationDiagCategory enumerationDetails = new EnumerationDiagCategory { Category = category.Category, CategoryID = category.CategoryID };
                    List<EnumerationDevices> enumerationDevicesList = new List<EnumerationDevices>();
                    foreach (Devices dev in category.Devices)
                    {
                        // Matching is first by DeviceID among the top-level devices, then, failing
                        // that, by a depth-first search of nested devices through
                        // UpdateMatchedDevices.
                        Device matchedDevice = enumeratedDevices.FirstOrDefault(x => x.DeviceID.Equals(dev.DeviceID));
                        matchedDevice = UpdateMatchedDevices(matchedDevice, enumeratedDevices, dev);//device details thathandles nested individual devices
                        // Evaluation short-circuits, so the category and Type checks only run for
                        // a matched device with scripts that is not yet listed, and matchedDevice
                        // is non-null wherever it is used inside.
                        if (CanDeviceEnumerationContinue(enumerationDevicesList, matchedDevice, dev)
                             && !CategoriesCanContinue(diagCategories, dev, category)
                            && !CanContinueWithFetchAllData(category, enumerationDevicesList, matchedDevice, isFetchAllData))
                        {
                            EnumerationDevices subDevice = new EnumerationDevices
                            {
                                DeviceID = dev.DeviceID,
                                Description = matchedDevice.Description,
                                Name = matchedDevice.Name,
                                Capabilities = matchedDevice.Capabilities,
                                Scripts = dev.Scripts,
                                Type = matchedDevice.Type,
                                Manufacturer = matchedDevice.Manufacturer,
                                Model = matchedDevice.Model,
                                PPID = matchedDevice.PPID
                            };

                            subDevice.Capabilities = GetUpdatedCapabilites(subDevice.Capabilities);
                            enumerationDevicesList.Add(subDevice);
                        }
                    }
                    enumerationDetails.Devices = enumerationDevicesList;
                    UpdateCategoryList(categoryList, enumerationDetails);
                }
            }
            return categoryList;
        }

        /// <summary>
        /// Replaces a null capabilities list with an empty one so each listed device carries a
        /// list.
        /// </summary>
        private static List<string> GetUpdatedCapabilites(List<string> capabilitiesList)
        {
            if (capabilitiesList == null)
            {
                capabilitiesList = new List<string>();
            }

            return capabilitiesList;
        }

        /// <summary>
        /// Returns true, meaning the device is skipped, only when all data is not requested, the
        /// category id contains "system" (case-sensitive) and a device of the same Type is already
        /// listed there. For example a second device of an already listed Type in a system category
        /// is skipped, but listed when isFetchAllData is true.
        /// </summary>
        private static bool CanContinueWithFetchAllData(DiagCategory diagCategory, List<EnumerationDevices> enumerationDevicesList, Device matchedDevice, bool isFetchAllData)
        {
            if (!isFetchAllData && diagCategory.CategoryID.Contains("system")
                               && enumerationDevicesList.Any(x => x.Type == matchedDevice.Type))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Among the categories that contain this device id with at least one script, picks the one
        /// whose first device has the most scripts, and returns true when that is not the current
        /// category, so the caller skips the device here. For example a device in categories A and
        /// B, whose first devices have 3 and 1 scripts, is listed only under A. Ties keep the
        /// earlier category because OrderByDescending is stable.
        /// </summary>
        private static bool CategoriesCanContinue(List<DiagCategory> diagCategory, Devices dev, DiagCategory category)
        {
            if (diagCategory.Where((x) => x.Devices != null && x.Devices.Any((d) => d.DeviceID == dev.DeviceID && d.Scripts != null && d.Scripts.Count > 0))
                .OrderByDescending((x) => x.Devices[0].Scripts.Count).FirstOrDefault()?.CategoryID != category.CategoryID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the category only when it ended up with at least one device.
        /// </summary>
        private static void UpdateCategoryList(List<EnumerationDiagCategory> categoryList, EnumerationDiagCategory enumerationDetails)
        {
            if (enumerationDetails != null && enumerationDetails.Devices != null && enumerationDetails.Devices.Count > 0)
            {
                categoryList.Add(enumerationDetails);
            }
        }

        /// <summary>
        /// Keeps a direct match; otherwise searches each top-level device and its nested children
        /// in order and returns the first device whose DeviceID equals the requested one, or null
        /// when none does.
        /// </summary>
        private static Device UpdateMatchedDevices(Device device, List<Device> enumeratedDevices, Devices devices)
        {
            var deviceOutput = device;
            if (deviceOutput is null)
            {
                foreach (Device enumDevice in enumeratedDevices)
                {
                    deviceOutput = GetDeviceDetails(devices, enumDevice);
                    if (deviceOutput is not null)
                    {
                        break;
                    }
                }
            }
            return deviceOutput;
        }

        /// <summary>
        /// Returns true, meaning the device may be added, only for a matched device with at least
        /// one script whose DeviceID is not yet in this category's list; this keeps a device from
        /// appearing twice in one category.
        /// </summary>
        private static bool CanDeviceEnumerationContinue(List<EnumerationDevices> devices, Device matchedDevice, Devices dev)
        {
            if (matchedDevice == null)
            {
                return false;
            }

            if (dev.Scripts == null || dev.Scripts.Count == 0)
            {
                return false;
            }

            if (devices.Any(x => x.DeviceID == dev.DeviceID))
            {
                return false;
            }
            return true;
        }

        /// <param name="deviceIdObj">id to search for</param>
        /// <param name="enumeratedDevices">represents enumerated devices obtaibed from system information</param>
        /// <returns></returns>
        private static Device GetDeviceDetails(Devices deviceIdObj, Device enumeratedDevices)
        {
            // Depth-first search: checks this node, then each child subtree in order, and returns
            // the first match; a node without children ends its branch with null.
            if (enumeratedDevices is null)
            {
                return null;
            }

            if (enumeratedDevices.DeviceID.Equals(deviceIdObj.DeviceID))
            {
                return enumeratedDevices;
            }

            if (enumeratedDevices.Devices == null)
            {
                return null;
            }

            foreach (Device device in enumeratedDevices.Devices)
            {
                Device matchedDevice = GetDeviceDetails(deviceIdObj, device);
                if (matchedDevice is not null)
                {
                    return matchedDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// Method to get the applicable language as when the last enumeation has happened.
        /// for e.g:- if previously enumeration happened in  "en_US", will return en_US.
        /// last done enumeration has more priority.
        /// </summary>
        /// <param name="newRequestedLangage">new requested language</param>
        /// <returns>return applicable langauge</returns>
        private string GetApplicableLanguage(string newRequestedLangage)
        {
            // Priority runs from the cached enumeration locale, to the requested locale, to the
            // Language app setting, to en-US. For example with no cache, an empty request and no
            // stored setting the result is en-US; with a cache in fr-FR every request gets fr-FR,
            // matching the language the device data was enumerated in.
            EnumerationData enumerationData = HardwareDiagsUtility.CachedEnumerationData;
            if (enumerationData is not null && !string.IsNullOrEmpty(enumerationData.Locale))
            {
                return enumerationData.Locale;
            }
            if (!string.IsNullOrEmpty(newRequestedLangage))
            {
                return newRequestedLangage;
            }
            var locale = DataStore.GetAppSettingsValueAsync(EAppSetting.Language).ConfigureAwait(false).GetAwaiter().GetResult();
            if (string.IsNullOrEmpty(locale))
            {
                locale = "en-US";
            }
            return locale;
        }

        /// <summary>
        /// trigger to run invoking the get device list
        /// </summary>
        private void ExecuteGetDeviceList(EnqueuedRequest enqueuedRequest)
        {
            // Repeats the force parsing of ProcessHardwareEnumerationRequest on the queued
            // request, and checks completion at replay time, so data completed meanwhile with a
            // soft request only reports completion. The locale stored with the queued request is
            // used.
            var arguments = GetArguments(enqueuedRequest.Request);
            var iforecefetch = arguments.ContainsKey(RequestArguments.force.ToString()) ? arguments[RequestArguments.force.ToString()].ToString() : string.Empty;
            EEnumerationType enumerationType = EEnumerationType.Soft;
            if (iforecefetch.Equals(Boolean.TrueString, StringComparison.InvariantCultureIgnoreCase))
            {
                enumerationType = EEnumerationType.Hard;
            }
            var isEnumerationCompleted = IsEnumerationCompleted();
            TriggerEnumeration(enumerationType, isEnumerationCompleted, enqueuedRequest.Locale);
        }

        /// <summary>
        /// trigger to execute get diagnostics
        /// </summary>
        /// <param name="enqueuedRequest">diagnostic request</param>
        private void ExecuteRunDiagnostic(EnqueuedRequest enqueuedRequest)
        {
            // Resets the status before selecting devices, then starts TriggerRunTestScan on a
            // discarded task. A null selection, returned when no script was found, makes
            // TriggerRunTestScan record Error_StaticComponent instead of running a test.
            JobStatus.UpdateDiagsScanStatus("1", "0", null, null, 0);
            var requestParams = GetArguments(enqueuedRequest.Request);
            var selectedDevices = GetSelecetdDevices(requestParams, out var exception, out var diagnosticFlowType);
            _ = Task.Run(() =>
            {
                TriggerRunTestScan(requestParams, enqueuedRequest.Locale, selectedDevices, diagnosticFlowType);
            });
        }

        /// <summary>
        /// Wraper to get the actual hardware history from the data store
        /// </summary>
        /// <param name="startDate">Start date of when the hardware history needs to be fetched</param>
        /// <param name="endDate">End date until which the hardware history needs to be fetched</param>
        /// <returns></returns>
        private List<HardwareTestHistory> GetHardwareTestHistoryDetails(DateTime startDate, DateTime endDate)
        {
            // Both dates are local time; the lookup blocks on the data store call.
            Logger.Info("getting Scan history from " + startDate.ToString() + " to " + endDate.ToString());
            return DataStore.GetHardwareTestHistoryDetailsAsync(startDate, endDate).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// An empty list becomes null so callers test one value, and the error depends on the
        /// parsed category: StaticComponent gives Error_StaticComponent, DynamicComponent gives
        /// Error_DynamicComponent, and any other category value gives InvalidRequest.
        /// </summary>
        private List<SelectedDeviceInfo> GetSelecetdDevices(Dictionary<string, string> requestArguments, out ServiceException exception, out EDiagnosticFlowType diagFlowType)
        {
            exception = null;
            var selectedDevices = GetSelectedDeviceInfo(requestArguments, out diagFlowType, out var scanCategory);
            if (selectedDevices.Count == 0)
            {
                selectedDevices = null;
                if (scanCategory == EsupportHardwareDiagCategory.StaticComponent)
                {
                    Logger.Error("Either Static component request is not valid or test is not supported:");
                    exception = GetException(EsupportErrorCode.Error_StaticComponent, $"Either Static component request is not valid or test is not supported", false);
                }
                else if (scanCategory == EsupportHardwareDiagCategory.DynamicComponent)
                {
                    Logger.Error("Either dynamic component request is not valid or test is not supported:");
                    exception = GetException(EsupportErrorCode.Error_DynamicComponent, $"Either dynamic component request is not valid or test is not supported", false);
                }
                else
                {
                    Logger.Error("No arguments sent as part of request");
                    exception = GetException(EsupportErrorCode.InvalidRequest, "No arguments sent as part of request", false);
                }
            }
            return selectedDevices;
        }

        /// <summary>
        /// checks if the rundiag scan is running or not
        /// </summary>
        /// <returns>returns bool indicating the scan is running or not</returns>
        private bool CheckIfAnotherRunDiagScanRunning()
        {
            // For example with a last response at time t the job counts as running until t plus 30
            // seconds; a poll at or after that removes the job id and reports no running scan, so
            // a stalled run stops blocking new requests.
            var rundiagJobId = JobStatus.GetJobId(ESupportJobType.RunDiags);
            if (string.IsNullOrWhiteSpace(rundiagJobId))
            {
                return false;
            }

            // using this check to remove that runDiagJobId, if agent couldnt callback within 30 secs.
            if (DateTime.Now >= JobStatus.GetLastResponseTimeOfJobId(ESupportJobType.RunDiags).AddSeconds(30))
            {
                Logger.Info("Timeout RunTest job removed: " + rundiagJobId);
                JobStatus.RemoveJobId(ESupportJobType.RunDiags, rundiagJobId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// check if same scan running
        /// </summary>
        /// <param name="selectedDeviceInfos"></param>
        /// <returns></returns>
        private static bool CheckIfSameScanRunning(List<SelectedDeviceInfo> selectedDeviceInfos)
        {
            // True only when every running script and device pair also appears in the request,
            // each pair compared as script name and device id joined into one string. For example
            // running {a1, b2} against a request of {a1, b2, c3} intersects in 2, equal to the
            // running count, so it counts as the same scan; a request of {a1} gives 1 and does
            // not. No running list means false.
            if (AppConstants.RequestedDevicesInfo is not null && AppConstants.RequestedDevicesInfo.Count > 0)
            {
                // check if requested scripts and currently running scripts are same
                if (AppConstants.RequestedDevicesInfo.Select((a) => a.ScriptFileName + a.DeviceId)
                    .Intersect(selectedDeviceInfos.Select((b) => b.ScriptFileName + b.DeviceId)).ToList().Count !=
                    AppConstants.RequestedDevicesInfo.Count)
                {
                    return false;
                }
                Logger.Debug("Same scan running status: true");
                return true;
            }
            else
            {
                return false;
            }

        }
    }
}
