/*
 * Builds the status objects that the esupport service sends back, and passes diagnostics responses
 * on to listeners. Each builder fills the same core fields: isAlive set to true, client version
 * and type from IProjectHelper, the success flag, the current epoch seconds from LocalTime, and
 * the service tag. It then adds the fields that belong to its own response type. The service tag
 * comes through GetServiceTag, which stores it in the static ServiceTag property after the first
 * database lookup. Services are resolved from UnityResolver.ServiceProvider on every call, so the
 * provider must be built before any method here runs.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    [SupportedOSPlatform("windows")]
    public static class DetectUtility
    {
        /// <summary>
        /// The event is static, so every handler attached anywhere in the process receives each
        /// diagnostics response, and the sender is always null.
        /// </summary>
        public static event EventHandler<EsupportDiagsServiceResponse> OnESupportResponseSend;
        /// <summary>
        /// Takes object so callers need not cast first; a null or any other response type returns
        /// quietly and the event is not raised.
        /// </summary>
        public static void RaiseOnESupportResponseSendEvent(object responseObject)
        {
            EsupportDiagsServiceResponse diagsResponse = responseObject as EsupportDiagsServiceResponse;
            if (diagsResponse == null)
            {
                return;
            }

            // Raising an event that has no subscribers would throw a NullReferenceException, so
            // the check comes first.
            if (OnESupportResponseSend != null)
                OnESupportResponseSend(null, diagsResponse);
        }
        public static ESupportServiceResponse GetServiceResponse(bool isSuccess = true)
        {
            // Item1 of the tuple is the client version and Item2 is the client type, as the
            // assignments below map them.
            Tuple<string, string> clientVersionAndType = UnityResolver.ServiceProvider.GetService<IProjectHelper>().PopulateClientVersionAndType();
            ESupportServiceResponse eSupportServiceResponse = new ESupportServiceResponse();
            eSupportServiceResponse.isAlive = true;
            eSupportServiceResponse.clientVersion = clientVersionAndType.Item1;
            eSupportServiceResponse.success = isSuccess;
            eSupportServiceResponse.localTime = LocalTime.GetEpochTime();
            eSupportServiceResponse.serviceTag = GetServiceTag();
            eSupportServiceResponse.Type = clientVersionAndType.Item2;
            return eSupportServiceResponse;
        }
        /// <summary>
        /// Builds a normal response with success set to false, then writes the code and message
        /// into its Exception object. That object is not created here, so it must already exist on
        /// a new ESupportServiceResponse.
        /// </summary>
        public static ESupportServiceResponse GetErorrResponse(string code, string message)
        {
            ESupportServiceResponse serviceResponse = GetServiceResponse(false);
            serviceResponse.Exception.Code = code;
            serviceResponse.Exception.Message = message;
            return serviceResponse;
        }
        public static EsupportClientSysInfoServiceResponse GetServiceClientSysInfoResponse(bool isSuccess = true)
        {
            Tuple<string, string> clientVersionAndType = UnityResolver.ServiceProvider.GetService<IProjectHelper>().PopulateClientVersionAndType();
            EsupportClientSysInfoServiceResponse eSupportServiceResponse = new EsupportClientSysInfoServiceResponse();
            eSupportServiceResponse.isAlive = true;
            eSupportServiceResponse.clientVersion = clientVersionAndType.Item1;
            eSupportServiceResponse.success = isSuccess;
            eSupportServiceResponse.localTime = LocalTime.GetEpochTime();
            eSupportServiceResponse.serviceTag = GetServiceTag();
            eSupportServiceResponse.Type = clientVersionAndType.Item2;
            return eSupportServiceResponse;
        }

        /// <summary>
        /// Driver responses start with success true, an empty Progress and SA_CLIENT as their
        /// source. ProcessRequestUtility.CreateErrorResponse later sets success to false and
        /// FinalResponse to true when an operation fails.
        /// </summary>
        public static EsupportDriverServiceResponse GetDriverServiceResponse()
        {
            Tuple<string, string> clientVersionAndType = UnityResolver.ServiceProvider.GetService<IProjectHelper>().PopulateClientVersionAndType();
            EsupportDriverServiceResponse eSupportServiceResponse = new EsupportDriverServiceResponse();
            eSupportServiceResponse.isAlive = true;
            eSupportServiceResponse.clientVersion = clientVersionAndType.Item1;
            eSupportServiceResponse.success = true;
            eSupportServiceResponse.localTime = LocalTime.GetEpochTime();
            eSupportServiceResponse.serviceTag = GetServiceTag();
            eSupportServiceResponse.Type = clientVersionAndType.Item2;
            eSupportServiceResponse.Progress = new Progress();
            eSupportServiceResponse.ICsource = ICSource.SA_CLIENT.ToString();
            return eSupportServiceResponse;
        }
        /// <summary>
        /// Empty means the tag has not been loaded yet; the public setter lets callers preset or
        /// clear the stored tag.
        /// </summary>
        public static string ServiceTag { get; set; } = string.Empty;

        public static string GetServiceTag()
        {
            // When DeviceDetails is null the tag becomes null, which still counts as empty, so the
            // next call tries the lookup again.
            if (string.IsNullOrEmpty(ServiceTag))
            {
                ServiceTag = UnityResolver.ServiceProvider.GetService<IDbHandler>().DeviceDetails?.ServiceTag;
            }

            return ServiceTag;
        }
        public static EsupportIsAliveServiceResponse GetIsAliveServiceResponse(bool isSuccess = true)
        {
            Tuple<string, string> clientVersionAndType = UnityResolver.ServiceProvider.GetService<IProjectHelper>().PopulateClientVersionAndType();
            // The admin check runs on every IsAlive request, and its result is reported as
            // IsAdmin.
            bool isAdmin = UnityResolver.ServiceProvider.GetService<IServiceWindowLauncher>().CheckAdminPrivilegesForCurrentUser();
            return new EsupportIsAliveServiceResponse
            {
                isAlive = true,
                clientVersion = clientVersionAndType.Item1,
                success = isSuccess,
                localTime = LocalTime.GetEpochTime(),
                serviceTag = GetServiceTag(),
                Type = clientVersionAndType.Item2,
                IsAdmin = isAdmin,
            };
        }
    }
}
