/*
 * A response for driver scan and install operations, adding job, scan, stage and progress details
 * to the base esupport response.
 */
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportDriverServiceResponse : ESupportServiceResponse
    {
        public string JobId { get; set; }
        public string LastScanRunTime { get; set; }
        public string ScanSource { get; set; }
        /// <summary>
        /// Progress and OverallProgress are created with each instance, so they are non-null until
        /// a caller replaces them; BradBuryScanErrorCode and InstallationInfo start null.
        /// </summary>
        public Progress Progress { get; set; } = new Progress();
        public DriverOverallProgress OverallProgress { get; set; } = new DriverOverallProgress();
        public string ICsource { get; set; }
        public bool FinalResponse { get; set; }
        public List<string> BradBuryScanErrorCode { get; set; }
        public string CurrentOwner { get; set; }
        public string CurrentStage { get; set; }
        public string CurrentProgress { get; set; }
        public string Operation_ID { get; set; }
        public string SessionId { get; set; }
        public string CurrentTask { get; set; }
        public string OperationName { get; set; }
        public string BDBServiceVersion { get; set; }
        public DriverInstallInfo InstallationInfo { get; set; } //Driver Install specific
        
    }
}
