using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Provides the functionalities to process, install, scan drivers for Esupport
    /// </summary>
    public interface IEsupportDriverEventProcessor
    {
        /// <summary>
        /// Esupport Driver Response
        /// </summary>
        EsupportDriverServiceResponse DriverResponse { get; set; }

        /// <summary>
        /// Driver Progress Change Handler
        /// </summary>
        void DriverManager_DriverProgressChangedEvent(object sender, MessageResponse response);

        /// <summary>
        /// Clear on Scan complete.
        /// </summary>
        void ClearAllData(MessageResponse response = null, EApiMessageId? eApiMessageId = null);
    }
}
