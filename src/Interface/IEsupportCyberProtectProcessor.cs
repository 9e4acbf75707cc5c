using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Process cyberprotect request
    /// </summary>
    public interface IEsupportCyberProtectProcessor
    {
        /// <summary>
        /// Process cyberprotect requested by client.
        /// </summary>
        /// <param name="requestObj"></param>
        /// <returns></returns>
        ESupportServiceResponse ProcessRequest(EsupportRequest requestObj);
    }
}
