/*
 * Turns each eSupport call into a keyed request registered with the service handler and returns
 * the outcome in one of two ways. Config, cyber-protect and driver calls pass the registered
 * request straight to the matching processor and return whatever it produces. Diagnostics calls
 * instead block the calling thread on the request's wait handle. They then read the stored
 * response back from the service handler by the request key, turning a null request or a timeout
 * into an internal-error response. The liveness check is answered locally from detection data plus
 * the device details cached by the database handler.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [ExcludeFromCodeCoverage]
    [SupportedOSPlatform("windows")]
    internal class ClientServiceLogicHandler : IClientServiceLogicHandler
    {
        #region Variable
        /// <summary>
        /// Registry of pending requests: AddRequest creates the keyed request that every method
        /// except IsAlive and UpgradeClient starts from, and GetResponse returns what was stored
        /// for a key.
        /// </summary>
        private readonly IServiceHandler serviceHandler;
        /// <summary>
        /// Processor for the single cyber-protect command; it receives the request built in
        /// GetCyberProtectDetails.
        /// </summary>
        private readonly IEsupportCyberProtectProcessor esupportCyberProtect;
        private readonly IEsupportConfigProcessor configProcessor;
        /// <summary>
        /// Processor for every command in the DriverUpdate region, all of which return
        /// EsupportDriverServiceResponse.
        /// </summary>
        private readonly IESupportDriverProcessor eSupportDriver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ClientServiceLogicHandler));
        private readonly IDbHandler dbHandler;
        /// <summary>
        /// Seconds a diagnostics call waits for its response before giving up with an internal
        /// error; WaitOne(TimeSpan.FromSeconds(120)) blocks the caller for up to two minutes.
        /// </summary>
        private const int Time = 120;
        /// <summary>
        /// Longer wait of 300 seconds, five minutes, used only by ProcessCancelHardwareScanRequest.
        /// </summary>
        private const int CancellationTime = 300;
        #endregion


        /// <summary>
        /// Only stores the injected collaborators, so construction does no work of its own; IsAlive
        /// reads whatever DeviceDetails the database handler holds at call time.
        /// </summary>
        public ClientServiceLogicHandler(IServiceHandler _serviceHandler, IEsupportCyberProtectProcessor esupportCyberProtectProcessor, IEsupportConfigProcessor esupportConfigProcessor, IESupportDriverProcessor eSupportDriverProcessor, IDbHandler _dbHandler)
        {
            serviceHandler = _serviceHandler;
            esupportCyberProtect = esupportCyberProtectProcessor;
            configProcessor = esupportConfigProcessor;
            eSupportDriver = eSupportDriverProcessor;
            dbHandler = _dbHandler;
        }

        /// <summary>
        /// Answers without registering a request: the base response comes from DetectUtility, and
        /// OS name and version are overwritten only when device details exist, otherwise they keep
        /// the values the base response already carried.
        /// </summary>
        public EsupportIsAliveServiceResponse IsAlive()
        {
            Logger.Debug("Getting is Alive request");
            EsupportIsAliveServiceResponse response = DetectUtility.GetIsAliveServiceResponse();
            var device = dbHandler.DeviceDetails;
            if(device is not null)
            {
                response.OSName = device.OperatingSystem;
                response.OSVersion = device.OSVersion;
            }
            return response;
        }

        /// <summary>
        /// Delegates directly to the config processor without registering a request, unlike
        /// GetClientSystemInfo, which goes through the same processor.
        /// </summary>
        public ESupportServiceResponse UpgradeClient()
        {
            return configProcessor.UpgradeClient();
        }

        /// <summary>
        /// Passes the caller's arguments through unchanged as the request parameters and returns
        /// the config processor's response as is.
        /// </summary>
        public ESupportServiceResponse GetClientSystemInfo(Dictionary<string, string> arguments)
        {
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.ClientSystemInfo,
                RequestParams = arguments
            });

            return configProcessor.ProcessRequest(eSupportModel);
        }
        /// <summary>
        /// Takes no caller arguments; the only request parameter is the detected service tag,
        /// stored under the ServiceTag argument name, so the processor always sees the local
        /// machine's tag.
        /// </summary>
        public ESupportServiceResponse GetCyberProtectDetails()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            var serviceTag = DetectUtility.GetServiceTag();
            args.Add(RequestArguments.ServiceTag.ToString(), serviceTag);
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.GetCyberProtectDetails,
                RequestParams = args,
            });
            return esupportCyberProtect.ProcessRequest(eSupportModel);
        }

        #region Diags
        /// <summary>
        /// Pattern shared by all six methods in this region: register a request under a command
        /// key, wait for its handle to be signalled, then copy data and Exception from the stored
        /// ESupportDiagScanResponse into a fresh default response; no other field of the stored
        /// response is carried over.
        /// </summary>
        public ESupportServiceResponse GetdevicelistInfo(Dictionary<string, string> arguments)
        {
            ESupportServiceResponse response = DetectUtility.GetServiceResponse();
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.GetDiagsDeviceList,
                RequestParams = arguments
            });
            // Short-circuit order matters: a null request skips WaitOne, and both a null request
            // and a WaitOne that returns false after the timeout fall through to the error branch,
            // after blocking the calling thread for up to Time seconds.
            if (eSupportModel != null && eSupportModel.WaitHandler.WaitOne(TimeSpan.FromSeconds(Time)))
            {
                // Requires the response stored under this key to be an ESupportDiagScanResponse;
                // any other type makes the cast throw InvalidCastException.
                var result = (ESupportDiagScanResponse)serviceHandler.GetResponse(eSupportModel.key);
                response.data = result.data;
                response.Exception = result.Exception;
            }
            else
            {
                // Replaces the default response entirely, so a timed-out call returns only the
                // internal-error response and no partial data.
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.ERROR, EResponseCode.FAILED_INTERNAL_SERVER_ERROR, WebServiceErrorResponse.InternalError);
            }
            return response;
        }

        /// <summary>
        /// Same wait-and-copy flow as GetdevicelistInfo, under the device-list status command key
        /// and the same 120-second limit.
        /// </summary>
        public ESupportServiceResponse GetdevicelistInfoStatus(Dictionary<string, string> arguments)
        {
            ESupportServiceResponse response = DetectUtility.GetServiceResponse();
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.GetDiagsDeviceListStatus,
                RequestParams = arguments
            });
            if (eSupportModel != null && eSupportModel.WaitHandler.WaitOne(TimeSpan.FromSeconds(Time)))
            {
                var result = (ESupportDiagScanResponse)serviceHandler.GetResponse(eSupportModel.key);
                response.data = result.data;
                response.Exception = result.Exception;
            }
            else
            {
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.ERROR, EResponseCode.FAILED_INTERNAL_SERVER_ERROR, WebServiceErrorResponse.InternalError);
            }
            return response;
        }

        /// <summary>
        /// Starts a diagnostics test run; the call returns once a response is stored or 120 seconds
        /// pass, whichever comes first.
        /// </summary>
        public ESupportServiceResponse ProcessRunTestRequest(Dictionary<string, string> arguments)
        {
            ESupportServiceResponse response = DetectUtility.GetServiceResponse();
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.RunDiags,
                RequestParams = arguments
            });
            if (eSupportModel != null && eSupportModel.WaitHandler.WaitOne(TimeSpan.FromSeconds(Time)))
            {
                var result = (ESupportDiagScanResponse)serviceHandler.GetResponse(eSupportModel.key);
                response.data = result.data;
                response.Exception = result.Exception;
            }
            else
            {
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.ERROR, EResponseCode.FAILED_INTERNAL_SERVER_ERROR, WebServiceErrorResponse.InternalError);
            }
            return response;
        }

        /// <summary>
        /// Status queries for a running test use the same 120-second wait as starting one.
        /// </summary>
        public ESupportServiceResponse ProcessRunTestStatusRequest(Dictionary<string, string> arguments)
        {
            ESupportServiceResponse response = DetectUtility.GetServiceResponse();
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.GetDiagsStatus,
                RequestParams = arguments
            });
            if (eSupportModel != null && eSupportModel.WaitHandler.WaitOne(TimeSpan.FromSeconds(Time)))
            {
                var result = (ESupportDiagScanResponse)serviceHandler.GetResponse(eSupportModel.key);
                response.data = result.data;
                response.Exception = result.Exception;
            }
            else
            {
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.ERROR, EResponseCode.FAILED_INTERNAL_SERVER_ERROR, WebServiceErrorResponse.InternalError);
            }
            return response;
        }

        /// <summary>
        /// Scan history follows the same wait-and-copy flow, so a slow history lookup also ends in
        /// the internal error after 120 seconds.
        /// </summary>
        public ESupportServiceResponse ProcessDiagsScanHistoryRequest(Dictionary<string, string> arguments)
        {
            ESupportServiceResponse response = DetectUtility.GetServiceResponse();
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.GetDiagScanHistory,
                RequestParams = arguments
            });
            if (eSupportModel != null && eSupportModel.WaitHandler.WaitOne(TimeSpan.FromSeconds(Time)))
            {
                var result = (ESupportDiagScanResponse)serviceHandler.GetResponse(eSupportModel.key);
                response.data = result.data;
                response.Exception = result.Exception;
            }
            else
            {
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.ERROR, EResponseCode.FAILED_INTERNAL_SERVER_ERROR, WebServiceErrorResponse.InternalError);
            }
            return response;
        }

        /// <summary>
        /// Uses CancellationTime instead of Time, so a cancel request can block the caller for up
        /// to 300 seconds before the internal error is returned.
        /// </summary>
        public ESupportServiceResponse ProcessCancelHardwareScanRequest(Dictionary<string, string> arguments)
        {
            ESupportServiceResponse response = DetectUtility.GetServiceResponse();
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.CancelDiagsScan,
                RequestParams = arguments
            });
            // Only this diagnostics method passes CancellationTime to WaitOne.
            if (eSupportModel != null && eSupportModel.WaitHandler.WaitOne(TimeSpan.FromSeconds(CancellationTime)))
            {
                var result = (ESupportDiagScanResponse)serviceHandler.GetResponse(eSupportModel.key);
                response.data = result.data;
                response.Exception = result.Exception;
            }
            else
            {
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.ERROR, EResponseCode.FAILED_INTERNAL_SERVER_ERROR, WebServiceErrorResponse.InternalError);
            }
            return response;
        }
        #endregion

        #region DriverUpdate

        /// <summary>
        /// Pattern for this region: register the request with the caller's arguments and let the
        /// driver processor build the response; nothing here waits or times out, so any blocking or
        /// error handling is the processor's.
        /// </summary>
        public EsupportDriverServiceResponse GetDeviceDrivers(Dictionary<string, string> arguments)
        {
            Logger.Info("Getting the Device drivers info.");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.Devicedrivers,
                RequestParams = arguments
            });

            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        public EsupportDriverServiceResponse GetInstalledDriverDetails(Dictionary<string, string> arguments)
        {
            Logger.Info("Getting the Installed drivers info.");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.InstalledDriverDetails,
                RequestParams = arguments
            });

            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        /// <summary>
        /// Sends the restart command with no request parameters set, since the method takes no
        /// arguments.
        /// </summary>
        public EsupportDriverServiceResponse RestartSystem()
        {
            Logger.Info("Processing request to restart system");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.Restart,
            });
            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        /// <summary>
        /// Download and install share one command key, so a single request covers both steps.
        /// </summary>
        public EsupportDriverServiceResponse InstallDrivers(Dictionary<string, string> arguments)
        {
            Logger.Info("Installing Drivers");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.DownloadAndInstallDriver,
                RequestParams = arguments
            });
            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        /// <summary>
        /// The install status is requested under the DLLCommand key rather than a key named for the
        /// status.
        /// </summary>
        public EsupportDriverServiceResponse GetDriverInstallStatus(Dictionary<string, string> arguments)
        {
            Logger.Info("Getting Driver Installation Status");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.DLLCommand,
                RequestParams = arguments
            });

            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        public EsupportDriverServiceResponse RunDriverScan(Dictionary<string, string> arguments)
        {
            Logger.Info("Processing request to run driver scan");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.RunDriverScan,
                RequestParams = arguments
            });

            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        public EsupportDriverServiceResponse GetDriverScanStatus(Dictionary<string, string> arguments)
        {
            Logger.Info("Getting Driver Scan Status");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.GetDriverScanStatus,
                RequestParams = arguments
            });

            return eSupportDriver.ProcessRequest(eSupportModel);
        }

        public EsupportDriverServiceResponse CancelDriverScan(Dictionary<string, string> arguments)
        {
            Logger.Info("Cancelling Driver Scan");
            EsupportRequest eSupportModel = serviceHandler.AddRequest(new EsupportRequestParam()
            {
                CommandKey = ESupportKeys.CancelDriverScan,
                RequestParams = arguments
            });

            return eSupportDriver.ProcessRequest(eSupportModel);
        }
        #endregion
    }
}
