using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Provides the functionalities to fetch required data from the DB.
    /// </summary>
    public interface IDbHandler
    {
        /// <summary>
        /// Property to get the currently signed project
        /// </summary>
        EProjectType CurrentProjectType { get; }

        /// <summary>
        /// Property to get the device details
        /// </summary>
        DeviceDetails DeviceDetails { get; }

        /// <summary>
        /// Property to get install details
        /// </summary>
        InstallDetails InstallDetails { get; }       

        /// <summary>
        /// Fetch the app setting value from datastore.
        /// </summary>
        /// <returns></returns>
        string GetAppSettingValue(EAppSetting eAppSetting);

        /// <summary>
        /// Get last scan date
        /// </summary>
        /// <returns></returns>
        List<DriverScanDetails> GetLastScanDriverDetail();

        /// <summary>
        /// Get last diag scan run time
        /// </summary>
        /// <returns></returns>
        string GetLastDiagScanRunTime();

        /// <summary>
        /// Sets the application state
        /// </summary>
        /// <param name="eOperationType"></param>
        void SetServiceState(EOperationType eOperationType);

        /// <summary>
        /// Remove the specified operation from current application state
        /// </summary>
        /// <param name="eOperationType"></param>
        void RemoveServiceState(EOperationType eOperationType);

        /// <summary>
        /// Get serial number of mcAfee from the datastore.
        /// </summary>
        /// <returns></returns>
        McAfeeSubscriptionModel GetMcAfeeAntiVirusInstallData();

        /// <summary>
        /// Get the instance of AVDetailsModel.
        /// </summary>
        /// <returns>Instance of AVDetailsModel</returns>
        List<AVDetailsModel> GetAllAntiVirusInstallInformation();

        /// <summary>
        /// Get alerts for support dashboard
        /// </summary>
        /// <returns>Instance of alert details</returns>
        List<AlertDetails> GetAlertsForSupportDashboard();

        /// <summary>
        /// Gets the last scanned information from the datastore
        /// </summary>
        /// <returns></returns>
        DriverScan GetLastScanDriver();

        /// <summary>
        /// Current support assist client state
        /// </summary>
        /// <returns>Bit value indicates the current state / null in case of any exception</returns>
        List<StateInfo> CurrentAppState();
    }
}
