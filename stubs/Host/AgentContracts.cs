// Stand-in for the agent host's contracts (not here): the interfaces of the agent's plug-ins, with
// only the members the plug-in calls. See README.
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>What the agent calls on the ESupport plug-in.</summary>
    public interface IEsupport
    {
        AgentPluginInfo GetAgentPluginInfo();
        Task<EServiceType> GetServiceTypeAsync();
        void OnStartPlugin();
        void OnStopPlugin();
        Task StartEsupportServiceAsync();
        Task StopEsupportServiceAsync();
        Task NotifyAsync(BaseCommand eventMessage);
        Task NotifyAsync(MessageResponse eventMessage);
    }

    public interface IDriverManager
    {
        event EventHandler<MessageResponse> DriverProgressChangedEvent;
        Task<List<string>> GetInstalledComponentListAsync(RequestDetails requestDetails);
        Task<DriverUpdateProgressResponse> GetCurrentDriverProgressAsync();
        Task ScanAsync(RequestDetails requestDetails, string sessionId, string domain, bool isSilent, string catalogPath);
        Task CancelAsync(RequestDetails requestDetails, string sessionId);
        Task DownloadInstallAsync(RequestDetails requestDetails, string sessionId, List<DriverScanDetails> drivers, string downloadPath, string locale);
    }

    public interface IFileUpload
    {
        Task<bool> UploadDebugLogsAsync(List<DebugLogsRequest> requests);
        Task<bool> UploadClickFeedAsync(EUploadType uploadType);
        Task<FusDetails> UploadCollectionsAsync(EUploadType uploadType);
    }

    public interface IScheduler
    {
        Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string eventName, int delayInMinutes, bool runNow);
        Task<bool> IsScheduledCriteriaAvailableAsync(string eventName);
        Task<bool> UnRegisterAsync(string eventName);
    }

    public interface IPolicyManager
    {
        Task<bool> GetFeatureStateAsync(EFeatureName featureName, ELaunchContext launchContext = ELaunchContext.None);
        Task<string> GetHwDiagnosticScriptsAsync(string deviceOrScript);
    }

    public interface ITpmHelper
    {
        Task<Tuple<bool, string>> CheckTpmStatusAsync(bool refresh);
        Task<string> GetSignedDataAsync(string data);
    }

    public interface IHardwareDiagnostics
    {
        event EventHandler<MessageResponse> OnProgressChanged;
        Task GetSystemInfoAsync(SystemInfoRequest request);
        Task RunTestAsync(RunTestRequest request);
        Task CancelJobAsync(RequestDetails requestDetails);
    }
}

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    using Torritix.Client.Framework.Interfaces;

    public interface IPluginResolver
    {
        object GetInternalPlugin(IAgent agent, Type type);
        object GetExternalPlugin(IAgent agent, Type type, EServiceType serviceType);
    }

    /// <summary>Finds the agent's plug-ins through the agent.</summary>
    public class PluginResolver : IPluginResolver
    {
        public object GetInternalPlugin(IAgent agent, Type type) => agent?.GetInternalPlugin(type);

        public object GetExternalPlugin(IAgent agent, Type type, EServiceType serviceType) => agent?.GetExternalPlugin(type, serviceType);
    }

    /// <summary>The agent's data store.</summary>
    public interface ICentralDataStore
    {
        Task<EProjectType> GetSubClientTypeAsync();
        Task<InstallDetails> GetInstallDetailsAsync();
        Task<DeviceDetails> GetDeviceDetailsAsync();
        Task<string> GetAppSettingsValueAsync(EAppSetting setting);
        Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value);
        Task<bool> CheckIfFirstServiceStartAsync();
        Task<List<HardwareDiagResult>> GetHardwareDiagsAsync();
        Task<List<DriverScan>> GetDriverDetailsAsync();
        Task<List<DriverScanDetails>> GetLastScanDriverDetailsAsync();
        Task<DriverScan> GetLastDriverScanCompleteDetailsAsync();
        Task<long> GetLastHwScanTimeAsync();
        Task<McAfeeSubscriptionModel> GetMcAfeeAntiVirusInstalledDataAsync();
        Task<List<AVDetailsModel>> GetAllAntiVirusInstalledInformationAsync();
        Task<List<AlertDetails>> GetAlertsForSupportDashboardAsync();
        Task<bool> SaveCurrentAppStateAsync(StateInfo stateInfo);
        Task<bool> RemoveCurrentAppStateAsync(EOperationType operationType, EScanSource owner);
        Task<List<StateInfo>> GetCurrentAppStateAsync();
        Task<List<HardwareTestHistory>> GetHardwareTestHistoryDetailsAsync(DateTime startDate, DateTime endDate);
        Task<bool> SaveHardwareTestHistoryAsync(HardwareTestHistory history);
    }
}
