namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    /// <summary>
    /// Calls the service method a request names.
    /// </summary>
    public interface IServiceMethodHandler
    {
        /// <summary>
        /// Calls the method with the request's arguments and returns the response object.
        /// </summary>
        object CallServiceMethod(string service, string methodName, Dictionary<string, string> arguments);
    }
}
