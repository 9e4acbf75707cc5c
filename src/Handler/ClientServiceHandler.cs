/*
 * Serves local HTTP requests of the form service/method by first running a chain of gatekeeping
 * checks and then dispatching to a service-method handler. ProcessRequest answers OPTIONS, runs
 * PreRequisiteCheck and passes the first two path segments to HandleRequest. PreRequisiteCheck
 * applies the base checks, then a method allow-list, the session id, a client-certificate check
 * for selected methods and a query-string signature check. Any failing step sends its own error
 * response. After each reply, HandleRequest appends a timing and error record to a per-day JSON
 * log once an operation reaches its final response or fails. The last request's start time and
 * session id live in instance fields.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Torritix.SupportAssist.Client.WebServiceLayer.External;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    [ExcludeFromCodeCoverage]
    [SupportedOSPlatform("windows")]
    internal class ClientServiceHandler :
              BaseClientServiceHandler, IClientServiceHandler, IDisposable
    {
        /// <summary>
        /// Service methods, written as lowercase "service_method", that skip the signature check
        /// but still need an s_id session parameter.
        /// </summary>
        private readonly List<string> _noSecurityCheck;
        /// <summary>
        /// Methods that skip the session check and are verified against the "signature" query
        /// parameter; all other signed methods use "signatureM".
        /// </summary>
        private readonly List<string> _signatureCheck;
        private readonly IProjectHelper projectHelper;
        private readonly IServiceMethodHandler serviceMethodHandler;
        /// <summary>
        /// Methods that also require ValidateClientCertificate to pass for the process id resolved
        /// from the session.
        /// </summary>
        private readonly List<string> _checkMethodUsingElevation;
        /// <summary>
        /// Reused list holding the SessionDetails entries when a new log file is created; it is
        /// cleared before each such use.
        /// </summary>
        private List<Dictionary<string, object>> metaDataList { get; set; } = new();
        /// <summary>
        /// Passed by ref to GetProcessId in IsSessionValid, then handed to HandleRequest as the
        /// session id for the service call and the JSON log.
        /// </summary>
        private string _sessionId = string.Empty;
        /// <summary>
        /// Epoch time taken when ProcessRequest starts; WriteToJsonFile records it as the StartTime
        /// of the logged operation.
        /// </summary>
        private int _requestTime = 0;
        /// <summary>
        /// Unnamed and static, so it serializes log-file access across every instance in this
        /// process, but not across processes.
        /// </summary>
        private static Mutex fileMutex = new Mutex();
        /// <summary>
        /// The UTC date in this format goes into the log file name, giving one file per service tag
        /// per day.
        /// </summary>
        private readonly string ESupportTimeStampFormat = "yyyyMMdd";

        public ClientServiceHandler(ICertificateUtility _certificateUtility, IProjectHelper _projectHelper, IServiceMethodHandler _serviceMethodHandler) : base(_certificateUtility)
        {
            projectHelper = _projectHelper;
            serviceMethodHandler = _serviceMethodHandler;
            _checkMethodUsingElevation =
                new List<string>
                {
                    "downloadservice_downloadandautoinstall"
                };
            _noSecurityCheck = new List<string>
            {
              "downloadservice_dlmcommand",
              "diagnosticsservice_getdeviceliststatus",
              "diagnosticsservice_getdiagnosticsstatus",
              "clientservice_getdriverscanstatus"
            };
            _signatureCheck = new List<string>
            {
                "clientservice_isalive",
                "clientservice_upgradeclient"
            };
        }

        /// <summary>
        /// The names match the method part of the four _noSecurityCheck entries and the polling
        /// operations handled in CheckIfFinalResponse.
        /// </summary>
        public enum EOperationName
        {
            getdiagnosticsstatus,
            getdeviceliststatus,
            getdriverscanstatus,
            dlmcommand
        }

        public void ProcessRequest(HttpListenerContext context)
        {

            // Preflight requests are answered and end here, before any checks run.
            if (HandleOptions(context))
            {
                return;
            }

            // PreRequisiteCheck has already sent an error response on failure, so this only logs
            // and returns.
            if (!PreRequisiteCheck(context))
            {
                Logger.Error("Pre-Requisite check failed.");
                return;
            }

            try
            {
                _requestTime = LocalTime.GetEpochTime();
                Logger.Info($"Esupport request URL: {context.Request.Url}");
                // UriComponents.Path has no leading slash, so "/clientservice/isalive" splits to
                // ["clientservice", "isalive"]. PreRequisiteCheck has already indexed both
                // segments, so a shorter path never reaches this line.
                string[] splittedUrl = context.Request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped).Split("/");
                if (context.Request.HttpMethod == "POST" ||
                    context.Request.HttpMethod == "GET")
                {
                    // Only POST and GET are dispatched. _sessionId holds whatever IsSessionValid
                    // set during the prerequisite check.
                    HandleRequest(context, splittedUrl[0], splittedUrl[1], _sessionId);
                }
                else
                {
                    HandleInvalidResponse(context, EResponseType.Fatal, EResponseCode.Invalid_Request, WebServiceErrorResponse.InvalidRequest);
                }
            }
            catch (Exception e)
            {
                Logger.Error("ClientServiceHandler=>ProcessRequest :" + e.Message);
                Logger.Debug(e.StackTrace);
                // Errors during dispatch are reported as an MRF failure that carries the exception
                // message.
                HandleInvalidResponse(context, EResponseType.MRF, EResponseCode.Failure, e.Message);
            }
        }

        /// <summary>
        /// Returns true only when every check passes. Each failing check sends exactly one error
        /// response and returns false. Exceptions, such as a path with fewer than two segments, are
        /// caught and reported as a Fatal failure.
        /// </summary>
        private bool PreRequisiteCheck(HttpListenerContext context)
        {
            bool result = false;
            EResponseType eResponseType = default;
            EResponseCode eResponseCode = default;
            string errorMsg = default!;
            try
            {
                if (!BasePreRequisiteCheck(context, out eResponseType, out eResponseCode, out errorMsg))
                {
                    HandleInvalidResponse(context, eResponseType, eResponseCode, errorMsg);
                    return result;
                }
                string[] urlComponents = context.Request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped).Split("/");
                // Builds the lowercase key used by the allow-list and the security lists, for
                // example "downloadservice_dlmcommand".
                string serviceMethod = string.Format("{0}_{1}", urlComponents[0].ToLower(), urlComponents[1].ToLower());
                if (!CanExecuteRequest(serviceMethod))
                {
                    Logger.Info($"Method : {serviceMethod} not supported");
                    HandleInvalidResponse(context, EResponseType.WARN, EResponseCode.Invalid_Method, WebServiceErrorResponse.MethodNotSupported);
                    return result;
                }
                string processId;
                // Must run before the certificate check, because that check needs the processId
                // that is only filled in here.
                if (!IsSessionValid(context, serviceMethod, out processId))
                {
                    Logger.Error("No Session id in the request.");
                    HandleInvalidResponse(context, EResponseType.Fatal, EResponseCode.NoSessionId, WebServiceErrorResponse.NoSessionId);
                    return result;
                }
                if (_checkMethodUsingElevation.Contains(serviceMethod) && !ValidateClientCertificate(processId))
                {
                    Logger.Error("Validation of Browser Certificate Failed");
                    HandleInvalidResponse(context, EResponseType.Fatal, EResponseCode.CONNECTION_RREJECTED_INVALID_CERT,
                        WebServiceErrorResponse.ConnectionRejectedInvalidCert);
                    return result;
                }
                // Runs last, after the session and certificate checks.
                ResponseCode response = SignatureCheck(context, serviceMethod);
                if (response != ResponseCode.Proceed)
                {
                    Logger.Info($"Signature check failed with {response}");
                    // Only the expired and invalid-signature outcomes send a response here. Other
                    // non-Proceed codes return false without one.
                    switch (response)
                    {
                        case (ResponseCode.SignatureExpired):
                            {
                                HandleInvalidResponse(context, EResponseType.Fatal, EResponseCode.SignatureExpired,
                                    WebServiceErrorResponse.SignatureExpired);
                                break;
                            }
                        case (ResponseCode.InvalidSignature):
                        case (ResponseCode.ExpiresNotAvailable):
                        case (ResponseCode.SignatureNotAvailable):
                            {
                                HandleInvalidResponse(context, EResponseType.Fatal, EResponseCode.SignatureInvalid,
                                    WebServiceErrorResponse.SignatureInvalid);
                                break;
                            }
                    }
                    return result;
                }
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while processing prerequiste check {ex.Message}");
                HandleInvalidResponse(context, EResponseType.Fatal, EResponseCode.Failure, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// IsSessionValid
        /// </summary>
        /// <returns>Returns session valid or not and processId</returns>
        private bool IsSessionValid(HttpListenerContext context, string serviceMethod, out string processId)
        {
            // Methods in _signatureCheck pass with an empty processId. Other methods pass only
            // when an s_id query parameter is present; in that case GetProcessId resolves the
            // process id and may update _sessionId through the ref argument.
            bool result = true;
            processId = string.Empty;
            if (_signatureCheck.Contains(serviceMethod))
            {
                Logger.Info("Skipping session id check");
            }
            else if (context.Request.QueryString["s_id"] != null)
            {
                Logger.Info($"Fetching the Process ID for current session{_sessionId}");
                processId = GetProcessId(context, ref _sessionId);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Wraps the error in an ESupport response with success set to false, serializes it and
        /// sends it. Every rejection path in this class goes through here.
        /// </summary>
        private void HandleInvalidResponse(HttpListenerContext context, EResponseType responseType, EResponseCode responseCode,
            string message)
        {
            byte[]? buffer = default;
            Logger.Info($"invalid response {responseCode} having message {message}. {responseType}");
            var deviceResponse = ServiceErrorResponse.GetESupportResponse(responseType, responseCode, message, success: false);
            buffer = CreateResponseStream(context, deviceResponse);
            SendResponse(context, buffer);
        }

        /// <summary>
        /// Delegates the allow-list decision to the project helper. If the helper throws, the
        /// method counts as unsupported, so the caller answers with Invalid_Method.
        /// </summary>
        private bool CanExecuteRequest(string serviceMethod)
        {
            try
            {
                return projectHelper.CanExecuteESupportAssistRequest(serviceMethod);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception in CanExecuteRequest: {ex.Message}");
                return false;
            }
        }

        private void HandleRequest(HttpListenerContext context, string serviceName, string methodName, string sessionId)
        {
            Logger.Info($"{context.Request.HttpMethod} invoked. Servicename : {serviceName} , Methodname : {methodName}");
            byte[]? buffer = null;
            object? response = null;
            // Lowercase invariant "service_method" key, the same form PreRequisiteCheck validated.
            var serviceMethod = serviceName.ToLowerInvariant() + "_" + methodName.ToLowerInvariant();
            try
            {
                var baseRequestParams = HandleBaseRequestParams(context, sessionId);
                response = serviceMethodHandler.CallServiceMethod(serviceMethod, methodName, baseRequestParams);
                buffer = CreateResponseStream(context, response);
            }
            catch (Exception ex)
            {
                // A failed service call still produces a body, an MRF failure response, so the
                // finally block always has a buffer to send.
                response = ServiceErrorResponse.GetESupportResponse(EResponseType.MRF, EResponseCode.Failure, ex.Message, success: false);
                buffer = CreateResponseStream(context, response);
                Logger.Error($"An exception occurred while executing HandlePost for Servicename : {serviceName} , Methodname : {methodName}  with status code : {context.Response.StatusCode} is {ex.Message}");
            }
            finally
            {
                // The response is sent before logging, so slow file I/O does not delay the client.
                // The log receives either the real response or the error response.
                SendResponse(context, buffer);
                WriteToJsonFile(sessionId, methodName, DetectUtility.GetServiceTag(), response);
            }
        }

        /// <summary>
        /// Logs only completed or failed operations, so a polled status call in progress writes
        /// nothing. A missing exception code counts as "Success". Any exception, including a failed
        /// cast of the response, is caught and logged so that logging never affects the reply.
        /// </summary>
        private void WriteToJsonFile(string sessionId, string Operation, string serviceTag, object response)
        {
            try
            {
                Logger.Info("Writing Response to JSON File");
                ESupportServiceResponse jsonResponseData = (ESupportServiceResponse)response;
                bool isFinalResponse = CheckIfFinalResponse(response, Operation);
                string errorCode = jsonResponseData.Exception != null && !string.IsNullOrEmpty(jsonResponseData.Exception.Code) ? jsonResponseData.Exception.Code : "Success";
                if (isFinalResponse || errorCode != "Success")
                {
                    Dictionary<string, object> currDictionary = new Dictionary<string, object>()
                    {
                        { ESupportMetaDataJson.SessionId.ToString(), sessionId },
                        { ESupportMetaDataJson.OperationName.ToString(), Operation },
                        { ESupportMetaDataJson.EndTime.ToString(), LocalTime.GetEpochTime()},
                        { ESupportMetaDataJson.StartTime.ToString(), _requestTime},
                        { ESupportMetaDataJson.ErrorCode.ToString(), errorCode}
                    };
                    // Name is the service tag, "_ESupport_" and the current UTC date in yyyyMMdd
                    // form, so records from one day append to one file.
                    string fileName = serviceTag + "_ESupport_" + TimeZoneInfo.ConvertTimeToUtc(DateTime.Now).ToString(ESupportTimeStampFormat) + ".json";
                    string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SupportAssist", "Agent");
                    string commonPath = Path.Combine(dataPath, "logs", "ESupport");
                    CreateJsonDataAndWriteToFile(commonPath, fileName, currDictionary, serviceTag);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while storing esupport details to json:  " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps a JSON object of the form {ServiceTag, SessionDetails: [records]}. A new file is
        /// written with the first record. An existing file is read, its SessionDetails array is
        /// appended to and the whole file is rewritten. The mutex covers the existence checks and
        /// the read-modify-write, so concurrent writers in this process cannot lose records.
        /// </summary>
        private void CreateJsonDataAndWriteToFile(string filePath, string fileName, Dictionary<string, object> data, string serviceTag)
        {
            //Wait until it is safe to enter.
            fileMutex.WaitOne();
            Logger.Info("Mutex has acquired successfully");
            try
            {
                if (!Directory.Exists(filePath))
                {
                    Logger.Info("Directory does not exists, Creating Directory");
                    Directory.CreateDirectory(filePath);
                }
                if (!File.Exists(Path.Combine(filePath, fileName)))
                {
                    Logger.Info("File does not exists, Creating File");
                    Dictionary<string, object> jsonDictionary = new Dictionary<string, object>();
                    jsonDictionary.Add(ESupportMetaDataJson.ServiceTag.ToString(), serviceTag);
                    metaDataList.Clear();
                    metaDataList.Add(data);
                    jsonDictionary.Add(ESupportMetaDataJson.SessionDetails.ToString(), metaDataList);
                    JsonFileWriter.WriteJsonFileData(Path.Combine(filePath, fileName), jsonDictionary);
                    // The early return still runs the finally block, so the mutex is released, but
                    // "Data writting is completed" is not logged for new files.
                    return;
                }
                else
                {
                    Logger.Info("File exists, Writing data to existing file");
                    string existingJsonData = File.ReadAllText(Path.Combine(filePath, fileName));
                    // Deserializing into object values yields JsonElement instances, which is why
                    // the SessionDetails entry is cast to JsonElement and deserialized again as a
                    // list.
                    Dictionary<string, object>? jsonDictionary = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(existingJsonData);
                    List<Dictionary<string, object>>? currentList = System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, object>>>((JsonElement)jsonDictionary?[ESupportMetaDataJson.SessionDetails.ToString()]);
                    currentList.Add(data);
                    // Only SessionDetails is replaced; the ServiceTag already in the file is kept
                    // as it is.
                    jsonDictionary[ESupportMetaDataJson.SessionDetails.ToString()] = currentList;
                    existingJsonData = System.Text.Json.JsonSerializer.Serialize(jsonDictionary);
                    File.WriteAllText(Path.Combine(filePath, fileName), existingJsonData);
                }
                Logger.Info("Data writting is completed");
            }
            finally
            {
                // In finally so the mutex is released even when reading, parsing or writing
                // throws. The exception then reaches the catch in WriteToJsonFile.
                fileMutex.ReleaseMutex();
                Logger.Info("Data has been written successfully into the file, hence releasing Mutex");
            }
        }

        /// <summary>
        /// Methods in _noSecurityCheck bypass expiry and signature validation entirely; all other
        /// methods go through DoSignCheck.
        /// </summary>
        private ResponseCode SignatureCheck(HttpListenerContext context, string serviceMethod)
        {
            if (_noSecurityCheck.Contains(serviceMethod))
            {
                return ResponseCode.Proceed;
            }
            return DoSignCheck(context, serviceMethod);
        }

        /// <summary>
        /// Checks in this order: expires present, not expired, then signature present and valid.
        /// _signatureCheck methods read "signature" and pass false to Authenticate; all others read
        /// "signatureM" and pass true. The expires value is part of what Authenticate verifies.
        /// </summary>
        private ResponseCode DoSignCheck(HttpListenerContext context, string serviceMethod)
        {
            var signature = string.Empty;
            var expires = context.Request.QueryString["expires"];
            if (string.IsNullOrEmpty(expires))
            {
                return ResponseCode.ExpiresNotAvailable;
            }
            if (IsExpired(expires, serviceMethod))
            {
                return ResponseCode.SignatureExpired;
            }
            if (_signatureCheck.Contains(serviceMethod))
            {
                signature = context.Request.QueryString["signature"];
                if (string.IsNullOrEmpty(signature))
                {
                    return ResponseCode.SignatureNotAvailable;
                }
                if (!AuthenticationHandler.Instance.Authenticate(serviceMethod, expires, signature, false))
                {
                    return ResponseCode.InvalidSignature;
                }
            }
            else
            {
                signature = context.Request.QueryString["signatureM"];
                if (string.IsNullOrEmpty(signature))
                {
                    return ResponseCode.SignatureNotAvailable;
                }
                if (!AuthenticationHandler.Instance.Authenticate(serviceMethod, expires, signature, true))
                {
                    return ResponseCode.InvalidSignature;
                }
            }
            return ResponseCode.Proceed;
        }
        /// <summary>
        /// Returns true when the expiry is not later than now in Unix seconds. isalive methods get
        /// 600 extra seconds: with expires=1000 and now=1500, isalive gives 1600 and is accepted,
        /// while other methods give 1000 and are expired. A value that cannot be parsed as an int
        /// counts as expired.
        /// </summary>
        private bool IsExpired(string expireParam, string serviceMethod)
        {
            bool result = false;
            try
            {
                int expires = int.Parse(expireParam);
                int epoch = serviceMethod.StrContains("isalive", StringComparison.InvariantCultureIgnoreCase) ? expires + 600 : expires;
                result = epoch <= DateTime.Now.ToUnixTimeStamp();
                if (result)
                    Logger.Info($"expires value is {epoch} and comparing it with {DateTime.Now.ToUnixTimeStamp()}");
            }
            catch (Exception e)
            {
                Logger.Error("An exception occurred while executing IsExpired : " + e.Message);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Internal outcome of the signature check; PreRequisiteCheck maps it to the public
        /// response codes.
        /// </summary>
        enum ResponseCode
        {
            Proceed = 0,
            MRF = 1,
            SignatureExpired = 2,
            InvalidSignature = 3,
            NotSupported = 4,
            ExpiresNotAvailable = 5,
            SignatureNotAvailable = 6,
        }

        /// <summary>
        /// Decides whether a polled operation is finished. The two diagnostics operations are
        /// finished when Progress reaches 100, and are not finished when Progress is null. The
        /// driver-scan and dlmcommand operations use the response's FinalResponse flag. Any other
        /// operation counts as final, so it is logged on every call.
        /// </summary>
        private static bool CheckIfFinalResponse(object resp, string operation)
        {
            switch (operation)
            {
                case "getdiagnosticsstatus":
                    StatusServiceResponse diagnosticsResponse = (StatusServiceResponse)((EsupportDiagsServiceResponse)resp).data;
                    if (diagnosticsResponse.Progress != null)
                    {
                        return diagnosticsResponse.Progress.CurrentValue == AppConstants.HundredPercentCompletion;
                    }
                    break;
                case "getdeviceliststatus":
                    DeviceListStatusResponse deviceResponse = (DeviceListStatusResponse)((EsupportDiagsServiceResponse)resp).data;
                    if (deviceResponse.Progress != null)
                    {
                        return deviceResponse.Progress.CurrentValue == 100;
                    }
                    break;
                case "getdriverscanstatus":
                case "dlmcommand":
                    var driverResponse = (EsupportDriverServiceResponse)resp;
                    return driverResponse.FinalResponse;
                default:
                    return true;
            }
            return false;
        }
        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern: releases managed resources and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Only the managed path runs; it closes and disposes responseObjStream when it is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Logger.Debug("Memory Stream - Dispose");
                if (responseObjStream != null)
                {
                    responseObjStream.Close();
                    responseObjStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Logger tagged with this type, used by every method in the class.
        /// </summary>
        readonly ILogger Logger = LogManager.GetLogger(typeof(ClientServiceHandler));
        #endregion
    }
}
