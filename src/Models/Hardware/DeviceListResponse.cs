using Torritix.SupportAssist.Client.WebServiceLayer.Utility;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    /// <summary>
    /// List Devices Response
    /// </summary>
    /// <seealso cref="Torritix.SupportAssist.Client.WebServiceLayer.Utility.BaseServiceResponse" />
    public class DeviceListResponse : BaseServiceResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether [start device list] started successfully.
        /// </summary>
        /// <value>
        /// <c>true</c> if [start device list]; otherwise, <c>false</c>.
        /// </value>
        public bool StartDeviceList { get; set; }
    }
}
