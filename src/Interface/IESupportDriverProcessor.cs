using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Process driver request
    /// </summary>
    public interface IESupportDriverProcessor
    {
        /// <summary>
        /// Process driver request sent by client.
        /// </summary>
        /// <param name="requestObj"></param>
        /// <returns></returns>
        EsupportDriverServiceResponse ProcessRequest(EsupportRequest requestObj);
    }
}
