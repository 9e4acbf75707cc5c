using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Space and memory figures are strings; used values are not derived here, so a caller must
    /// keep used equal to total minus free.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SystemInformation
    {
        /// <summary>
        /// Gets or sets the Total space
        /// </summary>
        public string totalSpace { get; set; }

        /// <summary>
        /// Gets or sets the Free space
        /// </summary>
        public string freeSpace { get; set; }

        /// <summary>
        /// Gets or sets the Used space
        /// </summary>
        public string usedSpace { get; set; }

        /// <summary>
        /// Gets or sets the Total memory
        /// </summary>
        public string totalMemory { get; set; }

        /// <summary>
        /// Gets or sets the Free memory
        /// </summary>
        public string freeMemory { get; set; }

        /// <summary>
        /// Gets or sets the Used memory
        /// </summary>
        public string usedMemory { get; set; }

        /// <summary>
        /// Gets or sets the Computer system
        /// </summary>
        public CurrentSystemConfiguration.ComputerSystem computerSystem { get; set; }
    }
}
