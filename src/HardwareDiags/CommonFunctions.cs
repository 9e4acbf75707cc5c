/*
 * Shared static helpers for the eSupport hardware-diagnostics plugin read a request's parameter
 * dictionary, build response envelopes and error objects, and hand finished responses to the
 * service handler. The service handler and job-status services are resolved once from the static
 * service provider when the class is first touched, so they must be registered before then.
 * SetResponse passes every hand-off through one lock, so background jobs on different threads
 * deliver responses one at a time. Failures while reading parameters or delivering a response are
 * logged and swallowed rather than thrown to the caller.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.SupportAssist.Client.Logger;


namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    [ExcludeFromCodeCoverage]
    public static class CommonFunctions
    {
        #region Private Members

        /// <summary>
        /// One lock object for the whole process, shared by every call to SetResponse.
        /// </summary>
        private static object _syncObject = new object();
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommonFunctions));
        /// <summary>
        /// Resolved with an as-cast during type initialization; if nothing suitable is registered
        /// this stays null, and SetResponse's catch logs the resulting failure.
        /// </summary>
        private static IServiceHandler ServiceHandlerObj { get; set; } = UnityResolver.ServiceProvider.GetService(typeof(IServiceHandler)) as IServiceHandler;
        private static IESupportJobStatus EsupportJobStatus { get; set; } = UnityResolver.ServiceProvider.GetService(typeof(IESupportJobStatus)) as IESupportJobStatus;
        #endregion

        #region Public Methods

        public static Dictionary<string, string> GetESupportRequestParams(EsupportRequest requestObj)
        {
            try
            {
                if (requestObj != null && requestObj.Request != null)
                {
                    // The cast succeeds only when Request actually holds a Dictionary<string,
                    // string>; any other type throws, is logged below, and the empty dictionary is
                    // returned instead.
                    return (Dictionary<string, string>)requestObj.Request;
                }

            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in GetESupportRequestParams method : {ex.Message}");
            }
            // A null request, a null Request or a failed cast all end here, so callers always
            // receive a dictionary and never null.
            return new Dictionary<string, string>();
        }

        public static BaseModel GetBaseModel(string messageID, string command)
        {
            // The envelope names the client app as both source and target, marks it an async
            // response needing no acknowledgement, and starts with Status true; Message compares
            // keys case-insensitively, so "Status" and "status" are the same entry.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = EClientSource.ClientApp,
                    Target = EClientSource.ClientApp,
                    Version = "1.0.0",
                    MessageType = EMessageType.AsyncResponse,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
                }
            };
        }

        public static void SetResponse(EsupportRequest requestObj, object response)
        {
            try
            {
                // CommandKey is read before the lock, so a null requestObj throws here, is logged
                // by the catch, and no response is sent.
                Logger.Info($"SetResponse : {requestObj.CommandKey}");
                lock (_syncObject)
                {
                    EsupportResponseParam responseParam = new EsupportResponseParam
                    {
                        key = requestObj.key,
                        Response = response,
                        CommandKey = requestObj.CommandKey
                    };
                    // Held inside the lock so two jobs finishing together cannot hand their
                    // responses to the handler at the same moment.
                    ServiceHandlerObj.SetResponse(responseParam);
                }


            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in setting repose : {ex.Message}");
            }
        }

        public static ServiceException GetEsupportException(EsupportErrorCode code, string message, bool recovery = false)
        {
            return new ServiceException
            {
                Code = Convert.ToString((int)code),
                Message = message,
                Recovery = recovery,
                Type = EsupportJobStatus.GetTypeOfException(code)
            };
        }

        #endregion

        #region private Methods


        /// <summary>
        /// This method is used to Diags Service Response
        /// </summary>
        /// <returns></returns>
        public static ESupportDiagScanResponse GetDiagsServiceResponse()
        {
            Logger.Info($"Getting Diags Service Response");
            // Item1 of the tuple is used as the client version and Item2 as the client type in the
            // response below.
            Tuple<string, string> clientVersionAndType = UnityResolver.ServiceProvider.GetService<IProjectHelper>().PopulateClientVersionAndType();
            return new ESupportDiagScanResponse()
            {
                isAlive = true,
                clientVersion = clientVersionAndType.Item1,
                success = true,
                localTime = LocalTime.GetEpochTime(),
                serviceTag = DetectUtility.GetServiceTag(),
                Type = clientVersionAndType.Item2

            };
        }
        #endregion

    }
}
