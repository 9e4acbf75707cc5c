/*
 * Watches eSupport responses and, once none has arrived for 300 seconds, tears down the
 * hardware-diagnostics agents and uploads collected data. The constructor subscribes to the static
 * DetectUtility.OnESupportResponseSend event. Each response restarts a single timer under
 * _syncObject and may reset the stored eSupport diagnostics state. When the timer fires,
 * OnTimerElapsed disposes it, unloads plugins and sub-agents, removes the diagnostics and
 * enumeration app states and starts an automatic collection upload.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.ServiceRegistry;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    [ExcludeFromCodeCoverage]
    public class HardwareAgentTermineHandler : IHardwareAgentTermineHandler
    {
        #region Private Members

        /// <summary>
        /// Timer used to terminate the agent
        /// </summary>
        private Timer _terminateTimer;

        /// <summary>
        /// terminate call interval in seconds after esupport call
        /// </summary>
        private readonly int _terminateCallIntervalinSecs = 300;

        /// <summary>
        /// Lock Object
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Plugin resolver property
        /// </summary>
        private IPluginResolver PluginResolver { get; set; }

        /// <summary>
        /// eSupport job status property
        /// </summary>
        private IESupportJobStatus JobStatus { get; set; }

        /// <summary>
        /// Terminate agents property
        /// </summary>
        private ITerminateAgents TerminateAgents { get; set; }

        /// <summary>
        /// Data store object
        /// </summary>
        private ICentralDataStore DataStore
        {
            get
            {
                // Resolved anew on each access and null when the resolved plugin is not an
                // ICentralDataStore; in that case the state-removal calls below are skipped and
                // log a null status.
                return PluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }

        /// <summary>
        /// Uploader object for file upload.
        /// </summary>
        private IFileUpload FileUploader
        {
            get
            {
                // Resolved on each access through the same resolver as DataStore.
                return PluginResolver.GetInternalPlugin
                                (Helper.AppConstants.Agent, typeof(IFileUpload)) as IFileUpload;
            }
        }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareAgentTermineHandler));

        #endregion

        #region public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pluginResolver">instance of <see cref="PluginResolver"/>.</param>
        public HardwareAgentTermineHandler(IPluginResolver pluginResolver, IESupportJobStatus eSupportJobStatus, ITerminateAgents terminateAgents)
        {
            PluginResolver = pluginResolver;
            JobStatus = eSupportJobStatus;
            TerminateAgents = terminateAgents;
            // Removing before adding keeps this instance's handler registered only once even if
            // the subscription runs again; the static event then holds a reference to the
            // instance.
            DetectUtility.OnESupportResponseSend -= OnESupportResponseSendEvent;
            DetectUtility.OnESupportResponseSend += OnESupportResponseSendEvent;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Triggered when hardware diags scan response from Hardware plugin.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="response">Esupport message</param>
        private void OnESupportResponseSendEvent(object sender, EsupportDiagsServiceResponse response)
        {
            Logger.Debug($"ESupport response event received at time :{DateTime.Now}");
            lock (_syncObject)
            {
                // StopTimer nulls the field, and StartTimer needs that null to create a fresh
                // timer; without the stop, StartTimer would leave the old countdown running
                // instead of restarting it.
                if (_terminateTimer != null)
                {
                    StopTimer();
                }
                StartTimer();
            }
            // Runs outside the lock, so a slow state removal does not hold up timer handling.
            UpdateESupportHardwareScanSystemStatus(response);
        }

        /// <summary>
        /// Update ESupport Harwdare scan
        /// </summary>
        /// <param name="response">Service response</param>
        private void UpdateESupportHardwareScanSystemStatus(EsupportDiagsServiceResponse response)
        {
            // A completed device-list response leaves the stored state as it is; only a
            // diagnostics error or diagnostics completion resets it.
            if (response.data is DeviceListStatusResponse enumerationResult && enumerationResult.Progress.CurrentValue == 100)
            {
                return;
            }
            if (response.Exception != null && !string.IsNullOrEmpty(response.Exception.Code))
            {
                Logger.Debug("Exception is raised");
            }
            if ((response.Exception != null && !string.IsNullOrEmpty(response.Exception.Code))
                || (response.data is DiagsScanFinalResponse diagsScanResponse && diagsScanResponse.Progress != null
                && diagsScanResponse.Progress.CurrentValue == AppConstants.HundredPercentCompletion))
            {
                // The reset happens when the response carries an exception code or a final
                // diagnostics response at HundredPercentCompletion. The async removal is waited on
                // synchronously, which blocks the thread raising the event.
                bool? status = DataStore?.RemoveCurrentAppStateAsync(EOperationType.Diagnostics,
                             EScanSource.Esupport).ConfigureAwait(false).GetAwaiter().GetResult();
                Logger.Info($"ESupport hardware scan state reset status:{status}");
                return;
            }
            Logger.Debug("status is not reset.");
        }

        /// <summary>
        /// Starts timer to terminate after esupport call
        /// </summary>
        private void StartTimer()
        {
            // Does nothing if a timer already exists, so callers must stop the old one first to
            // restart the countdown.
            if (_terminateTimer == null)
            {
                Logger.Debug($"Starting hardware diags agent termination timer :{DateTime.Now}");
                _terminateTimer = new Timer();
                // With 300 seconds this gives 300000 ms, and Elapsed is raised on a thread-pool
                // thread. AutoReset keeps its default, but OnTimerElapsed stops and disposes the
                // timer, so each timer fires once.
                _terminateTimer.Interval = TimeSpan.FromSeconds(_terminateCallIntervalinSecs).TotalMilliseconds;
                _terminateTimer.Elapsed += OnTimerElapsed;
                _terminateTimer.Enabled = true;
                _terminateTimer.Start();
            }
        }

        /// <summary>
        /// Stops timer after esupport call
        /// </summary>
        private void StopTimer()
        {
            if (_terminateTimer != null)
            {
                Logger.Debug($"Stoping hardware diags agent termination timer :{DateTime.Now}");
                _terminateTimer.Stop();
                // Detaching the handler and nulling the field let StartTimer build a fresh timer
                // next time.
                _terminateTimer.Elapsed -= OnTimerElapsed;
                _terminateTimer.Dispose();
                _terminateTimer = null;
            }
        }

        /// <summary>
        /// Cleanup hardware diags resources and agent after timer timout
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Info($"ESupport hardware scan response timeout at: {DateTime.Now}");
            lock (_syncObject)
            {
                // The timer is disposed under the lock first; a response that arrives during
                // cleanup then starts a new countdown rather than reusing this one.
                StopTimer();
            }
            // The cleanup steps run in order outside the lock: unload plugins and sub-agents,
            // remove the diagnostics state and then the enumeration state, then upload
            // collections.
            TerminateAgents.UnLoadPluginsAndTerminateSubAgents(AppConstants.Agent, EServiceType.Esupport, 60);
            bool? status = DataStore?.RemoveCurrentAppStateAsync(EOperationType.Diagnostics,
                               EScanSource.Esupport).ConfigureAwait(false).GetAwaiter().GetResult();
            Logger.Info($"Cleanup ESupport hardware scan state reset status:{status}");
            status = DataStore?.RemoveCurrentAppStateAsync(EOperationType.Enumeration,
                  EScanSource.Esupport).ConfigureAwait(false).GetAwaiter().GetResult();
            Logger.Info($"Cleanup ESupport enumeration state reset status:{status}");
            // The upload is waited on synchronously; only a successful result logs the FusId and
            // the bare file name taken via Path.GetFileName.
            FusDetails fusDetails = FileUploader.UploadCollectionsAsync(EUploadType.Automatic)
                .ConfigureAwait(false).GetAwaiter().GetResult();
            if (fusDetails.Status)
            {
                Logger.Info($"ESupport collection upload status:{fusDetails.Status}, UploadType:{fusDetails.UploadType}, " +
                    $"  Fus Id:{fusDetails.FusId}, FileName:{Path.GetFileName(fusDetails.FileName)}");
            }
            else
            {
                Logger.Info($"ESupport collection upload status:{fusDetails.Status}");
            }
        }
        #endregion
    }
}
