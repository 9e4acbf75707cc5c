// Stand-in for the agent host's WebServiceLayer library (not here): the local HTTP listener
// (System.Net.HttpListener on localhost) and the base request handler, with only the members the
// plug-in uses. See README.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;

namespace Torritix.SupportAssist.Client.WebServiceLayer.Interface
{
    public interface IHttpListener
    {
        bool IsListening { get; }
        void Start(List<int> ports);
        void Stop();
    }

    public interface IClientServiceHandler
    {
        void ProcessRequest(HttpListenerContext context);
    }

    /// <summary>What the edition allows and reports.</summary>
    public interface IProjectHelper
    {
        bool CanEnableDsdPort();
        bool CanExecuteESupportAssistRequest(string serviceMethod);
        Tuple<string, string> PopulateClientVersionAndType();
    }
}

namespace Torritix.SupportAssist.Client.WebServiceLayer.Utility
{
    public enum EResponseType { ERROR, Fatal, Invalid, MRF, Unauthorized, WARN }

    public enum EResponseCode
    {
        Failure = 1001,
        InternalError = 1002,
        Invalid_Request = 1003,
        Invalid_Method = 1004,
        NoSessionId = 1005,
        SignatureExpired = 1006,
        SignatureInvalid = 1007,
        CONNECTION_RREJECTED_INVALID_CERT = 1008,
        FAILED_INTERNAL_SERVER_ERROR = 1009,
        LoopBackFailed = 1010,
        ServiceMethodNameMissing = 1011
    }

    public enum BaseRequestArgs { sessionId }

    public class ServiceException
    {
        public string Type { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public bool Recovery { get; set; }
    }

    public static class WebServiceErrorResponse
    {
        public static string InvalidRequest => "Invalid request method";
        public static string MethodNotSupported => "Method not supported";
        public static string NoSessionId => "No session id";
        public static string ConnectionRejectedInvalidCert => "Invalid certificate";
        public static string SignatureExpired => "Signature expired";
        public static string SignatureInvalid => "Signature invalid";
        public static string InternalError => "Internal Error occurred during processing request.";
        public static string LoopBackFailed => "Loopback failed";
        public static string ServiceMethodNameMissing => "Request must contain service or method name";
    }

    public static class ServiceUtility
    {
        /// <summary>Session id to the id of the process that holds the client's end of the connection.</summary>
        public static Dictionary<string, string> SessionInfo { get; } = new Dictionary<string, string>();
    }
}

namespace Torritix.SupportAssist.Client.WebServiceLayer
{
    /// <summary>Listens on localhost, on the first port of the list it can bind.</summary>
    public class HttpListenerServiceFacade : IHttpListener
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HttpListenerServiceFacade));
        private readonly IClientServiceHandler clientServiceHandler;
        private HttpListener listener;

        public HttpListenerServiceFacade(IClientServiceHandler clientServiceHandler)
        {
            this.clientServiceHandler = clientServiceHandler;
        }

        /// <summary>The port bound by the last start, 0 before.</summary>
        public int Port { get; private set; }

        public bool IsListening => listener?.IsListening ?? false;

        /// <summary>Binds the first free port and serves requests until Stop.</summary>
        public void Start(List<int> ports)
        {
            HttpListener bound = null;
            foreach (int port in ports)
            {
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"http://localhost:{port}/");
                try
                {
                    candidate.Start();
                    bound = candidate;
                    Port = port;
                    break;
                }
                catch (HttpListenerException ex)
                {
                    Logger.Info($"Port {port} not available: {ex.Message}");
                    candidate.Close();
                }
            }
            if (bound == null)
            {
                Logger.Error("No port of " + string.Join(",", ports) + " is free");
                return;
            }
            listener = bound;
            Logger.Info($"Listening on http://localhost:{Port}/");
            while (bound.IsListening)
            {
                try
                {
                    HttpListenerContext context = bound.GetContext();
                    Task.Run(() => clientServiceHandler.ProcessRequest(context));
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    break;
                }
            }
        }

        public void Stop()
        {
            HttpListener current = listener;
            listener = null;
            current?.Stop();
            current?.Close();
            Logger.Info("Listener stopped");
        }
    }

    /// <summary>The common part of a request: pre-flight, pre-requisites, arguments and the JSON answer.</summary>
    public abstract class BaseClientServiceHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(BaseClientServiceHandler));
        private readonly ICertificateUtility certificateUtility;
        protected MemoryStream responseObjStream;

        protected BaseClientServiceHandler(ICertificateUtility certificateUtility)
        {
            this.certificateUtility = certificateUtility;
        }

        /// <summary>Answers a CORS pre-flight request; true when the request was one.</summary>
        protected bool HandleOptions(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "OPTIONS")
            {
                return false;
            }
            AddCorsHeaders(context);
            context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
            context.Response.AddHeader("Access-Control-Allow-Headers", context.Request.Headers["Access-Control-Request-Headers"] ?? "Content-Type");
            context.Response.AddHeader("Access-Control-Max-Age", "600");
            context.Response.StatusCode = (int)HttpStatusCode.OK;
            context.Response.Close();
            return true;
        }

        /// <summary>The request comes from this machine and names a service and a method.</summary>
        protected bool BasePreRequisiteCheck(HttpListenerContext context, out EResponseType responseType, out EResponseCode responseCode, out string errorMessage)
        {
            (responseType, responseCode, errorMessage) = (default, default, null);
            if (!IPAddress.IsLoopback(context.Request.RemoteEndPoint.Address))
            {
                (responseType, responseCode, errorMessage) = (EResponseType.Unauthorized, EResponseCode.LoopBackFailed, WebServiceErrorResponse.LoopBackFailed);
                return false;
            }
            string[] parts = context.Request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                (responseType, responseCode, errorMessage) = (EResponseType.Fatal, EResponseCode.ServiceMethodNameMissing, WebServiceErrorResponse.ServiceMethodNameMissing);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the session id from the query and finds the process that holds the client's end
        /// of the connection; the pair is kept in ServiceUtility.SessionInfo.
        /// </summary>
        protected string GetProcessId(HttpListenerContext context, ref string sessionId)
        {
            sessionId = context.Request.QueryString["s_id"];
            string processId = ClientProcess.FindProcessId(context.Request.RemoteEndPoint.Port, context.Request.LocalEndPoint.Port);
            lock (ServiceUtility.SessionInfo)
            {
                ServiceUtility.SessionInfo[sessionId] = processId;
            }
            Logger.Info($"Session {sessionId} is held by process {processId}");
            return processId;
        }

        /// <summary>The client process's executable carries a valid certificate.</summary>
        protected bool ValidateClientCertificate(string processId) => certificateUtility.ValidateProcessCertificate(processId);

        /// <summary>The query string and posted form fields, with the session id.</summary>
        protected Dictionary<string, string> HandleBaseRequestParams(HttpListenerContext context, string sessionId)
        {
            var arguments = new Dictionary<string, string>();
            foreach (string key in context.Request.QueryString.AllKeys.Where(k => k != null))
            {
                arguments[key] = context.Request.QueryString[key];
            }
            if (context.Request.HttpMethod == "POST" && context.Request.HasEntityBody)
            {
                using var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding);
                var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                foreach (string key in form.AllKeys.Where(k => k != null))
                {
                    arguments[key] = form[key];
                }
            }
            arguments[BaseRequestArgs.sessionId.ToString()] = sessionId;
            return arguments;
        }

        protected byte[] CreateResponseStream(HttpListenerContext context, object response)
        {
            responseObjStream = new MemoryStream();
            JsonSerializer.Serialize(responseObjStream, response, response?.GetType() ?? typeof(object));
            return responseObjStream.ToArray();
        }

        protected void SendResponse(HttpListenerContext context, byte[] buffer)
        {
            try
            {
                buffer ??= Array.Empty<byte>();
                AddCorsHeaders(context);
                context.Response.ContentType = "application/json";
                context.Response.ContentEncoding = Encoding.UTF8;
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Sending the response failed: " + ex.Message);
            }
        }

        private static void AddCorsHeaders(HttpListenerContext context)
        {
            context.Response.AddHeader("Access-Control-Allow-Origin", context.Request.Headers["Origin"] ?? "*");
        }

        /// <summary>Finds a TCP connection's owner through /proc.</summary>
        private static class ClientProcess
        {
            public static string FindProcessId(int clientPort, int serverPort)
            {
                string inode = null;
                foreach (string table in new[] { "/proc/net/tcp", "/proc/net/tcp6" })
                {
                    if (!File.Exists(table))
                    {
                        continue;
                    }
                    foreach (string line in File.ReadLines(table).Skip(1))
                    {
                        string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (PortOf(fields[1]) == clientPort && PortOf(fields[2]) == serverPort)
                        {
                            inode = fields[9];
                        }
                    }
                }
                if (inode == null)
                {
                    return string.Empty;
                }
                string socket = $"socket:[{inode}]";
                foreach (string process in Directory.GetDirectories("/proc").Where(d => int.TryParse(Path.GetFileName(d), out _)))
                {
                    try
                    {
                        if (Directory.GetFiles(Path.Combine(process, "fd")).Any(fd => new FileInfo(fd).LinkTarget == socket))
                        {
                            return Path.GetFileName(process);
                        }
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                    {
                    }
                }
                return string.Empty;
            }

            private static int PortOf(string address) => int.Parse(address[(address.LastIndexOf(':') + 1)..], NumberStyles.HexNumber);
        }
    }
}

namespace Torritix.SupportAssist.Client.WebServiceLayer.External
{
    public static class JsonFileWriter
    {
        public static void WriteJsonFileData(string filePath, object data) => File.WriteAllText(filePath, JsonSerializer.Serialize(data));
    }
}
