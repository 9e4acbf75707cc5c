using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Methods marked as processing and validating take raw request arguments as string key and
    /// value pairs.
    /// </summary>
    public interface IClientServiceLogicHandler
    {
        /// <summary>
        /// Process isalive request.
        /// </summary>
        /// <returns>Return success, since service is alive</returns>
        EsupportIsAliveServiceResponse IsAlive();

        /// <summary>
        /// Process the upgradeClient request.
        /// validate the system platform, predownload the compatibility array from webservice 
        /// and fetch the appropriate client file
        /// </summary>
        /// <returns></returns>
        ESupportServiceResponse UpgradeClient();

        /// <summary>
        /// Process get client system info request.
        /// validate the required parameters and get the client system information
        /// </summary>
        /// <param name="arguments">Dictionary containing the system information as inputs</param>
        /// <returns></returns>
        ESupportServiceResponse GetClientSystemInfo(Dictionary<string, string> arguments);

        /// <summary>
        /// Process get cyberprotect details request.
        /// Fetch McAfee subscription details or torritix endpoint security info
        /// </summary>
        /// <returns></returns>
        ESupportServiceResponse GetCyberProtectDetails();

        /// <summary>
        /// Process get device list info request
        /// process and validate the request and get the device list info.
        /// </summary>
        /// <param name="arguments">Dictionary containing device list info request</param>
        /// <returns></returns>
        ESupportServiceResponse GetdevicelistInfo(Dictionary<string, string> arguments);

        /// <summary>
        /// Process the get device list info status called by client.
        /// </summary>
        /// <param name="arguments"></param>
        ESupportServiceResponse GetdevicelistInfoStatus(Dictionary<string, string> arguments);

        /// <summary>
        /// Process run test requested.
        /// Validates and processes the request
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        ESupportServiceResponse ProcessRunTestRequest(Dictionary<string, string> arguments);

        /// <summary>
        /// Process diags request status.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        ESupportServiceResponse ProcessRunTestStatusRequest(Dictionary<string, string> arguments);

        /// <summary>
        /// Process diags scan history request.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        ESupportServiceResponse ProcessDiagsScanHistoryRequest(Dictionary<string, string> arguments);

        /// <summary>
        /// Process hardware scan cancel request.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        ESupportServiceResponse ProcessCancelHardwareScanRequest(Dictionary<string, string> arguments);


        /// <summary>
        /// Process get drivers request
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse GetDeviceDrivers(Dictionary<string, string> arguments);

        /// <summary>
        /// Restart system
        /// </summary>
        /// <returns></returns>
        EsupportDriverServiceResponse RestartSystem();

        /// <summary>
        /// Process install drivers request.
        /// This will launch Support assist client UI and start driver install process.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse InstallDrivers(Dictionary<string, string> arguments);

        /// <summary>
        /// Process get drivers install status request.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse GetDriverInstallStatus(Dictionary<string, string> arguments);

        /// <summary>
        /// Proceess driver scan request.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse RunDriverScan(Dictionary<string, string> arguments);

        /// <summary>
        /// Process get driver scan status request.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse GetDriverScanStatus(Dictionary<string, string> arguments);

        /// <summary>
        /// Process driver scan cancel request.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse CancelDriverScan(Dictionary<string, string> arguments);

        /// <summary>
        /// Process get by installed driver details
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse GetInstalledDriverDetails(Dictionary<string, string> arguments);
    }
}
