using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    /// <summary>
    /// Entry point for hardware diagnostics requests that come from the support website.
    /// </summary>
    public interface IESupportHardwareDiagsProcessor
    {
        /// <summary>
        /// Process E-Support hardware diagnostic request
        /// </summary>
        /// <param name="request"></param>
        void ProcessRequest(EsupportRequest request);
    }
}
