// Stand-in for the agent's central data store plug-in (not here): answers from the machine data
// file and keeps what is saved in memory. See README.
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class CentralDataStore : ICentralDataStore
    {
        private readonly MachineData data;
        private readonly List<StateInfo> appStates = new List<StateInfo>();

        public CentralDataStore(MachineData data)
        {
            this.data = data;
        }

        public Task<EProjectType> GetSubClientTypeAsync() => Task.FromResult(data.Edition);

        public Task<InstallDetails> GetInstallDetailsAsync() => Task.FromResult(data.InstallDetails);

        public Task<DeviceDetails> GetDeviceDetailsAsync() => Task.FromResult(data.DeviceDetails);

        public Task<string> GetAppSettingsValueAsync(EAppSetting setting)
        {
            lock (data.AppSettings)
            {
                return Task.FromResult(data.AppSettings.TryGetValue(setting.ToString(), out var value) ? value : null);
            }
        }

        public Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value)
        {
            lock (data.AppSettings)
            {
                data.AppSettings[setting.ToString()] = value;
            }
            return Task.FromResult(true);
        }

        public Task<bool> CheckIfFirstServiceStartAsync() => Task.FromResult(data.FirstServiceStart);

        public Task<List<HardwareDiagResult>> GetHardwareDiagsAsync()
        {
            lock (data)
            {
                return Task.FromResult(data.HardwareDiags.ToList());
            }
        }

        public Task<List<DriverScan>> GetDriverDetailsAsync()
        {
            lock (data)
            {
                return Task.FromResult(data.DriverScans.ToList());
            }
        }

        public Task<List<DriverScanDetails>> GetLastScanDriverDetailsAsync()
        {
            lock (data)
            {
                return Task.FromResult(data.LastScanDrivers.ToList());
            }
        }

        /// <summary>The latest scan, or an empty record when none ran.</summary>
        public Task<DriverScan> GetLastDriverScanCompleteDetailsAsync()
        {
            lock (data)
            {
                return Task.FromResult(data.DriverScans.OrderBy(s => s.ModifiedTime).LastOrDefault() ?? new DriverScan());
            }
        }

        public Task<long> GetLastHwScanTimeAsync() => Task.FromResult(data.LastHwScanTime);

        public Task<McAfeeSubscriptionModel> GetMcAfeeAntiVirusInstalledDataAsync() => Task.FromResult(data.Antivirus.Subscription);

        public Task<List<AVDetailsModel>> GetAllAntiVirusInstalledInformationAsync() => Task.FromResult(data.Antivirus.Products);

        public Task<List<AlertDetails>> GetAlertsForSupportDashboardAsync() => Task.FromResult(data.Alerts);

        public Task<bool> SaveCurrentAppStateAsync(StateInfo stateInfo)
        {
            lock (appStates)
            {
                appStates.RemoveAll(s => s.OperationType == stateInfo.OperationType);
                appStates.Add(stateInfo);
            }
            return Task.FromResult(true);
        }

        /// <summary>Removes the operation's state when the owner holds it; false when it does not.</summary>
        public Task<bool> RemoveCurrentAppStateAsync(EOperationType operationType, EScanSource owner)
        {
            lock (appStates)
            {
                return Task.FromResult(appStates.RemoveAll(s => s.OperationType == operationType && s.CurrentOwner == owner) > 0);
            }
        }

        public Task<List<StateInfo>> GetCurrentAppStateAsync()
        {
            lock (appStates)
            {
                return Task.FromResult(appStates.ToList());
            }
        }

        public Task<List<HardwareTestHistory>> GetHardwareTestHistoryDetailsAsync(DateTime startDate, DateTime endDate)
        {
            lock (data)
            {
                return Task.FromResult(data.HardwareTestHistory.Where(h => h.Time >= startDate && h.Time <= endDate).ToList());
            }
        }

        public Task<bool> SaveHardwareTestHistoryAsync(HardwareTestHistory history)
        {
            lock (data)
            {
                data.HardwareTestHistory.Add(history);
                data.LastHwScanTime = history.Time.ToUnixTimeStamp();
                data.HardwareDiags.Add(new HardwareDiagResult { ScanSource = Enum.TryParse(history.Triggered, out EScanSource source) ? source : EScanSource.API, ModifiedTime = data.LastHwScanTime });
            }
            return Task.FromResult(true);
        }

        /// <summary>Keeps a finished driver scan and the updates it found (driver manager).</summary>
        public void SaveDriverScan(DriverScan scan, List<DriverScanDetails> drivers)
        {
            lock (data)
            {
                data.DriverScans.Add(scan);
                data.LastScanDrivers = drivers;
            }
        }

        /// <summary>Marks drivers installed (driver manager).</summary>
        public void AddInstalledDrivers(IEnumerable<string> driverIds)
        {
            lock (data)
            {
                data.InstalledDriverIds.AddRange(driverIds.Where(id => !data.InstalledDriverIds.Contains(id)));
            }
        }

        public List<string> InstalledDriverIds()
        {
            lock (data)
            {
                return data.InstalledDriverIds.ToList();
            }
        }
    }
}
