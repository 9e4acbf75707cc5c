using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System.Text.Json.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Represents Diags Status response result object.
    /// </summary>
    public class DiagsStatusServiceResponse
    {   
        /// <summary>
        /// Status Response Data.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets or sets the exception occurred while invoking the service.
        /// </summary>
        [JsonIgnore]
        public ServiceException Exception { get; set; }
    }
}
