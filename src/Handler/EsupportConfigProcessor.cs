/*
 * Builds the client system information reply for e-support requests and runs client upgrades.
 * ProcessRequest acts only on the ClientSystemInfo command and hands it to GetClientSystemInfo.
 * That method reads the request parameters through the service handler and fills the optional
 * service tag, health and current configuration sections. It then adds hardware alerts and the
 * last diagnostic scan time from the database handler, and signs the service tag with the TPM
 * helper when it can. Collection errors are logged and rethrown to ProcessRequest, which turns
 * them into a failure response and uploads logs; alert errors alone are absorbed into an empty
 * list.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    public class EsupportConfigProcessor : IEsupportConfigProcessor
    {
        private readonly IServiceHandler serviceHandler;
        private readonly IDbHandler dbhandler;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(EsupportConfigProcessor));
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Resolved from the plugin resolver on every access rather than cached, so each use may
        /// return a different instance or null; SignGetClientInfoDataWithTpm checks for null before
        /// calling it.
        /// </summary>
        private ITpmHelper TpmHelper => (ITpmHelper)_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ITpmHelper));

        /// <summary>
        /// Constructor for Config Operations
        /// </summary>
        /// <param name="service">Service Handler</param>
        /// <param name="db">DataBase handler</param>
        /// <param name="pluginResolver"></param>
        public EsupportConfigProcessor(IServiceHandler service, IDbHandler db, IPluginResolver pluginResolver)
        {
            serviceHandler = service;
            dbhandler = db;
            _pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Process the client system info request
        /// </summary>
        /// <param name="requestObj">Request object.</param>
        /// <returns>Response object.</returns>
        public EsupportClientSysInfoServiceResponse ProcessRequest(EsupportRequest requestObj)
        {
            // Starts as a success response, so a command key other than ClientSystemInfo returns this
            // default success with no data.
            EsupportClientSysInfoServiceResponse responseObj = DetectUtility.GetServiceClientSysInfoResponse(true);
            try
            {
                Logger.Info("Processing E-Support request from Config Processor");
                if (requestObj.CommandKey == ESupportKeys.ClientSystemInfo)
                {
                    responseObj = GetClientSystemInfo(requestObj);
                }
            }
            catch (Exception Ex)
            {
                Logger.Error("Error in ProcessRequest method : " + Ex.Message);
                (responseObj.Exception.Code, responseObj.Exception.Message, responseObj.success) = (EDriverUpdateErrorCode.SUPPORTASSIST_CLIENT_INFO_COLLECTION_FAILED.ToString(), Ex.Message, false);
                ServiceErrorResponse.UploadLogsOnFailure();
            }
            return responseObj;
        }

        /// <summary>
        /// Upgrade Operation SupportAssist Client Services
        /// </summary>
        /// <returns>Esupport Response</returns>
        public ESupportServiceResponse UpgradeClient()
        {
            Logger.Info("Upgrading SupportAssist Client");
            ESupportServiceResponse responseObj = DetectUtility.GetServiceResponse(isSuccess: true);
            // No try/catch here, so an exception from the upgrade call reaches the caller instead
            // of a failed response. data mirrors the success flag, so a failed upgrade returns
            // success false and data false.
            responseObj.success = InstallationUtility.UpgradeSupportAssistClient();
            responseObj.data = responseObj.success;
            return responseObj;
        }

        /// <summary>
        /// Get Client System Information
        /// </summary>
        /// <param name="requestObj">Request Object</param>
        /// <returns>EsupportClientSysInfo Response</returns>
        private EsupportClientSysInfoServiceResponse GetClientSystemInfo(EsupportRequest requestObj)
        {
            Logger.Info("Getting client system information");
            EsupportClientSysInfoServiceResponse responseObj = DetectUtility.GetServiceClientSysInfoResponse(isSuccess: true);
            ClientSystemInformation clientInformation = new ClientSystemInformation();

            // Fetched outside the try block, so a failure here skips this method's own error log
            // and goes straight to ProcessRequest's handler.
            Dictionary<string, string> parameters = serviceHandler.GetESupportRequestParams(requestObj);
            try
            {
                // With no parameters the three optional sections stay unset, yet the OS code,
                // alerts and scan time are still filled. Signing is then skipped because
                // serviceTagData is null.
                if (parameters.Count > 0)
                {
                    // TryGetValue leaves the string null when the key is absent. The ContainsKey
                    // checks below guard the extension calls; each flag is matched case-insensitively.
                    parameters.TryGetValue(RequestArguments.includeServiceTag.ToString(), out string includeServiceTag);
                    if (parameters.ContainsKey(RequestArguments.includeServiceTag.ToString()) && includeServiceTag.EqualsIgnoreCase("true"))
                        clientInformation.serviceTagData = new ServiceTagData() { serviceTag = DetectUtility.GetServiceTag() };
                    parameters.TryGetValue(RequestArguments.includeHealthInfo.ToString(), out string includeHealthInfo);
                    if (parameters.ContainsKey(RequestArguments.includeHealthInfo.ToString()) && includeHealthInfo.EqualsIgnoreCase("true"))
                        clientInformation.systemInformation = ConfigurationManager.getSystemInformation();
                    parameters.TryGetValue(RequestArguments.includeCurrentsystemConfig.ToString(), out string includeCurrentSystemConfig);
                    if (parameters.ContainsKey(RequestArguments.includeCurrentsystemConfig.ToString()) && includeCurrentSystemConfig.EqualsIgnoreCase("true"))
                        clientInformation.currentSystemConfiguration = ConfigurationManager.GetCurrentConfiguration();
                }
                // Fixed value set on every reply, whatever parameters were sent.
                clientInformation.OSCode = "WT64A";
                // GetHardwareAlerts catches its own errors, so an alert failure yields an empty
                // array and the rest of the reply is still built.
                clientInformation.hardwareAlerts = GetHardwareAlerts();
                // Must run after the service tag section is filled, because signing reads
                // serviceTagData; it changes clientInformation in place.
                SignGetClientInfoDataWithTpm(clientInformation);

                responseObj.LastDiagScanRunTime = dbhandler.GetLastDiagScanRunTime();
                responseObj.data = clientInformation;
            }
            catch (Exception Ex)
            {
                Logger.Error("Error in GetClientSystemInfo method : " + Ex.Message);
                // Rethrown so that ProcessRequest builds the failure response and uploads logs;
                // this method never returns a failed response itself.
                throw;
            }
            return responseObj;
        }

        /// <summary>
        /// Sign Get Client Info Data with Tpm before sending it in response
        /// </summary>
        /// <param name="clientSystemInformation"></param>
        private void SignGetClientInfoDataWithTpm(ClientSystemInformation clientSystemInformation)
        {
            // All three conditions must hold: a service tag was requested, the TPM helper
            // resolved, and the first item of the status result is true. The helper property is
            // resolved anew for each of these uses.
            if (clientSystemInformation.serviceTagData != null && TpmHelper != null && TpmHelper.CheckTpmStatusAsync(false).GetAsyncResult(false).Item1)
            {
                string timeStamp = DateTime.UtcNow.ToUnixTimeStamp().ToString();
                // The signed text is the Unix timestamp, a colon and the tag, so timestamp T and
                // tag X give "T:X". The same T is returned in TimeStamp so the pair can be matched
                // against SignedTag.
                string stringToSign = timeStamp + ":" + clientSystemInformation.serviceTagData.serviceTag;
                string clientInfoData = TpmHelper.GetSignedDataAsync(stringToSign).GetAsyncResult(false); // This call might fail if Tpm status is successful could not be retrieved, hence checking the result before proceeding to sign tags
                // A null or empty signature leaves SignedTag and TimeStamp unset, so the reply
                // goes out unsigned instead of failing.
                if (!string.IsNullOrEmpty(clientInfoData))
                {
                    clientSystemInformation.SignedTag = clientInfoData;
                    clientSystemInformation.TimeStamp = timeStamp;
                    Logger.Info("ClientSystemInformation reponse is succesfully signed with Tpm");
                }
            }
        }
        /// <summary>
        /// Get Hardware Alerts
        /// </summary>
        /// <returns>Hardware Alert data</returns>
        private HardwareAlertData[] GetHardwareAlerts()
        {
            try
            {
                Logger.Info("Sending alert details for esupport");
                // Raw alerts from the database are mapped by GetAlertDetails and copied into an
                // array.
                return ProcessRequestUtility.GetAlertDetails(dbhandler.GetAlertsForSupportDashboard()).ToArray();
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while getting alert info for dashboard " + ex.Message);
            }
            return Array.Empty<HardwareAlertData>();
        }
    }
}
