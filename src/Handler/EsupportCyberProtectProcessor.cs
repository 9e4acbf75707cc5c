/*
 * Answers e-support requests for cyber protect details. ProcessRequest dispatches on the command
 * key, sending GetCyberProtectDetails to the collector and any other key to an "Invalid_Method"
 * error response. The collector reads an optional service tag from the request parameters, gathers
 * privacy protect details and wraps them with a UTC collection time. Errors while collecting
 * become a failure response with logs uploaded, rather than propagating.
 */
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    public class EsupportCyberProtectProcessor : IEsupportCyberProtectProcessor
    {
        private readonly IServiceHandler _serviceHandler;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(EsupportCyberProtectProcessor));

        public EsupportCyberProtectProcessor(IServiceHandler serviceHandler)
        {
            _serviceHandler = serviceHandler;
        }

        public ESupportServiceResponse ProcessRequest(EsupportRequest requestObj)
        {
            Logger.Info("Processing E-Support request from Cyber Protect");
            ESupportKeys processKey = requestObj.CommandKey;

            ESupportServiceResponse responseObj = null;
            switch (processKey)
            {
                case ESupportKeys.GetCyberProtectDetails:
                    responseObj = GetCyberProtectDetails(requestObj);
                    break;
                default:
                    // Empty message; the error code alone tells the caller this processor does not
                    // handle the command.
                    responseObj = DetectUtility.GetErorrResponse("Invalid_Method", string.Empty);
                    break;
            }

            return responseObj;
        }

        /// <summary>
        /// Gets the cyber protect details.
        /// </summary>
        /// <param name="requestObj">The request obj.</param>
        private ESupportServiceResponse GetCyberProtectDetails(EsupportRequest requestObj)
        {
            try
            {
                Logger.Info("Getting Cyber Protect Details");
                ESupportServiceResponse responseObj = DetectUtility.GetServiceResponse(isSuccess: true);
                DomainModel.ClientInfo cpDetails = null;
                var parameters = _serviceHandler.GetESupportRequestParams(requestObj);
                // A missing ServiceTag parameter yields an empty string, not null, in the
                // Servicetag field.
                string serviceTag = parameters.ContainsKey(RequestArguments.ServiceTag.ToString()) ? parameters[RequestArguments.ServiceTag.ToString()] : string.Empty;
                var avDetails = ProcessRequestUtility.GetTorritixPrivacyProtectDetails();

                // When no details are found, data stays null but the response still reports
                // success.
                if (avDetails != null && avDetails.Count > 0)
                {
                    // CollectionDate is the local time at collection converted to UTC.
                    cpDetails = new DomainModel.ClientInfo
                    {
                        AVDetails = avDetails,
                        CollectionDate = DateTime.Now.ToUniversalTime(),
                        Servicetag = serviceTag
                    };
                }

                responseObj.data = cpDetails;
                return responseObj;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetCyberProtectDetails method : " + ex.Message);
                // The failure code and the exception message go back in a fresh error response;
                // the success response built above is discarded.
                ESupportServiceResponse errorResponse = DetectUtility.GetErorrResponse(EDriverUpdateErrorCode.SUPPORTASSIST_CYBERPROTECT_DETAILS_COLLECTION_FAILED.ToString(), ex.Message);
                ServiceErrorResponse.UploadLogsOnFailure();
                return errorResponse;
            }
        }
    }
}
