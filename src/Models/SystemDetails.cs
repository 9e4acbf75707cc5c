namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Operating system and browser details as plain strings, with no parsing or validation here.
    /// </summary>
    [Serializable]
    public class SystemDetails
    {
        /// <summary>
        /// Retrives OS Name
        /// </summary>
        public string OSName { get; set; }

        /// <summary>
        /// Retrives OS version
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// Retrives OS Architecture
        /// </summary>
        public string OSArch { get; set; }

        /// <summary>
        /// Retrives Browser Name
        /// </summary>
        public string BrowserName { get; set; }

        /// <summary>
        /// Retrives Browser Version
        /// </summary>
        public string BrowserVersion { get; set; }
    }
}
