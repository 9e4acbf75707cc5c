using Torritix.SupportAssist.Client.DomainModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Represents scan progress status response for the peformed respective scan.
    /// </summary>
    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "<Pending>")]
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
    public class DiagsStatusResponse : StatusServiceResponse
    {
        /// <summary>
        /// Status Response Data.
        /// </summary>
        public List<TestsCompleted> TestCompleted { get; set; }
        /// <summary>
        /// TestRunning is not set up in the constructor and stays null until assigned.
        /// </summary>
        public List<TestsRunning> TestRunning { get; set; }

        /// <summary>
        /// Represents the list of scan Completed components
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<TestsCompleted>> ScanCompletedList { get; set; }

        /// <summary>
        ///  Represent whether multiple component scan is triggered or not
        /// </summary>
        [JsonIgnore]
        public bool IsMultipleComponentScanTriggered { get; set; }

        public DiagsStatusResponse()
        {
            // Only ScanCompletedList and Progress are set; the two public test lists start null.
            ScanCompletedList = new Dictionary<string, List<TestsCompleted>>();
            Progress = new Progress();
        }
    }
}
