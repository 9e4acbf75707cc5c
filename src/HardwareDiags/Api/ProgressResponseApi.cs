/*
 * Consumes hardware-diagnostics progress messages and, when one belongs to the eSupport scan
 * source, records it in the shared eSupport job status. Invoke validates the message, picks the
 * eSupport entry from its request details and parses its RequestId into a job type; in the
 * eSupport flow it first records any error details, translated by MapToEsupportErrorCode.
 * Device-list responses, and run-diags responses carrying SystemInformation, go to the enumeration
 * path. Other run-diags responses go to ProcessRunTestResult under a static lock, which reports
 * in-progress or completed status and, on completion, saves results in the background.
 */
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags.Api
{

    /// <summary>
    /// Service method to consume progress response /run status / enumeration response from HardwarePlugin
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProgressResponseApi : BaseHandler
    {
        /// <summary>
        /// Static, so run-test updates from every ProgressResponseApi instance are serialized,
        /// which keeps the final-response check and the status update in ProcessRunTestResult from
        /// interleaving.
        /// </summary>
        private static object _syncUpdate = new object();

        private readonly IPluginResolver _pluginResolver;
        /// <summary>
        /// Local reference to store ESupportProgress
        /// </summary>
        private IESupportJobStatus JobStatus { get; set; }

        /// <summary>
        /// Reference to HardwareDiagsHelper
        /// </summary>
        private IDiagsHelper HardwareDiagsHelper { get; set; }

        /// <summary>
        /// Data store object
        /// </summary>
        private ICentralDataStore DataStore
        {
            // Resolved through the plugin resolver on each access; the as-cast yields null if the
            // resolved plugin is not an ICentralDataStore.
            get
            {
                return _pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }

        private readonly ILogger Logger = LogManager.GetLogger(typeof(ProgressResponseApi));

        /// <summary>
        /// Progress response api constructor
        /// </summary>
        /// <param name="messageRouterManager">MessageRouterManager instance</param>
        public ProgressResponseApi(IMessageRouterManager messageRouterManager, IESupportJobStatus eSupportJobStatus,
            IDiagsHelper hardwareDiagsHelper, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            JobStatus = eSupportJobStatus;
            HardwareDiagsHelper = hardwareDiagsHelper;
            _pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Processes enumeration and run diags progress responses
        /// </summary>
        /// <param name="message">Hardware diags progress response</param>
        public override void Invoke(BaseCommand message)
        {
            // The as-cast yields null for other argument types, and the validation below rejects
            // that null.
            HardwareDiagsResponseArguments progressArgs = message.Arguments as HardwareDiagsResponseArguments;
            if (!IseSupportProgressMessage(progressArgs))
            {
                return;
            }

            // Only the first request detail whose ScanSource is Esupport is acted on; messages
            // without one are ignored.
            RequestDetails requestDetails = GetESupportRequestDetails(progressArgs.ProgressResponse.RequestDetails);
            if (requestDetails == null)
            {
                return;
            }
            // The parse result is discarded: an unparsable RequestId leaves jobType at the enum's
            // default value, and the switch then handles that value like any other.
            _ = Enum.TryParse(requestDetails.RequestId, out ESupportJobType jobType);
            // Error details are recorded before the job-type dispatch, so they reach the job
            // status even for job types the switch ignores.
            if (JobStatus.IsEsupportFlow())
            {
                MapAndAddEsupportErrorDetails(progressArgs);
            }

            switch (jobType)
            {
                case ESupportJobType.DeviceList:
                    ProcessEnumerationResult(progressArgs);
                    break;
                case ESupportJobType.RunDiags:
                    // A run-diags request can also return system information, which is handled as
                    // enumeration data rather than as test progress.
                    if (progressArgs.ProgressResponse.ResponseData is Torritix.SupportAssist.Client.DomainModel.SystemInformation)
                    {
                        ProcessEnumerationResult(progressArgs);
                    } else
                    {
                        lock (_syncUpdate)
                        {
                            ProcessRunTestResult(progressArgs);
                        }
                    }
                    break;
                default:
                    break;
            }
            // Drops the job status reference, held since construction, once the message is
            // handled.
            JobStatus = null;
        }

        private void MapAndAddEsupportErrorDetails(HardwareDiagsResponseArguments progressArgs)
        {
            // Messages without ErrorDetails add nothing; otherwise the code is translated and the
            // description is passed on as given.
            if (progressArgs.ProgressResponse.ErrorDetails != null)
            {
                JobStatus.AddErrorInfo(
                    MapToEsupportErrorCode(progressArgs.ProgressResponse.ErrorDetails.Code),
                    progressArgs.ProgressResponse.ErrorDetails.Description, false);
            }
        }

        /// <summary>
        /// Pure lookup from an incoming numeric error code to an EsupportErrorCode. Codes 1020 and
        /// 1028 both give InvalidCancelRequest, and any unlisted code, such as 9999, gives
        /// UnhandledException.
        /// </summary>
        public static EsupportErrorCode MapToEsupportErrorCode(int code)
        {
            switch (code)
            {
                case 1002: return EsupportErrorCode.InvalidRequest;
                case 1005: return EsupportErrorCode.RequestProcessingError;
                case 1030: return EsupportErrorCode.FailedToLoadHWPlugin;
                case 1007: return EsupportErrorCode.EnumerationRequestProcessing;
                case 1008: return EsupportErrorCode.EnumerationInvocationFailed;
                case 1021: return EsupportErrorCode.DiagProgressProcessingFailed;
                case 1041: return EsupportErrorCode.DiagRequestProcessingFailed;
                case 1052: return EsupportErrorCode.WebScanInProgress;
                case 1054: return EsupportErrorCode.UserScanInProgress;
                case 1020: return EsupportErrorCode.InvalidCancelRequest;
                case 1028: return EsupportErrorCode.InvalidCancelRequest;
                case 1029: return EsupportErrorCode.NoScanToCancel;
                case 1200: return EsupportErrorCode.Idiag_DiagnosticPluginLoadaFailure;
                case 1201: return EsupportErrorCode.Idiag_InstrPluginLoadaFailure;
                case 1055: return EsupportErrorCode.Idiag_DataCollectionException;
                case 1056: return EsupportErrorCode.Idiag_MultipleRequest;
                case 1057: return EsupportErrorCode.Idiag_UnknownShimException;
                case 1058: return EsupportErrorCode.Idiag_IntializeShimException;
                case 1059: return EsupportErrorCode.Idiag_CategorizationConversionException;
                case 1060: return EsupportErrorCode.Idiag_DeRegistration;
                case 1047: return EsupportErrorCode.Idiag_GenericTimeOut;
                case 3001: return EsupportErrorCode.Idiag_InitializeTimeOut;
                case 3002: return EsupportErrorCode.Idiag_RegisterTimeOut;
                case 3003: return EsupportErrorCode.Idiag_SystemInformationTimeOut;
                case 3004: return EsupportErrorCode.Idiag_DiagsInformationTimeOut;
                case 3005: return EsupportErrorCode.Idiag_SendResponseTimeOut;
                case 3006: return EsupportErrorCode.Idiag_RunDiagnosticsTimeOut;
                case 1061: return EsupportErrorCode.InvalidScriptConfiguration;
                case 1062: return EsupportErrorCode.InvalidScriptFileName;
                case 1063: return EsupportErrorCode.InvalidScriptStructure;
                case 1064: return EsupportErrorCode.InvalidOrNoScripts;
                default: return EsupportErrorCode.UnhandledException;
            }
        }

        /// <summary>
        /// Handles run diags progress response
        /// </summary>
        /// <param name="progressArgs">Run diags response</param>
        private void ProcessRunTestResult(HardwareDiagsResponseArguments progressArgs)
        {
            // Responses whose data is not DiagsRunningInformation are ignored without logging.
            DiagsRunningInformation diagsInfo = progressArgs.ProgressResponse.ResponseData
                as DiagsRunningInformation;
            if (diagsInfo != null)
            {
                Logger.Info($"RunTest progress received: {progressArgs.ProgressResponse.Progress}");

                // Once the job status reports a final response, later progress is dropped, so a
                // late message cannot overwrite a completed run.
                if (JobStatus.IsFinalResponseReceived())
                {
                    return;
                }

                // Below HundredPercentCompletion the run is reported as HardwareRunInProgress with
                // the current progress and test lists; at or above it, the completed branch runs.
                if (progressArgs.ProgressResponse.Progress < AppConstants.HundredPercentCompletion)
                {
                    JobStatus.UpdateDiagsScanStatus(
                        ((int)EESupportStatus.HardwareRunInProgress).ToString(),
                        progressArgs.ProgressResponse.Progress.ToString(),
                        diagsInfo.TestsCompleted, diagsInfo.TestsRunning, 0);
                }
                else
                {
                    // Should be removed cache when diags scan cancelled
                    if (diagsInfo.Scripts.Result.Contains("Canceled")
                        && diagsInfo.TestsCompleted == null
                        && diagsInfo.TestsRunning == null)
                    {
                        // The match is a substring check on Scripts.Result, and both test lists
                        // must be null; a cancelled run that still has tests recorded keeps the
                        // cache.
                        HardwareDiagsUtility.CachedEnumerationData = null;
                    }

                    // Completed status is recorded before the save starts, so readers of the job
                    // status see completion without waiting for the save.
                    JobStatus.UpdateDiagsScanStatus(
                            ((int)EESupportStatus.HardwareRunCompleted).ToString(),
                            progressArgs.ProgressResponse.Progress.ToString(),
                            diagsInfo.TestsCompleted, diagsInfo.TestsRunning, 0);
                    // The save runs on the thread pool and is not awaited. The scan-source check
                    // happens when the task runs, so results are saved only if
                    // DiagnosticScanInformation still belongs to Esupport at that moment.
                    _ = System.Threading.Tasks.Task.Run(() =>
                    {
                        if (AppConstants.DiagnosticScanInformation != null
                            && AppConstants.DiagnosticScanInformation.ScanSource == EScanSource.Esupport)
                        {
                            HardwareDiagsHelper.SaveHardwareTestResult(diagsInfo, DataStore, AppConstants.DiagnosticScanInformation);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Handles hardware enumeration response data
        /// </summary>
        /// <param name="progressArgs">Enumeration response</param>
        private void ProcessEnumerationResult(HardwareDiagsResponseArguments progressArgs)
        {
            Logger.Info($"Enumeration progress received: {progressArgs.ProgressResponse.Progress}");
            // Enumeration updates take no lock and are passed whole to the job status.
            JobStatus.UpdateEnumerationData(progressArgs);
        }

        /// <summary>
        /// Validates incoming Progress response notification
        /// </summary>
        /// <param name="progressArgs">incoming request</param>
        /// <returns>true if incoming progress response notification is valid</returns>
        private static bool IseSupportProgressMessage(HardwareDiagsResponseArguments progressArgs)
        {
            // The message is ignored if the arguments are null (this includes a failed cast in
            // Invoke), if the response is missing, or if the request details are null or empty.
            if (progressArgs == null || progressArgs.ProgressResponse == null
                || progressArgs.ProgressResponse.RequestDetails == null
                || progressArgs.ProgressResponse.RequestDetails.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get eSupport request details from request details list
        /// </summary>
        /// <param name="requestDetails">Request detail list</param>
        /// <returns>eSupport Request detail</returns>
        private static RequestDetails GetESupportRequestDetails(List<RequestDetails> requestDetails)
        {
            if (requestDetails == null || requestDetails.Count <= 0)
            {
                return null;
            }
            // List.Find returns the first match, or null when no entry has the Esupport scan
            // source.
            return requestDetails.Find(x => x.ScanSource == EScanSource.Esupport);
        }
    }
}
