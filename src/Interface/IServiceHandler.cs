using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    public interface IServiceHandler
    {
        /// <summary>
        /// Validate the request and save the request to disk
        /// </summary>
        /// <param name="request"></param>
        EsupportRequest AddRequest(EsupportRequestParam request);

        /// <summary>
        /// Sets response to the response dictionary and writes it on disk.
        /// </summary>
        /// <param name="requestObj"></param>
        /// <param name="response"></param>
        void SetResponse(EsupportRequest requestObj, object response);

        /// <summary>
        /// Sets response to the response dictionary and writes it on disk.
        /// </summary>
        /// <param name="response"></param>
        void SetResponse(EsupportResponseParam response);


        /// <summary>
        /// Retrieves the response from the disk based on the key passed.
        /// </summary>
        /// <param name="key">Key to which the response has to be retreived.</param>
        /// <returns>An Instance of ESupportResponse for the given key</returns>
        object GetResponse(string key);

        /// <summary>
        /// Gets the arguments of request in an dictionary.
        /// </summary>
        /// <param name="requestObj"></param>
        /// <returns>Request arguments in a dictionary.</returns>
        Dictionary<string, string> GetESupportRequestParams(EsupportRequest requestObj);
    }
}
