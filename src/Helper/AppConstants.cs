using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using System.Security.Principal;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    /// <summary>
    /// Process-wide shared state; the static setters are not synchronized, so writers on different
    /// threads can overwrite each other.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// Constants for System Info and Diags scan
        /// </summary>
        public const string EsupportConsumerClientVersion = "10.0.58.0"; // SA client version

        /// <summary>
        /// Each edition and architecture reports its own version string; keep every pair in step
        /// when one changes.
        /// </summary>
        public const string EsupportConsumerArmClientVersion = "11.0.1.0"; //SA client version for ARM
        public const string EsupportCommercialClientVersion = "20.0.20.0"; // SA commercial client version
        public const string EsupportCommercialArmClientVersion = "21.0.20.0";// SA commercial ARM client version
        public const string EsupportUCClientVersion = "10.1.0.0"; // SA UC client version

        public const string EsupportUCARMClientVersion = "11.1.0.0";// SA UC ARM client version
        public const string SupportAssistInstaller = "SupportAssistInstaller";
        public const string SupportAssistExe = "SupportAssist.exe";
        /// <summary>
        /// The {0} placeholder is filled by string.Format, and the payload sits inside CDATA, so
        /// content holding "]]&gt;" would close the section early.
        /// </summary>
        public const string SysInfoXMLString = "<sysInfoXml><![CDATA[{0}]]></sysInfoXml>";
        public const string DiagsScanInfoXMLString = "<diagXml><![CDATA[{0}]]></diagXml>";
        /// <summary>
        /// Progress value of a finished diagnostics run.
        /// </summary>
        public const int HundredPercentCompletion = 100;

        /// <summary>
        /// Starts false; stays false until some code sets it.
        /// </summary>
        public static bool IsUploadLogsNeeded { get; set; } = false;
        /// <summary>
        /// Null until assigned; users must wait for startup to set it.
        /// </summary>
        public static IAgent Agent { get; set; }
        /// <summary>
        /// Null and zero mean no user or parent process has been recorded yet.
        /// </summary>
        public static SecurityIdentifier UserSId { get; set; } = null;
        public static int ParentProcessId { get; set; } = 0;
        /// <summary>
        /// Starts holding only the alive check, so only that command is listed until more are added
        /// at run time.
        /// </summary>
        public static List<string> eSupportCanExecuteList { get; set; } = new List<string>() { "clientservice_isalive" };
        /// <summary>
        /// Null until an installer reports progress.
        /// </summary>
        public static InstallerProgressModel InstallerProgress { get; set; } = null;
        /// <summary>
        /// Both stay null until a scan request fills them.
        /// </summary>
        public static DiagnosticScanInformation DiagnosticScanInformation { get; set; } = null;
        public static List<SelectedDeviceInfo> RequestedDevicesInfo { get; set; } = null;
    }
}
