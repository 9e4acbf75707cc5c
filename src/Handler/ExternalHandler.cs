/*
 * Sets up the esupport plugin's scheduled work and handles it when it fires. Registration first
 * fetches the scheduler plugin. It then makes sure triggers exist for a session-change job, a
 * recurring upload job and, unless cryptographic signing reads as enabled, an application-event
 * job, and subscribes a handler to each name on the agent. The session handler hands off to the
 * esupport initialization object. The upload handler builds debug-log requests from recent
 * ClickFix records in the central data store and uploads them. The event handler removes its own
 * trigger and uploads collections once if a flag asks. Every async plugin call is blocked on
 * synchronously.
 */
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [SupportedOSPlatform("windows")]
    public class ExternalHandler : IExternalHandler
    {
        /// <summary>
        /// Holds the logger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ExternalHandler));

        /// <summary>
        /// Holds an instance of IEsupportInitialization
        /// </summary>
        private readonly IEsupportInitialization esupportInitialization;

        /// <summary>
        /// Instance of plugin resolver
        /// </summary>
        private readonly IPluginResolver pluginResolver;

        /// <summary>
        /// To retain scheduler instance
        /// </summary>
        private IScheduler Schedular { get; set; }

        /// <summary>
        /// Each name here is used both as the scheduler criteria name and as the agent event
        /// subscribed to, so the two calls must pass the same string.
        /// </summary>
        private const string _SessionChangeEventName = "EsupportSessionChanged";

        private const string _MspEveentName = "EsupportMSPInstallEvent";

        private const string _EsupportUpload = "EsupportUploadCollection";

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalHandler"/> class
        /// </summary>
        public ExternalHandler(IPluginResolver _pluginResolver, IEsupportInitialization _esupportInitialization)
        {
            pluginResolver = _pluginResolver;
            esupportInitialization = _esupportInitialization;
        }

        /// <summary>Resgisters for events.</summary>
        public void ResgisterForEvents()
        {
            // InitializeService must run first because it fills Schedular, which the registration
            // methods dereference; without it they would throw a NullReferenceException that is
            // only logged.
            InitializeService();
            RegisterSessionChangeJob();
            RegisterEsupportUploadJob();
            // The event job is registered only when the EnableCryptographicSigning setting does
            // not read as true, with false passed to GetBoolValueFromString; the async settings
            // read is blocked on here.
            if (!ExtensionUtility.GetBoolValueFromString((pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore).GetAppSettingsValueAsync(EAppSetting.EnableCryptographicSigning).ConfigureAwait(false).GetAwaiter().GetResult(), false))
            {
                RegisterForMSPInstallEvent();
            }
        }

        /// <summary>
        /// To register for session change job
        /// </summary>
        private void RegisterSessionChangeJob()
        {
            try
            {
                // The trigger is stored in the scheduler only on the first service start; on later
                // starts only the agent subscription below is made, so the handler depends on the
                // trigger created then.
                if ((pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore).CheckIfFirstServiceStartAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    var configuration = new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.EsupportSessionChange };
                    Schedular.RegisterOrUpdateAsync(configuration, _SessionChangeEventName, 0, false).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                // Subscribed on every start, whether or not the trigger was just created.
                AppConstants.Agent.RegisterForEvent(_SessionChangeEventName, SessionChanged);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so ResgisterForEvents still goes on to
                // register the upload and event jobs.
                Logger.Error($"Error occurs while executing: session change Error:{ex.Message}");
            }
        }

        /// <summary>
        /// To trigger the session change event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void SessionChanged(object sender, EventManagerArgs e)
        {
            Logger.Info("Checking the session change event.");
            esupportInitialization.HandleSessionChange();
        }

        /// <summary>
        /// To register the esupport upload job
        /// </summary>
        private void RegisterEsupportUploadJob()
        {
            try
            {
                // Unlike the session job, this checks whether the scheduler already holds criteria
                // under the name, so the trigger is recreated on any start where it is missing,
                // not only the first.
                if (!Schedular.IsScheduledCriteriaAvailableAsync(_EsupportUpload).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    // Fires every 360 minutes (6 hours) and also at client startup; the 6-hour
                    // windows in the scan checks below equal this interval.
                    var configuration = new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.Interval, SecondaryTriggerConditions = new List<SecondaryTriggerCondition> { SecondaryTriggerCondition.ClientStartup }, TimeIntervalInMinutes = 360 };
                    Schedular.RegisterOrUpdateAsync(configuration, _EsupportUpload, 0, false).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                AppConstants.Agent.RegisterForEvent(_EsupportUpload, UploadCollectionEsupport);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurs while executing: esupport upload Error:{ex.Message}");
            }
        }

        /// <summary>
        /// To upload the collection
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void UploadCollectionEsupport(object sender, EventManagerArgs e)
        {
            Logger.Info("Checking the event for uploading the collection for esupport.");
            // If the upload plugin cannot be resolved, nothing is collected or uploaded.
            if (pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(IFileUpload)) is IFileUpload fileUploadPlugin)
            {
                var debugLogsRequestList = new List<DebugLogsRequest>();
                // ESupport and Entitlement logs are always requested; ScanReport and HwDiagnostics
                // are added only when the matching ClickFix scan ran in the last 6 hours. For
                // example, a recent driver scan with no hardware scan gives ESupport, ScanReport,
                // Entitlement.
                debugLogsRequestList.Add(CommonUtility.GetDebugLogInfo(EDebugLogType.ESupport));
                var isBDBOpsExecuted = CheckIfBDBOperationsExecuted();
                if (isBDBOpsExecuted)
                {
                    debugLogsRequestList.Add(CommonUtility.GetDebugLogInfo(EDebugLogType.ScanReport));
                }
                debugLogsRequestList.Add(CommonUtility.GetDebugLogInfo(EDebugLogType.Entitlement));
                if (CheckIfHwScanExecuted())
                {
                    debugLogsRequestList.Add(CommonUtility.GetDebugLogInfo(EDebugLogType.HwDiagnostics));
                }

                var isEsupportFileExists = CheckIfEsupportFileExists();
                // Nothing is uploaded unless the esupport log folder holds at least one file, even
                // when scan logs are available.
                if (isEsupportFileExists)
                {
                    fileUploadPlugin.UploadDebugLogsAsync(debugLogsRequestList).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                // Click feed upload needs both a recent driver scan and esupport log files, plus
                // the AutoClickFeedUpload feature turned on; both flags are already computed
                // bools, so & gives the same result as &&.
                if (isBDBOpsExecuted & isEsupportFileExists)
                {
                    if ((pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(IPolicyManager)) is IPolicyManager policyManager) && policyManager.GetFeatureStateAsync(EFeatureName.AutoClickFeedUpload).GetAsyncResult<bool>())
                    {
                        fileUploadPlugin.UploadClickFeedAsync(EUploadType.Manual).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }
            }
        }

        /// <summary>
        /// To check whether hardware scan has been triggered within the past 6 hours.
        /// </summary>
        /// <returns><see cref="bool"/> indicating if the hardware scan was triggered within the past 6 hours.</returns>
        private bool CheckIfHwScanExecuted()
        {
            Logger.Debug("Checking if the hardware scan is executed in last 6 hours.");
            // Only records whose ScanSource is ClickFix count. If the data store plugin cannot be
            // resolved, the null-conditional chain yields null and the method returns false.
            var hardwareDiagResults = (pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore)?.GetHardwareDiagsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ScanSource == EScanSource.ClickFix).ToList();
            // ModifiedTime is a Unix timestamp converted to a DateTime and compared with
            // DateTime.Now minus 6 hours: a record modified 5 hours ago returns true, one modified
            // 7 hours ago does not.
            return (hardwareDiagResults != null && hardwareDiagResults.Any(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now.AddHours(-6)));

        }

        /// <summary>
        /// To check whether BDB operations has been triggered within the past 6 hours.
        /// </summary>
        /// <returns><see cref="bool"/> indicating if the BDB operations was triggered within the past 6 hours.</returns>
        private bool CheckIfBDBOperationsExecuted()
        {
            Logger.Debug("Checking if the BDB operations are executed in last 6 hours.");
            // Same rule as the hardware check but over driver details filtered by ScanType; any
            // ClickFix driver record modified within 6 hours counts as BDB operations having run.
            var driverDetails = (pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore)?.GetDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ScanType == EScanSource.ClickFix).ToList();
            return (driverDetails != null && driverDetails.Any(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now.AddHours(-6)));

        }

        /// <summary>
        /// To check whether esupport.log file exists
        /// </summary>
        /// <returns><see cref="bool"/> indicating to upload If file exists</returns>
        private bool CheckIfEsupportFileExists()
        {
            Logger.Debug("Checking if Esupport File Exists");
            var installDetails = (pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore)?.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            var esupportLogPath = FolderPath.GetFolderPath(EFeaurePath.EsupportLogPath, installDetails?.ProgramDataDir);
            // Only files directly in the folder are counted; a missing folder and an empty one
            // both return false.
            return (System.IO.Directory.Exists(esupportLogPath) && System.IO.Directory.GetFiles(esupportLogPath).Length > 0);
        }

        /// <summary>
        /// To initialize the services
        /// </summary>
        private void InitializeService()
        {
            Logger.Debug("Initializing the internal plugins");
            // If the scheduler plugin is missing, the cast gives null and later scheduler calls in
            // the registration methods throw and are logged.
            Schedular = pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IScheduler)) as IScheduler;
        }

        /// <summary>
        /// Registers the events for MSP Install check for esupport and hardware diagnostics plugin
        /// </summary>
        private void RegisterForMSPInstallEvent()
        {
            try
            {
                Logger.Debug("Registering event for MSP Plugins load for esupport plugin");
                if ((pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore).CheckIfFirstServiceStartAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    // Triggers on application event id 1022 from source "Application"; as with the
                    // session job, it is stored only on the first service start.
                    var configuration = new SchedulerConfiguration { PrimaryTriggerCondition = PrimaryTriggerCondition.ApplicationEvent, EventId = 1022, EventSource = "Application" };
                    Schedular.RegisterOrUpdateAsync(configuration, _MspEveentName, 0, false).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                AppConstants.Agent.RegisterForEvent(_MspEveentName, MspEventChanged);
                Logger.Debug("Registering event for MSP Plugins load for esupport plugin  done....");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred during Subscribe To MSP Package: {ex.Message}");
            }
        }

        /// <summary>
        /// To trigger the MSP event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void MspEventChanged(object sender, EventManagerArgs e)
        {
            Logger.Info("Event received as MSP is installed.");
            // Removes the scheduler trigger for this event name; the returned task is not awaited,
            // so the handler continues at once.
            Schedular.UnRegisterAsync(_MspEveentName);
            if (AppConstants.IsUploadLogsNeeded)
            {
                Logger.Info("Logs need to be uploaded as error were there in MSI.");
                (pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IFileUpload)) as IFileUpload).UploadCollectionsAsync(EUploadType.Manual);
                // The flag is cleared after the upload is started (the upload task is not
                // awaited), so a repeated event does not upload again.
                AppConstants.IsUploadLogsNeeded = false;
            }
        }
    }
}
