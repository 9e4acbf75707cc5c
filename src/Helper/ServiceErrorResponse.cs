using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
	/// <summary>
	/// Builds the error replies and messages sent to web callers, and triggers a log upload on
	/// every failure reply.
	/// </summary>
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	/// <summary>
	/// Static class to handle service error response.
	/// </summary>
	internal static class ServiceErrorResponse
    {
        /// <summary>
        /// Shared by every call, since the class is static.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceErrorResponse));

        /// <summary>
        /// Gets or sets LoopBck Failed error messge
        /// </summary>
        public static string LoopBackFailed { get; set; } = "Loopback failed";       

        /// <summary>
        /// Gets or sets service method name missing message
        /// </summary>
        public static string ServiceMethodNameMissing { get; set; } = "Request must contain service or method name";

        /// <summary>
        /// Gets or sets connection rejected invalid certificate message
        /// </summary>
        public static string ConnectionRejectedInvalidCert { get; set; } = "Invalid certificate";     

        /// <summary>
        /// Gets or sets Fiddler capturing secured requests message
        /// </summary>
        public static string FiddlerCapture { get; set; } = "Fiddler is capturing secured requests";

        /// <summary>
        /// Gets or sets no referrer errror message
        /// </summary>
        public static string NoReferrer { get; set; } = "No referrer";

        /// <summary>
        /// Gets or sets unknown referrer error message
        /// </summary>
        public static string UnknownReferrer { get; set; } = "Unknown referrer";

        /// <summary>
        /// Gets or sets method not supported error message
        /// </summary>
        public static string MethodNotSupported { get; set; } = "Method not supported";

        /// <summary>
        /// Gets service method call failed error message
        /// </summary>
        public static string ServiceMethodCallFailed
        {
            get
            {
                // This is the code that ResponseMethods.SetResponseException writes on every
                // exception it handles.
                return "SVCMTDFLD";
            }
        }

        /// <summary>
        /// Gets WMI call fail error message text
        /// </summary>
        public static string WMICallFailed
        {
            get
            {
                return "WMIFLD";
            }
        }

        /// <summary>
        /// Gets service tag not found error message
        /// </summary>
        public static string ServiceTagNotFound { get; set; } = "Service tag not found";

        /// <summary>
        /// Gets signature expired error message
        /// </summary>
        public static string SignatureExpired { get; set; } = "Signature expired";       

        /// <summary>
        /// Gets SignatureInvalid message
        /// </summary>
        public static string SignatureInvalid { get; set; } = "Signature invalid";
        

        /// <summary>
        /// Gets invalid request error message
        /// </summary>
        public static string InvalidRequest { get; set; } = "Invalid request method";

        /// <summary>
        /// Gets InternalError message
        /// </summary>
        public static string InternalError { get; set; } = "Internal Error occurred during processing request.";

        /// <summary>
        /// Get the ESupport Response with error text and code
        /// </summary>
        /// <param name="type">Type of the response</param>
        /// <param name="code">option error code</param>
        /// <param name="message">fail message in exception</param>
        /// <param name="success">success or fail flag</param>
        /// <returns></returns>
        public static ESupportServiceResponse GetESupportResponse(EResponseType type, EResponseCode code, string message, bool success = false)
        {
            // Starts from a populated response, and on success returns it with only the success
            // flag changed.
            ESupportServiceResponse serviceResponse = DetectUtility.GetServiceResponse(true);
            serviceResponse.success = success;
            if (!success)
            {
                // Unauthorized replies drop the service tag, so a rejected request gets no device
                // identity back.
                if (type == EResponseType.Unauthorized)
                {
                    serviceResponse.serviceTag = string.Empty;
                }
                Logger.Info($"Sending error response for type {type} and code is {code} ");
                // Runs before the reply is returned, so every failure reply waits on the upload
                // setup, including the blocking read of install details.
                UploadLogsOnFailure();
                // Replaces any exception object the base response already had. Type is the enum
                // member name, and Code is its integer value as text: a member with value 3
                // becomes "3".
                serviceResponse.Exception = new ServiceException()
                {
                    Type = type.ToString(),
                    Code = System.Convert.ToString((int)code),
                    Message = message
                };
            }
            return serviceResponse;
        }

        /// <summary>
        /// Returns Default error reponse with Internal Error as error message
        /// </summary>
        /// <returns>ESupportServiceResponse</returns>
        public static ESupportServiceResponse GetDefaultErrorResponse()
        {
            // Uses the message from WebServiceErrorResponse, not this class's own InternalError
            // property.
            return GetESupportResponse(EResponseType.Invalid, EResponseCode.InternalError, WebServiceErrorResponse.InternalError, false);
        }

        /// <summary>
        /// Builds the failure through GetESupportResponse, so it also triggers a log upload. It
        /// then copies only the exception onto a driver response.
        /// </summary>
        public static EsupportDriverServiceResponse GetDefaultDriverErrorResponse()
        {
            ESupportServiceResponse serviceResponse = GetESupportResponse(EResponseType.Invalid, EResponseCode.InternalError, WebServiceErrorResponse.InternalError, false);
            EsupportDriverServiceResponse response = DetectUtility.GetDriverServiceResponse();
            response.Exception = serviceResponse.Exception;
            response.success = false;
            // Marks this as the final response, so callers expect no further driver updates for
            // the request.
            response.FinalResponse = true;
            return response;
        }

        /// <summary>
        /// Used to upload logs if there is any failure
        /// </summary>
        public static void UploadLogsOnFailure()
        {
            // Any failure here is logged and swallowed, so log upload can never turn an error
            // reply into a thrown exception.
            try
            {
                Logger.Info("Esupport Uploading debug logs in failure case");                
                // Resolving the provider can build the whole container on first use, and it throws
                // if the container could not be built. That throw is caught below.
                IPluginResolver pluginResolver = UnityResolver.ServiceProvider.GetService<IPluginResolver>();
                // Without the agent's file upload plugin, nothing is uploaded and nothing is
                // logged.
                if (pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(IFileUpload)) is IFileUpload fileUpload)
                {
                    List<DebugLogsRequest> requests = new()
                    {
                        CommonUtility.GetDebugLogInfo(EDebugLogType.CrashDumpFiles),
                        CommonUtility.GetDebugLogInfo(EDebugLogType.LogFiles),
                        CommonUtility.GetDebugLogInfo(EDebugLogType.EsupportFiles)
                    };
                    // Waits synchronously for install details. A null result gives a null folder
                    // path to the existence check.
                    if (pluginResolver?.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) is ICentralDataStore centralDataStore &&
                        CheckIfEsupportFileExists(centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.ProgramDataDir))
                    {
                        // The returned task is not awaited, so the upload runs on after this
                        // method returns, and the catch below does not see its failures.
                        fileUpload.UploadDebugLogsAsync(requests);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in UploadLogsOnFailure method : {ex.Message}");
            }
        }

        /// <summary>
        /// Checks whether esupport files exists 
        /// </summary>
        /// <returns></returns>
        private static bool CheckIfEsupportFileExists(string programDataDirectoryPath)
        {
            // The folder is resolved under the program data directory reported by the central data
            // store.
            string esupportInstallationFolderPath = FolderPath.GetFolderPath(EFeaurePath.EsupportInstallationLocation, programDataDirectoryPath);

            // Only files directly in the folder count. A folder holding only subfolders counts as
            // empty.
            return Directory.Exists(esupportInstallationFolderPath) && Directory.GetFiles(esupportInstallationFolderPath).Length > 0;
        }
    }
}
