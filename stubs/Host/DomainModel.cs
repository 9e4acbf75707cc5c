// Stand-in for the agent host's DomainModel library (not here): the data classes and enums the
// plug-in reads and writes, with only the members it uses. See README.
namespace Torritix.SupportAssist.Client.DomainModel
{
    public enum EProjectType { Consumer, Commercial, SAProper }

    public enum EServiceType { Esupport, HardwareDiags, DriverUpdate }

    public enum EAppSetting { GatherConsentSetting, EnableCryptographicSigning, Language }

    public enum EOperationType { None, DriverScan, DriverInstall, Diagnostics, Enumeration }

    public enum EScanSource { User, API, ClickFix, Esupport, eSupport }

    public enum ELaunchContext { None, Local }

    public enum EApiMessageId { Unknown, DriverScan, DriverInstall }

    public enum EClientSource { ClientApp, ESupport }

    public enum EMessageType { AsyncResponse }

    public enum EEventSource { EPSA_ALERT_DIA, OSA_ALERT_DIA, OMSA_ALERT_DIA }

    public enum EFeatureName { Hardware, AutoClickFeedUpload }

    public enum EUploadType { Manual, Automatic }

    public enum EDebugLogType { ESupport, Entitlement, ScanReport, HwDiagnostics, CrashDumpFiles, LogFiles, EsupportFiles }

    public enum ERegistryKey { PrivacyConsentSetting }

    public enum EFeaurePath { EsupportLogPath, EsupportInstallationLocation, SA_Installer }

    public enum EHwDiagFileType { DeviceInfo, DiagInfo }

    /// <summary>Status codes the diagnostics progress is reported under (stage 3 running, 4 done).</summary>
    public enum EESupportStatus { HardwareRunInProgress = 3, HardwareRunCompleted = 4 }

    public enum EDiagnosticFlowType { Quick, Full, Dynamic }

    public enum PrimaryTriggerCondition { Interval, EsupportSessionChange, ApplicationEvent }

    public enum SecondaryTriggerCondition { ClientStartup }

    public class DeviceDetails
    {
        public string ServiceTag { get; set; }
        public string Model { get; set; }
        public string OperatingSystem { get; set; }
        public string OSVersion { get; set; }
        public string OSArchitecture { get; set; }
        public string ProcessorArchitecture { get; set; }
    }

    public class InstallDetails
    {
        public EProjectType ProjectType { get; set; }
        public string ProgramDataDir { get; set; }
        public string InstallBinDir { get; set; }
    }

    public class StateInfo
    {
        public ELaunchContext Context { get; set; }
        public EScanSource CurrentOwner { get; set; }
        public bool IsServiceBusy { get; set; }
        public bool IsUIBusy { get; set; }
        public EOperationType OperationType { get; set; }
    }

    public class AlertRecommendations
    {
        public string ODEDiagnosticId { get; set; }
    }

    public class AlertDetails
    {
        public long AlertTimeStamp { get; set; }
        public AlertRecommendations AlertRecommendations { get; set; } = new AlertRecommendations();
        public EEventSource EventSource { get; set; }
        public string EpsaValidationCode { get; set; }
        public string TrapId { get; set; }
        public string EventId { get; set; }
    }

    /// <summary>A record of a hardware diagnostics run, as the data store keeps it.</summary>
    public class HardwareDiagResult
    {
        public EScanSource ScanSource { get; set; }
        public long ModifiedTime { get; set; }
    }

    public interface IArguments
    {
    }

    public class BaseCommand
    {
        public string MessageId { get; set; }
        public IArguments Arguments { get; set; }
    }

    public class ErrorDetails
    {
        public int Code { get; set; }
        public string ErrorNumber { get; set; }
        public string Description { get; set; }
    }

    public class RequestDetails
    {
        public string RequestId { get; set; }
        public EScanSource ScanSource { get; set; }
        public ELaunchContext LaunchContext { get; set; }
    }

    public class MessageResponse
    {
        public string MessageId { get; set; }
        public object ResponseData { get; set; }
        public ErrorDetails ErrorDetails { get; set; }
        public int Progress { get; set; }
        public List<RequestDetails> RequestDetails { get; set; } = new List<RequestDetails>();
    }

    public class EventManagerArgs : EventArgs
    {
        public string EventName { get; set; }
        public object Tag { get; set; }
    }

    public class MetaData
    {
        public EClientSource Source { get; set; }
        public EClientSource Target { get; set; }
        public string Version { get; set; }
        public EMessageType MessageType { get; set; }
        public bool AckRequired { get; set; }
    }

    public class MessageHeader
    {
        public string Command { get; set; }
        public string MessageID { get; set; }
        public bool Status { get; set; }
        public Dictionary<string, object> Message { get; set; }
    }

    public class BaseModel
    {
        public MetaData MetaData { get; set; }
        public MessageHeader MessageHeader { get; set; }
    }

    public class ClientInfo
    {
        public List<TorritixPrivacyProtect.AVDetails> AVDetails { get; set; }
        public DateTime CollectionDate { get; set; }
        public string Servicetag { get; set; }
    }

    public class DebugLogsRequest
    {
        public EDebugLogType LogType { get; set; }
        public string SourcePath { get; set; }
    }

    public class FusDetails
    {
        public bool Status { get; set; }
        public EUploadType UploadType { get; set; }
        public string FusId { get; set; }
        public string FileName { get; set; }
    }

    public class SchedulerConfiguration
    {
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }
        public List<SecondaryTriggerCondition> SecondaryTriggerConditions { get; set; }
        public int TimeIntervalInMinutes { get; set; }
        public int EventId { get; set; }
        public string EventSource { get; set; }
    }

    public class Test
    {
        public string Name { get; set; }
        public string Result { get; set; }
    }

    public class TestsCompleted
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string Result { get; set; }
    }

    public class TestsRunning
    {
        public string DeviceId { get; set; }
        public List<Test> Tests { get; set; }
    }

    public class DeviceTestDetails
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Result { get; set; }
    }

    public class ScriptsResult
    {
        public string Result { get; set; }
    }

    /// <summary>Progress data of a diagnostics run.</summary>
    public class DiagsRunningInformation
    {
        public List<TestsCompleted> TestsCompleted { get; set; }
        public List<TestsRunning> TestsRunning { get; set; }
        public ScriptsResult Scripts { get; set; } = new ScriptsResult();
    }

    public class SelectedDeviceInfo
    {
        public string ScriptFileName { get; set; }
        public string DeviceId { get; set; }
    }

    public class DiagnosticScanInformation
    {
        public EScanSource ScanSource { get; set; }
        public EDiagnosticFlowType DiagnosticFlowType { get; set; }
    }

    public class RunTestRequest
    {
        public string Language { get; set; }
        public int ProcessId { get; set; }
        public int ParentHandle { get; set; }
        public List<SelectedDeviceInfo> SelectedDevices { get; set; }
        public RequestDetails RequestDetails { get; set; }
    }

    public class SystemInfoRequest
    {
        public RequestDetails RequestDetails { get; set; }
        public HardwareDiags.EEnumerationType EnumerationType { get; set; }
        public string Language { get; set; }
    }

    /// <summary>The enumerated devices and diagnostic categories of a machine.</summary>
    public class SystemInformation
    {
        public HardwareDiags.DeviceListMessage DeviceListMessage { get; set; }
        public HardwareDiags.DiagsListMessage DiagsListMessage { get; set; }
    }

    /// <summary>Whether the full agent service is installed and running (data file: mspServiceReady).</summary>
    public static class ApplicationConstants
    {
        public static bool IsMspServiceReady { get; set; } = true;
    }

    public enum ICSource { SA_CLIENT, DRIVER_SCAN }

    /// <summary>The agent's folders and files, under its program data and install folders.</summary>
    public static class FolderPath
    {
        public static string GetFolderPath(EFeaurePath feature, string programDataDir) => feature switch
        {
            EFeaurePath.EsupportLogPath => Path.Combine(programDataDir ?? string.Empty, "logs", "ESupport"),
            EFeaurePath.EsupportInstallationLocation => Path.Combine(programDataDir ?? string.Empty, "ESupport"),
            _ => programDataDir
        };

        public static string GetExecutableFilePath(EFeaurePath feature, string installBinDir) => feature switch
        {
            EFeaurePath.SA_Installer => Path.Combine(installBinDir ?? string.Empty, "SupportAssistInstaller.exe"),
            _ => installBinDir
        };
    }

    public static class Constants
    {
        public enum ClientPluginEvents { MspInstallationProgress }
    }
}

namespace Torritix.SupportAssist.Client.DomainModel.HardwareDiags
{
    public enum EEnumerationType { Soft, Hard }

    public class Device
    {
        public string DeviceID { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public List<string> Capabilities { get; set; }
        public string Type { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string PPID { get; set; }
        public List<Device> Devices { get; set; }
    }

    public class Script
    {
        public string Name { get; set; }
        public string FileName { get; set; }
    }

    public class Devices
    {
        public string DeviceID { get; set; }
        public List<Script> Scripts { get; set; }
    }

    public class DiagCategory
    {
        public string Category { get; set; }
        public string CategoryID { get; set; }
        public List<Devices> Devices { get; set; }
    }

    public class DeviceListMessage
    {
        public List<Device> Devices { get; set; }
    }

    public class DiagsListMessage
    {
        public List<DiagCategory> DiagCategories { get; set; }
    }

    public class EnumerationDevices
    {
        public string DeviceID { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public List<string> Capabilities { get; set; }
        public List<Script> Scripts { get; set; }
        public string Type { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string PPID { get; set; }
    }

    public class EnumerationDiagCategory
    {
        public string Category { get; set; }
        public string CategoryID { get; set; }
        public List<EnumerationDevices> Devices { get; set; }
    }

    public class EnumerationData
    {
        public string Locale { get; set; }
        public SystemInformation systemInformation { get; set; }
        public List<EnumerationDiagCategory> DiagCategories { get; set; }
    }

    public class HardwareTestHistory
    {
        public string ScanName { get; set; }
        public string Type { get; set; }
        public string FinalResult { get; set; }
        public string FinalResultKey { get; set; }
        public DateTime Time { get; set; }
        public string Triggered { get; set; }
        public List<DeviceTestDetails> DeviceTestStatus { get; set; }
    }
}

namespace Torritix.SupportAssist.Client.DomainModel.TorritixPrivacyProtect
{
    public class AVDetailsModel
    {
        public string ProductName { get; set; }
        public bool IsMcAfeeAV { get; set; }
    }

    public class McAfeeSubscriptionModel
    {
        public string Affid { get; set; }
        public bool IsExpired { get; set; }
        public string ProductSuitName { get; set; }
        public bool IsTrialVersion { get; set; }
        public string PackageId { get; set; }
        public string ProductExpiryDays { get; set; }
        public string ExpiredSince { get; set; }
    }

    public class AVDetails
    {
        public string Affid { get; set; }
        public bool IsMcAfee { get; set; }
        public int ProductStatus { get; set; }
        public string ProductName { get; set; }
        public bool VirusUptodate { get; set; }
        public int Trial { get; set; }
        public string ProductGUID { get; set; }
        public int DaysLeft { get; set; }
    }
}
