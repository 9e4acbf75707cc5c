namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// isAuto defaults to false when the request leaves it out.
    /// </summary>
    public class DriverInstallData
    {
        /// <summary>
        /// Gets or sets FileUniqueId
        /// </summary>
        public string fileUniqueId { get; set; }

        /// <summary>
        /// Gets or sets driverId
        /// </summary>
        public string driverId { get; set; }

        /// <summary>
        /// Gets or sets recordId
        /// </summary>
        public string recordId { get; set; }

        /// <summary>
        /// Gets or sets isAuto
        /// </summary>
        public bool isAuto { get; set; }
    }
}
