/*
 * Gives synchronous access to the central data store by blocking on each of its asynchronous
 * calls. The store is resolved once through the plugin resolver when the handler is constructed,
 * and the device details and project type are read at that point and then kept. Every other getter
 * queries the store anew on each call. It also records and clears the eSupport entry in the shared
 * application state.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System.Runtime.Versioning;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.AgentContracts;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [SupportedOSPlatform("windows")]
    public class DbHandler : IDbHandler
    {
        #region Variable
        private readonly IPluginResolver _pluginResolver;
        /// <summary>
        /// Assigned only in InitializeService and dereferenced by every method below, so the plugin
        /// resolved there must implement ICentralDataStore, otherwise the as cast leaves this null.
        /// </summary>
        private ICentralDataStore _dataStore { get; set; }
        #endregion

        public DeviceDetails DeviceDetails { get; protected set; }
        public EProjectType CurrentProjectType { get; protected set; }
        public InstallDetails InstallDetails { get; protected set; }

        /// <summary>
        /// InitializeService must run first because DeviceDetails is only filled there;
        /// DetectUtility.ServiceTag is static, so each construction overwrites it with this
        /// device's tag.
        /// </summary>
        public DbHandler(IPluginResolver pluginResolver)
        {
            _pluginResolver = pluginResolver;
            InitializeService();
            DetectUtility.ServiceTag = DeviceDetails.ServiceTag;
        }

        public string GetAppSettingValue(EAppSetting eAppSetting)
        {
            // GetAwaiter().GetResult() blocks the caller until the store answers and rethrows a
            // store exception directly instead of wrapping it in an AggregateException.
            return _dataStore.GetAppSettingsValueAsync(eAppSetting).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public List<DriverScanDetails> GetLastScanDriverDetail()
        {
            return _dataStore.GetLastScanDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public DriverScan GetLastScanDriver()
        {
            return _dataStore.GetLastDriverScanCompleteDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }
        public string GetLastDiagScanRunTime()
        {
            // A stored value of 0 means no hardware scan time is recorded and yields an empty
            // string; any other value is converted to a DateTime and formatted by its default
            // ToString, so the text follows the current culture.
            long unixTimeStamp = _dataStore.GetLastHwScanTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            string diagsScanRunTime = string.Empty;
            if (unixTimeStamp != 0)
            {
                diagsScanRunTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(unixTimeStamp).ToString();
            }
            return diagsScanRunTime;
        }

        public McAfeeSubscriptionModel GetMcAfeeAntiVirusInstallData()
        {
            return _dataStore.GetMcAfeeAntiVirusInstalledDataAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public List<AVDetailsModel> GetAllAntiVirusInstallInformation()
        {
            return _dataStore.GetAllAntiVirusInstalledInformationAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public List<AlertDetails> GetAlertsForSupportDashboard()
        {
            return _dataStore.GetAlertsForSupportDashboardAsync().ConfigureAwait(false).GetAwaiter().GetResult();  
        }

        /// <summary>
        /// Marks both the service and the UI as busy, with eSupport as owner, for the given
        /// operation; RemoveServiceState with the same operation type removes that entry.
        /// </summary>
        public void SetServiceState(EOperationType eOperationType)
        {
            StateInfo stateInfo = new StateInfo()
            {
                Context = ELaunchContext.None,
                CurrentOwner = EScanSource.eSupport,
                IsServiceBusy = true,
                IsUIBusy = true,
                OperationType = eOperationType
            };

            _dataStore.SaveCurrentAppStateAsync(stateInfo).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public void RemoveServiceState(EOperationType eOperationType)
        {
            _dataStore.RemoveCurrentAppStateAsync(eOperationType, EScanSource.eSupport).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public List<StateInfo> CurrentAppState()
        {
            return _dataStore.GetCurrentAppStateAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void InitializeService()
        {
            _dataStore = _pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
            // Device details and project type are fetched only here and cached in the properties,
            // so later changes in the store are not seen through them.
            DeviceDetails = _dataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            CurrentProjectType = _dataStore.GetSubClientTypeAsync().GetAsyncResult();
        }
    }
}
