using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Represents device counts response result object.
    /// </summary>
    public class DeviceListStatusResponse : StatusServiceResponse
    {
        /// <summary>
        /// Status Response Data.
        /// </summary>
        public object DiagCategories { get; set; }
        /// <summary>
        /// Progress is set up front so status replies never carry a null progress object.
        /// </summary>
        public DeviceListStatusResponse()
        {
            Progress = new Progress();
        }
    }
}
