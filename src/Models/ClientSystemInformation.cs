using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// Top-level payload that joins the OS code, service tag, signed tag and timestamp with the
    /// snapshots below.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ClientSystemInformation
    {
        public string OSCode { get; set; }
        public ServiceTagData serviceTagData { get; set; }
        public string SignedTag { get; set; }
        public string TimeStamp { get; set; }
        public SystemInformation systemInformation { get; set; }
        public CurrentSystemConfiguration currentSystemConfiguration { get; set; }
        /// <summary>
        /// An array rather than a list; it stays null unless set, so no alerts may appear as null
        /// instead of an empty array.
        /// </summary>
        public HardwareAlertData[] hardwareAlerts { get; set; }
    }

    /// <summary>
    /// All fields are text, the date included, so no date format is enforced here.
    /// </summary>
    public class HardwareAlertData

    {
        /// <summary>
        /// Gets or sets the device type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets date of test execution
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Gets or setsFru text (Name of the device) 
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// Gets or sets Type of diagnostic which has failed 
        /// </summary>
        public string TestName { get; set; }

        /// <summary>
        /// Gets or sets ValidationCode (code associated with the hardware)
        /// </summary>
        public string ValidationCode { get; set; }

        /// <summary>
        /// Gets or sets ErrorCode (Failure Code)
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets GUID
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// Gets or sets ODEDiagnosticId (Failure Code)
        /// </summary>
        public string ODEDiagnosticId { get; set; }
    }

    public class ServiceTagData
    {
        public string serviceTag { get; set; }
    }
}
