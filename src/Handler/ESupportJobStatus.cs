/*
 * Tracks the eSupport jobs of each job type (device list and diagnostics) and the in-memory
 * progress reported to their clients. AddJobId creates a GUID job ID and resets that type's status
 * object when it is the first job of the type. The scan engine's callbacks (UpdateDiagsScanStatus,
 * UpdateEnumerationData) then write stage, progress and test results into those objects under the
 * static _syncUpdate lock, which every instance shares. Clients poll GetDiagsStatusResponse or
 * GetDeviceListStatusResponse, which also refresh the job's last response time. Errors from
 * AddErrorInfo are attached to every job of both types, and RemoveJobId or ClearDiagnosticJobs
 * later drop the IDs and reset the status and any pending re-scan request.
 */
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    /// <summary>
    /// Marked Windows-only for the platform analyzer; GetSystemDetails reads another process's main
    /// module and file version info through System.Diagnostics.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class ESupportJobStatus : IESupportJobStatus
    {
        // Stores job IDs mapped by their respective job types (e.g., DeviceList, RunDiags)
        private readonly Dictionary<ESupportJobType, List<EsupportJobDetails>> _JobIdList
            = new Dictionary<ESupportJobType, List<EsupportJobDetails>>();

        // Logger instance for logging ESupport job-related activities
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ESupportJobStatus));


        // Response model for device list status information
        private DeviceListStatusResponse deviceListStatusResponse = new DeviceListStatusResponse();

        // Backing field for DiagsStatusResponse object
        private DiagsStatusResponse _diagsStatusResponse = new DiagsStatusResponse();

        // Synchronization object for updating diagnostic status to avoid race conditions
        private static object _syncUpdate = new object();

        // Synchronization object for thread-safe access to DiagsStatusResponse
        private static object _syncDiagStatusUpdate = new object();

        // Stores the current locale (e.g., en-US, fr-FR) for response localization
        private string CurrentLocale = string.Empty;

        // Holds the details of the pending diagnostic request
        private EnqueuedRequest DiagnosticRequestModel;

        // Holds the details of the pending device list request
        private EnqueuedRequest DeviceListRequestModel;

        /// <summary>Helper method to get the diags status object on which DiagsStatusResponse property will be working Make thread safe</summary>
        private DiagsStatusResponse diagsStatusResponse
        {
            // The lock guards only the swap of the object reference. Members of the returned
            // object are changed by callers while they hold _syncUpdate, not this lock.
            get
            {
                lock (_syncDiagStatusUpdate)
                {
                    return _diagsStatusResponse;
                }
            }
            set
            {
                lock (_syncDiagStatusUpdate)
                {
                    _diagsStatusResponse = value;
                }
            }
        }

        /// <summary>
        /// Property update websocket was checked last time
        /// </summary>
        public DateTime LastWebsocketChecked { get; set; }

        /// <summary>
        /// Get if the Job ID value is available
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="jobId"></param>
        public bool IsJobIdValid(ESupportJobType eSupportJobType, string jobId)
        {
            Logger.Info("Checking if job ID is valid");
            // Valid only when the type has an entry and one of its jobs carries exactly this ID. A
            // match also refreshes that job's LastResponseSentTime, so a validity check counts as
            // client activity.
            bool isValid = _JobIdList.ContainsKey(eSupportJobType) && _JobIdList[eSupportJobType].Any(x => x.JobId == jobId);
            if (isValid)
            {
                // The Any check above guarantees a match, so FirstOrDefault returns a job here
                // rather than null.
                _JobIdList[eSupportJobType].FirstOrDefault(x => x?.JobId == jobId).LastResponseSentTime = DateTime.Now;
            }
            return isValid;

        }

        /// <summary>
        /// Get the created job id
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public string GetJobId(ESupportJobType eSupportJobType)
        {
            // An unknown type gives an empty string. A type whose list exists but is empty gives
            // null, because FirstOrDefault yields null and the ?. operator passes it on.
            if (!_JobIdList.TryGetValue(eSupportJobType, out var jobIdList))
            {
                return string.Empty;
            }
            // Jobs are appended as they are created, so this is the oldest job still registered
            // for the type.
            return jobIdList.FirstOrDefault()?.JobId;
        }

        /// <summary>
        /// Get all the jobId for the job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public List<string> GetJobIdList(ESupportJobType eSupportJobType)
        {
            // Returns a new empty list rather than null when the type is unknown. Otherwise the
            // IDs come in creation order.
            if (!_JobIdList.TryGetValue(eSupportJobType, out var jobIdList))
            {
                return new List<string>();
            }
            return jobIdList.Select(x => x.JobId).ToList();
        }

        /// <summary>
        /// Get the last updated timestamp of the job id provided by the client
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public DateTime GetLastResponseTimeOfJobId(ESupportJobType eSupportJobType)
        {
            // Only the first (oldest) job's timestamp is reported. An unknown type or an empty
            // list gives DateTime.MinValue, which is older than any real time.
            if (!_JobIdList.TryGetValue(eSupportJobType, out var jobIdList) || jobIdList.FirstOrDefault() == null)
            {
                return DateTime.MinValue;
            }
            return jobIdList.First().LastResponseSentTime;
        }

        /// <summary>
        /// Adding job id to the list
        /// </summary>
        /// <param name="eSupportJobType">Job type for diag or device list</param>
        public string AddJobId(ESupportJobType eSupportJobType)
        {
            // The ID must be added before UpdateObject runs, because UpdateObject counts the list
            // including the new job. For example, the first RunDiags job gives a count of 1 and a
            // fresh DiagsStatusResponse, while a second concurrent RunDiags job gives 2 and shares
            // the existing progress.
            String jobId = AddJobIdToList(eSupportJobType);
            UpdateObject(eSupportJobType);
            return jobId;
        }

        /// <summary>
        /// Updating the diag status object or device list object
        /// </summary>
        /// <param name="eSupportJobType"></param>
        private void UpdateObject(ESupportJobType eSupportJobType)
        {
            // When called from AddJobId the key always exists and the count is at least 1, so this
            // is true exactly when the new job is the only one of its type.
            bool isOnlyJobOfType = _JobIdList.ContainsKey(eSupportJobType) && _JobIdList[eSupportJobType].Count <= 1;
            // Job types other than DeviceList and RunDiags have no status object and fall through
            // without a change.
            switch (eSupportJobType)
            {
                case ESupportJobType.DeviceList:
                    if (isOnlyJobOfType)
                    {
                        deviceListStatusResponse = new DeviceListStatusResponse();
                    }

                    break;
                case ESupportJobType.RunDiags:
                    if (isOnlyJobOfType)
                    {
                        diagsStatusResponse = new DiagsStatusResponse();
                    }

                    break;
            }
        }

        /// <summary>
        /// Adding new job id for the requested job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        private string AddJobIdToList(ESupportJobType eSupportJobType)
        {
            // A new GUID in its default hyphenated form. The timestamp starts at now, so a new job
            // reads as just answered to GetLastResponseTimeOfJobId.
            string jobId = Guid.NewGuid().ToString();
            EsupportJobDetails esupportJobDetails = new EsupportJobDetails { JobId = jobId, LastResponseSentTime = DateTime.Now };
            if (!_JobIdList.TryGetValue(eSupportJobType, out var jobIdList))
            {
                _JobIdList.Add(eSupportJobType, new List<EsupportJobDetails> { esupportJobDetails });
            }
            else
            {
                jobIdList.Add(esupportJobDetails);
            }
            Logger.Info($"New job id added for : {eSupportJobType} as {jobId}");
            return jobId;
        }

        /// <summary>
        /// Revoming job id from the list
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="jobid"></param>
        public void RemoveJobId(ESupportJobType eSupportJobType, string jobid)
        {
            // With at least one job listed, only the first entry with the matching ID is removed.
            // An unknown ID makes job null, and List.Remove(null) removes nothing. The type's key
            // stays even when its list becomes empty, so the status object is not reset on this
            // path.
            if (_JobIdList.TryGetValue(eSupportJobType, out var jobIdList) && jobIdList.Count >= 1)
            {
                var job = jobIdList.FirstOrDefault(x => x.JobId == jobid);
                jobIdList.Remove(job);
            }
            else
            {
                // Reached when the type has no entry or an empty list, for example on a second
                // RemoveJobId after the last job was removed. Only this path also clears the
                // status object and the pending request.
                _JobIdList.Remove(eSupportJobType);
                ClearDiagnosticJobs(eSupportJobType);
            }
            Logger.Info($"Job Id removed for {eSupportJobType}");
        }


        /// <summary>
        /// Update Diag Scan Status
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="currentpercentage"></param>
        public void UpdateDiagsScanStatus(string stage, string currentpercentage, List<TestsCompleted> testCompleted = null, List<TestsRunning> testRunning = null, int scriptNo = 0)
        {
            // _syncUpdate is static, so progress updates from every instance are serialized. The
            // helpers lock it again, which Monitor allows on the same thread.
            lock (_syncUpdate)
            {
                Logger.Info($"Progress updated as: {currentpercentage} for stage : {stage}");
                // Stages "1" and "2" are the enumeration stages. They always feed the raw
                // percentage to the device-list status, whether or not a DeviceList job exists.
                if (stage == "1" || stage == "2")
                {
                    UpdateDeviceJobStatus(currentpercentage);
                }
                // Diagnostic status is only updated while a RunDiags entry exists, even if its
                // list is empty.
                if (_JobIdList.ContainsKey(ESupportJobType.RunDiags))
                {
                    UpdateDiagJobStatus(stage, currentpercentage, testCompleted, testRunning, scriptNo);
                }
            }

        }

        /// <summary>
        /// Update Enumeration data
        /// </summary>
        /// <param name="progressArgs"></param>
        public void UpdateEnumerationData(HardwareDiagsResponseArguments progressArgs)
        {
            lock (_syncUpdate)
            {
                Logger.Info($"Progress updated as: {progressArgs.ProgressResponse.Progress} for stage : {ESupportScanStage.Enumeration}");
                // Only a completed enumeration rebuilds the cache. Earlier progress events reuse
                // whatever CachedEnumerationData a previous completion left.
                if (progressArgs.ProgressResponse.Progress == 100)
                {
                    // The "as" cast yields null when ResponseData is not a SystemInformation.
                    var systemInformation = progressArgs.ProgressResponse.ResponseData as DomainModel.SystemInformation;
                    var iDiagsHelper = UnityResolver.ServiceProvider.GetService(typeof(IDiagsHelper)) as IDiagsHelper;
                    // The cached data records the locale current at completion, so later readers
                    // can tell which language the categories were built for.
                    HardwareDiagsUtility.CachedEnumerationData = new DomainModel.HardwareDiags.EnumerationData
                    {
                        systemInformation = systemInformation,
                        DiagCategories = iDiagsHelper.GetFinalEnumerationResult(systemInformation),
                        Locale = GetCurrentLocale()
                    };
                    Logger.Info("Enumeration result processed");
                }
                // Runs on every enumeration progress event, not only at 100, so the device
                // categories follow the shared cache.
                deviceListStatusResponse.DiagCategories = ESupportHwDiagsHelper.GetHardwareDeviceInfoList(HardwareDiagsUtility.CachedEnumerationData, false);
                UpdateDeviceJobStatus(progressArgs.ProgressResponse.Progress.ToString());
            }
        }

        /// <summary>
        /// Update Device List job status
        /// </summary>
        /// <param name="currentPercentage"></param>
        private void UpdateDeviceJobStatus(string currentPercentage)
        {
            lock (_syncUpdate)
            {
                // Convert.ToInt32 turns a null string into 0 and throws FormatException on
                // non-numeric text, before any field is changed.
                int finalProgress = Convert.ToInt32(currentPercentage);
                // Any value other than exactly 100 keeps the device list in Enumeration. For
                // example, "99" gives Enumeration and "100" gives Result.
                if (finalProgress != 100)
                {
                    deviceListStatusResponse.CurrentStage = DiagnosticScanStage.Enumeration.ToString();
                }
                else
                {
                    deviceListStatusResponse.CurrentStage = DiagnosticScanStage.Result.ToString();
                }

                deviceListStatusResponse.Progress.CurrentValue = finalProgress;
                deviceListStatusResponse.Progress.MaxValue = 100;
            }
        }

        /// <summary>
        /// Update diag job status
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="currentpercentage"></param>

        private void UpdateDiagJobStatus(string stage, string currentpercentage, List<TestsCompleted> testCompleted = null, List<TestsRunning> testRunning = null, int scriptNo = 0)
        {
            // Once the diagnostic status has reached Diagnostic or Result, later enumeration
            // events (stages 1 and 2) are dropped, so stage and progress do not move backward.
            if (stage.EqualsAny("1", "2"))
            {
                //check if status recieved as last or not
                if (diagsStatusResponse.CurrentStage.EqualsAny(DiagnosticScanStage.Diagnostic.ToString(), DiagnosticScanStage.Result.ToString()))
                {
                    return;
                }
            }

            // A stage outside "1" to "4" leaves this at 0. Progress is then written as 0 while
            // CurrentStage keeps its previous value.
            int finalProgress = 0;
            // This conversion is only for logging, but a non-numeric percentage still throws here
            // before anything is updated.
            if (Convert.ToInt32(currentpercentage) > 0)
                Logger.Info("CSAT - string % - " + currentpercentage);
            if (stage == "1")
            {
                // Stage 1 maps 0–100 onto the first half of the bar. For example, "60" gives 30.
                finalProgress = UpdateEnumerationProgressDiags(currentpercentage);

            }
            else if (stage == "2")
            {
                // Stage 2 maps 0–100 onto the second half. For example, "60" gives 80.
                finalProgress = UpdateEnumerationSysInfo(currentpercentage);
            }
            else if (stage == "3")
            {
                Logger.Info("Updating Diagnostic progress");
                // Stage 3 reports the engine's percentage unchanged, together with the test lists.
                finalProgress = UpdateScanProgress(currentpercentage, testCompleted, testRunning, scriptNo);
            }
            else if (stage == "4")
            {
                Logger.Info("Updating Diagnostic-Result progress");

                // Stage 4 forces completion, moves to Result and clears the task name, so
                // IsFinalResponseReceived becomes true.
                finalProgress = AppConstants.HundredPercentCompletion;
                diagsStatusResponse.CurrentStage = DiagnosticScanStage.Result.ToString();
                diagsStatusResponse.CurrentTask = string.Empty;

            }
            // The bar always has a maximum of 100, matching the mappings above.
            diagsStatusResponse.Progress.CurrentValue = finalProgress;
            diagsStatusResponse.Progress.MaxValue = 100;
            Logger.Info("CSAT - Diag status progress - " + finalProgress.ToString());
        }

        /// <summary>
        /// Update enumeration system information
        /// </summary>
        /// <param name="currentpercentage"></param>
        private int UpdateEnumerationSysInfo(string currentpercentage)
        {
            lock (_syncUpdate)
            {
                // Integer division truncates. For example, "75" gives 50 + 37 = 87, and "0" gives
                // 50.
                int finalProgress = 50 + (Convert.ToInt32(currentpercentage) == 0 ? 0 : Convert.ToInt32(currentpercentage) / 2);
                diagsStatusResponse.CurrentStage = DiagnosticScanStage.Enumeration.ToString();
                Logger.Info("CSAT stage 2 - Diag overall progress after - " + finalProgress.ToString());
                Logger.Info("CSAT stage 2 - current stage - " + diagsStatusResponse.CurrentStage);
                return finalProgress;
            }
        }

        /// <summary>
        /// update enumeration progress diags 
        /// </summary>
        /// <param name="currentpercentage"></param>
        private int UpdateEnumerationProgressDiags(string currentpercentage)
        {
            int finalProgress = 0;
            int maxProgress = 0;
            lock (_syncUpdate)
            {
                Logger.Info("CSAT - % - " + (Convert.ToInt32(currentpercentage) / 2).ToString());
                // The returned value is half the percentage, truncated. For example, "45" gives
                // 22.
                maxProgress = Convert.ToInt32(currentpercentage) / 2;
                finalProgress = Convert.ToInt32(currentpercentage) == 0 ? 0 : Convert.ToInt32(currentpercentage) / 2;
                diagsStatusResponse.CurrentStage = DiagnosticScanStage.Enumeration.ToString();
                Logger.Info("CSAT stage 1 - Diag overall progress - " + finalProgress.ToString());
                Logger.Info("CSAT stage 1 - current stage - " + diagsStatusResponse.CurrentStage);
            }
            return maxProgress;
        }

        /// <summary>
        /// Update Scan Progress
        /// </summary>
        /// <param name="currentpercentage"></param>
        /// <param name="testCompleted"></param>
        /// <param name="testRunning"></param>
        /// <param name="scriptNo"></param>
        /// <returns></returns>
        private int UpdateScanProgress(string currentpercentage, List<TestsCompleted> testCompleted, List<TestsRunning> testRunning, int scriptNo)
        {
            lock (_syncUpdate)
            {
                // Stage 3 values are used as the overall progress without scaling.
                int finalProgress = Convert.ToInt32(currentpercentage);
                diagsStatusResponse.CurrentStage = DiagnosticScanStage.Diagnostic.ToString();
                // Completed tests are kept per script number, and a later update for the same
                // script replaces that script's list rather than adding to it.
                if (!diagsStatusResponse.ScanCompletedList.ContainsKey(scriptNo.ToString()))
                {
                    diagsStatusResponse.ScanCompletedList.Add(scriptNo.ToString(), testCompleted);
                }
                else
                {
                    diagsStatusResponse.ScanCompletedList[scriptNo.ToString()] = testCompleted;
                }
                // The visible completed list is rebuilt from all scripts each time. For example,
                // script 0 with 3 tests and script 1 with 2 gives 5; a new update of script 1 with
                // 4 tests gives 7.
                diagsStatusResponse.TestCompleted = GetAllSriptTestCompletedResult();
                diagsStatusResponse.TestRunning = testRunning;
                // The current task is the first test of the first running group. When nothing is
                // running, CurrentTask keeps its previous value.
                if (testRunning != null && testRunning.Count > 0 && testRunning[0].Tests != null && testRunning[0].Tests.Count > 0)
                {
                    diagsStatusResponse.CurrentTask = testRunning[0].Tests[0].Name;
                }
                Logger.Info("CSAT stage 3 - Diag overall progress - " + finalProgress.ToString());
                return finalProgress;
            }
        }

        /// <summary>
        /// Get the diag status response
        /// </summary>
        /// <returns></returns>
        public DiagsStatusServiceResponse GetDiagsStatusResponse(string jobId)
        {
            ServiceException exception = null;
            try
            {
                // The indexer throws KeyNotFoundException when no RunDiags entry exists. The catch
                // below logs this, leaves exception null and still returns the status.
                var jobDetails = _JobIdList[ESupportJobType.RunDiags].FirstOrDefault(x => x.JobId == jobId);
                if (jobDetails != null)
                {
                    jobDetails.LastResponseSentTime = DateTime.Now;
                }
                // The error comes from the first job, not the matching one. AddErrorInfo gives
                // every job of the type the same exception instance.
                exception = _JobIdList[ESupportJobType.RunDiags].FirstOrDefault()?.Exception;
            }
            catch
            {
                Logger.Error("not found the job id for the run diags");
            }
            // The caller gets a new DiagsStatusResponse, but the TestCompleted and TestRunning
            // lists are the same List instances as in the live status, so later updates can show
            // through them.
            var diagsSnapshot = new DiagsStatusResponse
            {
                TestCompleted = diagsStatusResponse.TestCompleted,
                TestRunning = diagsStatusResponse.TestRunning,
                ScanCompletedList = diagsStatusResponse.ScanCompletedList,
                CurrentStage = diagsStatusResponse.CurrentStage,
                CurrentTask = diagsStatusResponse.CurrentTask,
                JobId = diagsStatusResponse.JobId,
                Locale = diagsStatusResponse.Locale,
                Progress = diagsStatusResponse.Progress
            };
            var response = new DiagsStatusServiceResponse
            {
                Data = diagsSnapshot,
                Exception = exception
            };
            return response;
        }

        /// <summary>
        /// Get the device list status response
        /// </summary>
        /// <returns></returns>
        public DiagsStatusServiceResponse GetDeviceListStatusResponse(string jobId)
        {
            ServiceException exception = null;
            try
            {
                // As in GetDiagsStatusResponse, a missing DeviceList entry throws and is caught.
                // Here the live status object itself is returned, not a copy.
                if (_JobIdList[ESupportJobType.DeviceList].FirstOrDefault(x => x.JobId == jobId) != null)
                {
                    _JobIdList[ESupportJobType.DeviceList].FirstOrDefault(x => x.JobId == jobId).LastResponseSentTime = DateTime.Now;
                }
                exception = _JobIdList[ESupportJobType.DeviceList].FirstOrDefault()?.Exception;
            }
            catch
            {
                Logger.Error("not found the job id for the device list diags");
            }
            var response = new DiagsStatusServiceResponse
            {
                Data = deviceListStatusResponse,
                Exception = exception
            };
            return response;
        }

        /// <summary>
        /// Get the job type for the job id
        /// </summary>
        /// <param name="jobid"></param>
        public ESupportJobType GetESupportJobType(string jobid)
        {
            // The first type whose list holds the ID wins. With no match, FirstOrDefault returns a
            // default pair, so the result is the enum's zero value, which a caller cannot tell
            // apart from a real match of that type.
            return _JobIdList.FirstOrDefault(e => e.Value.Any(kv => kv.JobId == jobid)).Key;
        }

        /// <summary>
        /// Add error info detail to the respective job id
        /// </summary>
        /// <param name="code"></param>
        /// <param name="Message"></param>
        /// <param name="recovery"></param>
        public void AddErrorInfo(EsupportErrorCode code, string Message, bool recovery = false)
        {
            Logger.Info($"Error occurred with {code} and message as {Message}.");
            // The code is sent as its numeric value in text form. For example, a code with value 5
            // gives "5".
            ServiceException exception = new ServiceException
            {
                Code = Convert.ToString((int)code),
                Message = Message,
                Recovery = recovery,
                Type = GetTypeOfException(code)
            };
            // The same exception is stamped on every job of both types, overwriting any earlier
            // one, whichever type caused the error.
            if (this._JobIdList.TryGetValue(ESupportJobType.DeviceList, out List<EsupportJobDetails> deviceListJobs))
            {
                deviceListJobs.ForEach(x => x.Exception = exception);
            }
            if (this._JobIdList.TryGetValue(ESupportJobType.RunDiags, out List<EsupportJobDetails> diagJobs))
            {
                diagJobs.ForEach(x => x.Exception = exception);
            }
        }

        /// <summary>
        /// Clear the in-memory status and pending request of the job type
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public void ClearDiagnosticJobs(ESupportJobType eSupportJobType)
        {
            // The job ID lists are left alone. RemoveJobId's empty-list path and callers remove
            // IDs separately.
            if (eSupportJobType == ESupportJobType.DeviceList)
            {
                // Clearing resets the status objects to empty ones: status updates and reads reach
                // them before UpdateObject rebuilds them for the next first job of the type.
                deviceListStatusResponse = new DeviceListStatusResponse();
                DeviceListRequestModel = null;
            }
            if (eSupportJobType == ESupportJobType.RunDiags)
            {
                diagsStatusResponse = new DiagsStatusResponse();
                DiagnosticRequestModel = null;
            }
        }

        /// <summary>
        /// Getting TestCompleted forr active script and all previous script test completed list
        /// </summary>
        /// <returns></returns>
        private List<TestsCompleted> GetAllSriptTestCompletedResult()
        {
            // Null per-script entries, which UpdateScanProgress stores when testCompleted is null,
            // are skipped before flattening.
            return diagsStatusResponse.ScanCompletedList
           .Where(x => x.Value != null)
           .SelectMany(x => x.Value)
           .ToList();
        }

        /// <summary>
        /// Setting Type of error
        /// </summary>
        /// <param name="Code"></param>
        public string GetTypeOfException(EsupportErrorCode Code)
        {
            // Groups error codes into the category string sent to the client. Any code not listed,
            // including Error_ScanHistory, becomes "GeneralException".
            switch (Code)
            {
                case EsupportErrorCode.Error_Enumeration:
                case EsupportErrorCode.Error_RunDiagnostics:
                case EsupportErrorCode.InvalidRequest:
                case EsupportErrorCode.RequestProcessingError:
                case EsupportErrorCode.Idiag_IntializeShimException:
                case EsupportErrorCode.Idiag_InitializeTimeOut:
                case EsupportErrorCode.Idiag_RegisterTimeOut:
                case EsupportErrorCode.FailedToLoadHWPlugin:
                case EsupportErrorCode.Idiag_DiagnosticPluginLoadaFailure:
                case EsupportErrorCode.Idiag_InstrPluginLoadaFailure:
                case EsupportErrorCode.InvalidScriptConfiguration:
                case EsupportErrorCode.InvalidScriptFileName:
                case EsupportErrorCode.InvalidScriptStructure:
                case EsupportErrorCode.InvalidOrNoScripts:
                    return "ScanInitiationError";

                case EsupportErrorCode.Error_RunDiagnosticsProgress:
                case EsupportErrorCode.Idiag_RunDiagnosticsTimeOut:
                case EsupportErrorCode.DiagRequestProcessingFailed:
                case EsupportErrorCode.DiagProgressProcessingFailed:
                    return "DiagnosticError";

                case EsupportErrorCode.Error_EnumerationProgress:
                case EsupportErrorCode.Idiag_DataCollectionException:
                case EsupportErrorCode.Idiag_CategorizationConversionException:
                case EsupportErrorCode.Idiag_SystemInformationTimeOut:
                case EsupportErrorCode.Idiag_DiagsInformationTimeOut:
                case EsupportErrorCode.Idiag_SendResponseTimeOut:
                case EsupportErrorCode.EnumerationInvocationFailed:
                    return "EnumerationError";

                case EsupportErrorCode.NonAdmin:
                    return "NonAdminError";

                case EsupportErrorCode.Error_StaticComponent:
                case EsupportErrorCode.InvalidJobID:
                    return "ArgumentsMissingError";

                case EsupportErrorCode.Error_CancelDiagnostics:
                case EsupportErrorCode.NoScanToCancel:
                case EsupportErrorCode.InvalidCancelRequest:
                    return "ErrorInScanCancel";

                case EsupportErrorCode.EnumerationRequestProcessing:
                case EsupportErrorCode.WebScanInProgress:
                case EsupportErrorCode.UserScanInProgress:
                case EsupportErrorCode.Idiag_MultipleRequest:
                    return "ScanInProgressError";

                case EsupportErrorCode.WebsocketError:
                    return "ServiceStartError";

                case EsupportErrorCode.InstallationError:
                case EsupportErrorCode.ApplicationDownloadError:
                case EsupportErrorCode.CabDownloadError:
                case EsupportErrorCode.ApplicationValidationError:
                case EsupportErrorCode.CabValidationError:
                case EsupportErrorCode.ApplicationHashValidationError:
                case EsupportErrorCode.CabDecompressionError:
                case EsupportErrorCode.NetworkNotAvaialbleError:
                case EsupportErrorCode.SpaceNotAvailableError:
                case EsupportErrorCode.SupportAssistAgentHigherVersionNotAvailable:
                case EsupportErrorCode.UnknownInstallationError:
                case EsupportErrorCode.ApplicationDownloadCanceled:
                    return "InstallationError";

                case EsupportErrorCode.Error_ScanHistory:
                default:
                    return "GeneralException";
            }
        }

        /// <summary>
        /// Add request for re-scan 
        /// </summary>
        /// <param name="enqueuedRequest"></param>
        public void AddRequest(EnqueuedRequest enqueuedRequest)
        {
            // Each type holds at most one pending re-scan request, so a newer one replaces the
            // older. Requests of other types are ignored.
            if (enqueuedRequest.JobType == ESupportJobType.DeviceList)
            {
                DeviceListRequestModel = enqueuedRequest;
            }
            else if (enqueuedRequest.JobType == ESupportJobType.RunDiags)
            {
                DiagnosticRequestModel = enqueuedRequest;
            }
        }

        /// <summary>
        /// Clear the request for re-scan
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public void ClearRequest(ESupportJobType eSupportJobType)
        {
            // Only clears the pending request. The status objects and job IDs stay as they are.
            if (eSupportJobType == ESupportJobType.DeviceList)
            {
                DeviceListRequestModel = null;
            }
            else if (eSupportJobType == ESupportJobType.RunDiags)
            {
                DiagnosticRequestModel = null;
            }
        }

        /// <summary>
        /// Get the request param
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public EnqueuedRequest GetRequestedModel(ESupportJobType eSupportJobType)
        {
            // Returns null for other job types and when no request is pending.
            if (eSupportJobType == ESupportJobType.DeviceList)
            {
                return DeviceListRequestModel;
            }
            else if (eSupportJobType == ESupportJobType.RunDiags)
            {
                return DiagnosticRequestModel;
            }
            return null;
        }

        /// <summary>
        /// Method to get system details
        /// </summary>
        /// <param name="sysArch"></param>
        /// <param name="osversion"></param>
        public SystemDetails GetSystemDetails(string sysArch, string osversion)
        {
            // OSName is always empty. The OS fields are set before the process lookup, so they
            // survive a failure there.
            var systemInfo = new SystemDetails();
            try
            {
                systemInfo.OSName = "";
                systemInfo.OSArch = sysArch;
                systemInfo.OSVersion = osversion;
                // GetProcessById throws when that process is no longer running, and reading
                // MainModule can fail on access. Both are caught below, leaving the name and
                // version fields unset.
                using var agentProcess = Process.GetProcessById(AppConstants.ParentProcessId);
                var browserVersion = FileVersionInfo.GetVersionInfo(agentProcess.MainModule.FileName);
                systemInfo.BrowserName = browserVersion.ProductName;
                systemInfo.BrowserVersion = browserVersion.ProductVersion;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in the Get System Details method. " + ex.Message);
            }
            return systemInfo;
        }

       /// <summary>
       /// Get the current locale based on the server request
       /// </summary>
        public string GetCurrentLocale()
        {
            // Normalizes null or whitespace to an empty string, so callers never get null.
            if (string.IsNullOrWhiteSpace(CurrentLocale))
            {
                return string.Empty;
            }

            return CurrentLocale;
        }

        /// <summary>
        /// Set Language
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="fallBackLocale"></param>
        public void SetLanguage(string locale, string fallBackLocale)
        {
            // The fallback is stored as given, even when it is itself blank. GetCurrentLocale then
            // reports it as empty.
            if (!string.IsNullOrWhiteSpace(locale))
            {
                this.CurrentLocale = locale;
            }
            else
            {
                this.CurrentLocale = fallBackLocale;
            }
        }

        /// <summary>
        /// Get the user validation error message from the esupport object
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public ServiceException GetException(ESupportJobType eSupportJobType)
        {
            // Unlike the status getters, a missing type throws KeyNotFoundException to the caller.
            // Only the first job's exception is returned.
            return _JobIdList[eSupportJobType].FirstOrDefault()?.Exception;
        }

        /// <summary>
        /// Remove any diag job and device list job on any exception
        /// </summary>
        /// <param name="eSupportJobType"></param>
        public void RemoveJobsOnError(ESupportJobType eSupportJobType)
        {
            // Drops every job ID of the type at once. Unlike RemoveJobId's empty-list path, the
            // status object and pending request are kept.
            _JobIdList.Remove(eSupportJobType);
        }

        /// <summary>
        /// Add the Param
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="locale"></param>
        /// <param name="jobId"></param>
        public void AddLocale(ESupportJobType eSupportJobType, string locale, string jobId)
        {
            // Stores the locale last set through SetLanguage on the matching job. A missing type
            // throws KeyNotFoundException and an unknown ID throws NullReferenceException.
            _JobIdList[eSupportJobType].FirstOrDefault(x => x?.JobId == jobId).Locale = CurrentLocale;
        }

        /// <summary>
        ///   Get the locale stored for the job id
        /// </summary>
        /// <param name="eSupportJobType"></param>
        /// <param name="jobId"></param>
        public string GetLocale(ESupportJobType eSupportJobType, string jobId)
        {
            string locale = string.Empty;
            // An unknown type gives an empty string. A known type with an unknown ID gives null
            // through the ?. operator.
            if (_JobIdList.TryGetValue(eSupportJobType, out var jobIdList))
            {
                locale = jobIdList.FirstOrDefault(x => x.JobId == jobId)?.Locale;
            }
            return locale;
        }

        /// <summary>
        /// Check if the current request is esupport request
        /// </summary>
        public bool IsEsupportFlow()
        {
            // True whenever either key exists, even with an empty list, which RemoveJobId can
            // leave behind.
            return _JobIdList.Any(x => x.Key == ESupportJobType.RunDiags || x.Key == ESupportJobType.DeviceList);
        }

        /// <summary>
        /// Check if any diag scan has been completed
        /// </summary>
        /// <returns></returns>
        public bool IsFinalResponseReceived()
        {
            // Becomes true after a stage "4" update. A status object recreated by UpdateObject or
            // ClearDiagnosticJobs holds its own default stage instead.
            return diagsStatusResponse.CurrentStage == DiagnosticScanStage.Result.ToString();
        }
    }
}
