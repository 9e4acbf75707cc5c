using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Reply shape for download and install progress, one entry per file in FileProgress.
    /// </summary>
    [Serializable]
    /// <summary>
    /// DLM response from plugin
    /// </summary>
    public class DlmResponse
    {
        /// <summary>
        /// File progress
        /// </summary>
        public List<FileProgress> FileProgress
        {
            get; set;
        }

        /// <summary>
        /// Installation status
        /// </summary>
        public string InstallationStatus
        {
            // Stored as text rather than a number, so readers must parse it themselves.
            get; set;
        }

        /// <summary>
        /// Cancelled file count
        /// </summary>
        public string CancelledFilesCount
        {
            // A count carried as a string; parse before doing arithmetic with it.
            get; set;
        }
    }
}
