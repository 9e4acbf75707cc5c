using Torritix.SupportAssist.Client.WebServiceLayer.Utility;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    /// <summary>
    /// Lower case member names set the field names a default serializer writes, so renaming them
    /// changes the reply the site reads.
    /// </summary>
    public class ESupportDiagScanResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether service is alive.
        /// </summary>
        /// <value>
        /// <c>true</c> if service is alive; otherwise, <c>false</c>.
        /// </value>
        public bool isAlive { get; set; }

        /// <summary>
        /// Gets or sets the client version.
        /// </summary>
        /// <value>
        /// The client version.
        /// </value>
        public string clientVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether request has been executed successfully.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is success; otherwise, <c>false</c>.
        /// </value>
        public bool success { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public object data { get; set; } = null;

        /// <summary>
        /// Gets or sets the service tag.
        /// </summary>
        /// <value>
        /// The service tag.
        /// </value>
        public string serviceTag { get; set; }

        /// <summary>
        /// Gets or sets the local time.
        /// </summary>
        /// <value>
        /// The local time.
        /// </value>
        public int localTime { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public ServiceException Exception { get; set; } = new ServiceException();
    }
}
