// Stand-in for the machine the agent runs on: everything the stand-in agent and its plug-ins
// answer comes from one JSON data file (stubs/machine.json is the example). See README.
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class AntivirusData
    {
        public McAfeeSubscriptionModel Subscription { get; set; } = new McAfeeSubscriptionModel();
        public List<AVDetailsModel> Products { get; set; } = new List<AVDetailsModel>();
    }

    public class TpmData
    {
        public bool Present { get; set; }
        public string Status { get; set; }
    }

    public class PolicyData
    {
        public Dictionary<string, bool> Features { get; set; } = new Dictionary<string, bool>();
        /// <summary>Device, category or script name to the script file that tests it.</summary>
        public Dictionary<string, string> Scripts { get; set; } = new Dictionary<string, string>();
    }

    public class HardwareData
    {
        /// <summary>Whether the hardware diagnostics plug-in loads.</summary>
        public bool Loaded { get; set; } = true;
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<DiagCategory> Categories { get; set; } = new List<DiagCategory>();
        /// <summary>Device id to the result its tests give ("pass" or "fail").</summary>
        public Dictionary<string, string> Results { get; set; } = new Dictionary<string, string>();
        /// <summary>Milliseconds between two progress messages.</summary>
        public int StepMilliseconds { get; set; } = 200;
    }

    public class MachineData
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>The data of the agent built last.</summary>
        public static MachineData Current { get; set; }

        public EProjectType Edition { get; set; }
        public bool MspServiceReady { get; set; } = true;
        public bool FirstServiceStart { get; set; } = true;
        /// <summary>Whether the logged-in user is an administrator; unset: whether this process runs as root.</summary>
        public bool? UserIsAdmin { get; set; }
        public DeviceDetails DeviceDetails { get; set; } = new DeviceDetails();
        public InstallDetails InstallDetails { get; set; } = new InstallDetails();
        public Dictionary<string, string> AppSettings { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Registry { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> DynamicValues { get; set; } = new Dictionary<string, string>();
        public List<AlertDetails> Alerts { get; set; } = new List<AlertDetails>();
        public AntivirusData Antivirus { get; set; } = new AntivirusData();
        public TpmData Tpm { get; set; } = new TpmData();
        public PolicyData Policy { get; set; } = new PolicyData();
        public HardwareData Hardware { get; set; } = new HardwareData();
        public List<HardwareTestHistory> HardwareTestHistory { get; set; } = new List<HardwareTestHistory>();
        public List<HardwareDiagResult> HardwareDiags { get; set; } = new List<HardwareDiagResult>();
        public long LastHwScanTime { get; set; }
        public List<DriverScan> DriverScans { get; set; } = new List<DriverScan>();
        /// <summary>The driver updates a scan finds.</summary>
        public List<DriverScanDetails> DriverCatalog { get; set; } = new List<DriverScanDetails>();
        public List<DriverScanDetails> LastScanDrivers { get; set; } = new List<DriverScanDetails>();
        public List<string> InstalledDriverIds { get; set; } = new List<string>();
        /// <summary>Seconds a driver scan or install takes from start to its final message.</summary>
        public double DriverOperationSeconds { get; set; } = 2;
        /// <summary>Where uploads are copied to.</summary>
        public string UploadFolder { get; set; }
        public JsonElement Wmi { get; set; }

        public static MachineData Load(string path) => JsonSerializer.Deserialize<MachineData>(File.ReadAllText(path), Options);
    }
}
