using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Locale and JobId are carried per request so replies can be matched to the caller's job.
    /// </summary>
    [Serializable]
    public class BaseServiceResponse
    {
        /// <summary>
        /// User locale setting by esupport application
        /// </summary>
        public string Locale { get; set; }
        /// <summary>
        /// When we execute a service request, the JobId will be generated for unique service request on client side.
        /// </summary>
        public string JobId { get; set; }
    }
}
