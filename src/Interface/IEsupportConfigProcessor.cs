using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// ProcessRequest returns the system info response; UpgradeClient is a separate call with no
    /// request object.
    /// </summary>
    public interface IEsupportConfigProcessor
    {
        /// <summary>
        /// Processes esuppoort request
        /// </summary>
        /// <param name="requestObj"></param>
        /// <returns></returns>
        EsupportClientSysInfoServiceResponse ProcessRequest(EsupportRequest requestObj);


        /// <summary>
        /// Process upgrade client request
        /// </summary>
        /// <returns></returns>
        ESupportServiceResponse UpgradeClient();
    }
}
