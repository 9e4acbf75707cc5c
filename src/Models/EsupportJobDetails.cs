using Torritix.SupportAssist.Client.WebServiceLayer.Utility;
using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportJobDetails
    {
        /// <summary>
        ///  JobID 
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// Last Response sent time
        /// </summary>
        public DateTime LastResponseSentTime { get; set; }


        /// <summary>
        /// ServiceException
        /// </summary>
        public ServiceException Exception { get; set; }
         
        /// <summary>
        /// Locale
        /// </summary>
        public string Locale { get; set; }
    }
}
