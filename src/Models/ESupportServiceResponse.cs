/*
 * Common response shape for esupport calls: liveness, client version, a success flag, an untyped
 * data payload, the service tag and OS details, plus an error holder.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class ESupportServiceResponse
    {
        public ESupportServiceResponse()
        {
            // Exception starts as an empty ServiceException, so a new response never has it null
            // unless a caller sets it so.
            Exception = new ServiceException();
        }
        public bool isAlive { get; set; }
        public string clientVersion { get; set; }
        public bool success { get; set; }
        public object data { get; set; }
        public string serviceTag { get; set; }
        public int localTime { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the exception occurred while invoking the service.
        /// </summary>
        public ServiceException Exception { get; set; }

        public string OSName { get; set; }
        public string OSVersion { get; set; }
    }
}
