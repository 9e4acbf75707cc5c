using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    /// <summary>
    /// Scan history Model.
    /// </summary>
    public class DiagScanTestHistory
    {
        /// <summary>
        /// Gets or sets the System Scan Name.
        /// </summary>
        /// <value>
        /// The System Scan Name.
        /// </value>
        public string ScanName { get; set; }

        /// <summary>
        /// Gets or sets the Scan Final Result.
        /// </summary>
        /// <value>
        /// The Final Result Of The System Scan.
        /// </value>
        public string FinalResult { get; set; }

        /// <summary>
        /// Gets or sets the Scan Final Result Key.
        /// </summary>
        /// <value>
        /// The Final Result Key Of The System Scan.
        /// </value>
        public string FinalResultKey { get; set; }

        /// <summary>
        /// Gets or sets the Scan Type.
        /// </summary>
        /// <value>
        /// The ScanType Of The System Scan.
        /// </value>
        public string ScanType { get; set; }

        /// <summary>
        /// Gets or sets the scan start time.
        /// </summary>
        /// <value>
        /// Start Time of the scan.
        /// </value>
        public DateTime? ScanStartTime { get; set; }

        /// <summary>
        /// Gets or sets the scan end time.
        /// </summary>
        /// <value>
        /// End Time of the scan.
        /// </value>
        public DateTime? ScanEndTime { get; set; }

        /// <summary>
        /// Gets or sets the Device Test Details.
        /// </summary>
        /// <value>
        /// The Device Test Results For Each Device.
        /// </value>
        public List<DeviceTestDetails> DeviceTestStatus { get; set; }

        /// <summary>
        /// Indicates the Trigger Type for the test.
        /// </summary>
        /// <value>
        /// The Trigger Type of the test.
        /// </value>
        public string TriggerType { get; set; }
    }
}
