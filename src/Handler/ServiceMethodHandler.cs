/*
 * Routes an esupport service call to the matching client service logic handler method by its
 * lower-cased method name. Client, system and driver commands return the handler's result
 * directly. Any other name falls through to the hardware diagnostics routing, which wraps the
 * handler's ESupportServiceResponse in an EsupportDiagsServiceResponse and also raises a
 * response-send event with it on a background task. Exceptions thrown synchronously are logged and
 * turned into the default error response.
 */
using Torritix.Client.Framework;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Torritix.SupportAssist.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [SupportedOSPlatform("windows")]
    internal class ServiceMethodHandler: IServiceMethodHandler
    {
        /// <summary>
        /// Holds the logger instance of this class.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceMethodHandler));

        /// <summary>
        /// Instance of the client service logic handler.
        /// </summary>
        private readonly IClientServiceLogicHandler serviceHandler;

        #region listed commands
        /// <summary>
        /// Values must stay lower case because the incoming name is lower-cased before matching;
        /// diagscanhistory maps to the wire name "getdiagscanhistory", and the diagnostics and
        /// device-list names are matched only in ProcessHardwareFlow.
        /// </summary>
        internal const string isalive = "isalive",
                              upgradeclient = "upgradeclient",
                              getclientsysteminfo = "getclientsysteminfo",
                              getdevicedrivers = "getdevicedrivers",
                              canceldriverscan = "canceldriverscan",
                              rundriverscan = "rundriverscan",
                              getdriverscanstatus = "getdriverscanstatus",
                              downloadandautoinstall = "downloadandautoinstall",
                              restartsystem = "restartsystem",
                              dlmcommand = "dlmcommand",
                              rundiagnostics = "rundiagnostics",
                              getdiagnosticsstatus = "getdiagnosticsstatus",
                              getdevicelist = "getdevicelist",
                              getdeviceliststatus = "getdeviceliststatus",
                              diagscanhistory = "getdiagscanhistory",
                              canceldiagnostics = "canceldiagnostics",
                              getcyberprotectdetails = "getcyberprotectdetails",
                              getinstalleddriverdetails = "getinstalleddriverdetails";
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="clientServiceLogicHandler"></param>
        public ServiceMethodHandler(IClientServiceLogicHandler clientServiceLogicHandler)
        {
            serviceHandler = clientServiceLogicHandler;
        }

        /// <summary>
        /// Calls the api respective method defined
        /// </summary>
        /// <param name="service">Service Name</param>
        /// <param name="methodName">method name with parameter.</param>
        /// <param name="arguments">parameters to process the request</param>
        /// <returns>Returns object for service end point to process</returns>
        public object CallServiceMethod(string service, string methodName, Dictionary<string, string> arguments)
        {
            try
            {
                // ToLowerInvariant makes matching case-insensitive, so "IsAlive" matches isalive;
                // a null methodName throws here and ends in the default error response.
                switch (methodName.ToLowerInvariant())
                {
                    case isalive:
                        return serviceHandler.IsAlive();

                    case upgradeclient:
                        return serviceHandler.UpgradeClient();

                    case getcyberprotectdetails:
                        return serviceHandler.GetCyberProtectDetails();

                    case getclientsysteminfo:
                        return serviceHandler.GetClientSystemInfo(arguments);

                    case getdevicedrivers:
                        return serviceHandler.GetDeviceDrivers(arguments);
                    case getinstalleddriverdetails:
                        return serviceHandler.GetInstalledDriverDetails(arguments);

                    case restartsystem:
                        return serviceHandler.RestartSystem();

                    case rundriverscan:
                        return serviceHandler.RunDriverScan(arguments);

                    case getdriverscanstatus:
                        return serviceHandler.GetDriverScanStatus(arguments);

                    case canceldriverscan:
                        return serviceHandler.CancelDriverScan(arguments);

                    // The command name and handler method differ: downloadandautoinstall calls
                    // InstallDrivers, and dlmcommand below calls GetDriverInstallStatus.
                    case downloadandautoinstall:
                        return serviceHandler.InstallDrivers(arguments);

                    case dlmcommand:
                        return serviceHandler.GetDriverInstallStatus(arguments);
                     
                    default:
                        // The name is lower-cased again because ProcessHardwareFlow compares it
                        // with the lower-case constants.
                        return ProcessHardwareFlow(methodName.ToLowerInvariant(), arguments);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in method {methodName}, {ex.Message}")  ;
                // Any exception from a handler, including those raised in ProcessHardwareFlow
                // before its task starts, is turned into this response.
                return ServiceErrorResponse.GetDefaultErrorResponse()  ;
            }
        }

        private object ProcessHardwareFlow(string methodName, Dictionary<string, string> arguments)
        {
            object response = null;
            ESupportServiceResponse serviceResponse = null;
            // A name that matches none of these cases leaves serviceResponse null, and it is still
            // passed to the EsupportDiagsServiceResponse constructor and to the event.
            switch (methodName)
            {
                case getdevicelist:
                    serviceResponse = serviceHandler.GetdevicelistInfo(arguments);
                    break;
                case getdeviceliststatus:
                    serviceResponse = serviceHandler.GetdevicelistInfoStatus(arguments);
                    break;
                case rundiagnostics:
                    serviceResponse = serviceHandler.ProcessRunTestRequest(arguments);
                    break;
                case getdiagnosticsstatus:
                    serviceResponse = serviceHandler.ProcessRunTestStatusRequest(arguments);
                    break;
                case diagscanhistory:
                    serviceResponse = serviceHandler.ProcessDiagsScanHistoryRequest(arguments);
                    break;
                case canceldiagnostics:
                    serviceResponse = serviceHandler.ProcessCancelHardwareScanRequest(arguments);
                    break;
            }
            response = new EsupportDiagsServiceResponse(serviceResponse);

#pragma warning disable CSIsUnderStandardAnalysis // Code uses unsupported feature
            // The event is raised on the thread pool so the caller gets the response without
            // waiting for listeners; exceptions thrown there are not caught by CallServiceMethod.
            // The same object is both returned and sent with the event.
            Task.Run(() =>
#pragma warning restore CSIsUnderStandardAnalysis // Code uses unsupported feature
            {
                DetectUtility.RaiseOnESupportResponseSendEvent(response);
            });
            return response;
        }
    }
}
