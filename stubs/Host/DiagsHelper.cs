// Stand-in for the agent host's DiagsHelper library (not here): hardware diagnostics helpers,
// with only the members the plug-in uses. See README.
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.ServiceRegistry;

namespace Torritix.SupportAssist.Client.DiagsHelper
{
    public static class HardwareDiagsUtility
    {
        /// <summary>The last enumeration result, null until one completes.</summary>
        public static EnumerationData CachedEnumerationData { get; set; }
    }

    public static class DiagnosticUtility
    {
        /// <summary>Where a diagnostics run leaves its device and test results.</summary>
        public static string GetHwDiagResultsFilePath(string programDataDir, EHwDiagFileType fileType) =>
            Path.Combine(programDataDir ?? string.Empty, "HardwareDiagnostics", fileType + ".xml");
    }

    public interface IDiagnosticDataTransformer
    {
        HardwareTestHistory ToTestHistory(DiagsRunningInformation diagsInformation, DiagnosticScanInformation scanInformation);
    }

    /// <summary>Turns a finished run into a test history record.</summary>
    public class DiagnosticDataTransformer : IDiagnosticDataTransformer
    {
        public HardwareTestHistory ToTestHistory(DiagsRunningInformation diagsInformation, DiagnosticScanInformation scanInformation)
        {
            List<DeviceTestDetails> devices = (diagsInformation.TestsCompleted ?? new List<TestsCompleted>())
                .GroupBy(t => t.DeviceId)
                .Select(g => new DeviceTestDetails
                {
                    DeviceId = g.Key,
                    DeviceName = DeviceTree.Find(HardwareDiagsUtility.CachedEnumerationData?.systemInformation, g.Key)?.Name ?? g.Key,
                    Result = g.All(t => string.Equals(t.Result, "pass", StringComparison.OrdinalIgnoreCase)) ? "pass" : "fail"
                })
                .ToList();
            bool passed = devices.All(d => d.Result == "pass");
            return new HardwareTestHistory
            {
                ScanName = scanInformation.DiagnosticFlowType + " Test",
                Type = scanInformation.DiagnosticFlowType.ToString(),
                FinalResult = diagsInformation.Scripts?.Result ?? (passed ? "pass" : "fail"),
                FinalResultKey = passed ? "pass" : "fail",
                Time = DateTime.Now,
                Triggered = scanInformation.ScanSource.ToString(),
                DeviceTestStatus = devices
            };
        }
    }

    public interface IDiagsHelper
    {
        /// <summary>Keeps a finished run in the data store's test history.</summary>
        void SaveHardwareTestResult(DiagsRunningInformation diagsInformation, ICentralDataStore dataStore, DiagnosticScanInformation scanInformation);

        /// <summary>The categories whose devices can be tested, that is have scripts.</summary>
        List<EnumerationDiagCategory> GetFinalEnumerationResult(DomainModel.SystemInformation systemInformation);
    }

    public class DiagsHelper : IDiagsHelper
    {
        private readonly IDiagnosticDataTransformer transformer;

        public DiagsHelper(IDiagnosticDataTransformer transformer)
        {
            this.transformer = transformer;
        }

        public void SaveHardwareTestResult(DiagsRunningInformation diagsInformation, ICentralDataStore dataStore, DiagnosticScanInformation scanInformation)
        {
            dataStore.SaveHardwareTestHistoryAsync(transformer.ToTestHistory(diagsInformation, scanInformation)).GetAwaiter().GetResult();
        }

        public List<EnumerationDiagCategory> GetFinalEnumerationResult(DomainModel.SystemInformation systemInformation)
        {
            List<Device> devices = DeviceTree.Flatten(systemInformation?.DeviceListMessage?.Devices).ToList();
            return (systemInformation?.DiagsListMessage?.DiagCategories ?? new List<DiagCategory>())
                .Select(c => new EnumerationDiagCategory
                {
                    Category = c.Category,
                    CategoryID = c.CategoryID,
                    Devices = (c.Devices ?? new List<Devices>())
                        .Where(d => d.Scripts != null && d.Scripts.Count > 0)
                        .Select(d => (Listed: d, Found: devices.FirstOrDefault(x => x.DeviceID == d.DeviceID)))
                        .Where(d => d.Found != null)
                        .Select(d => new EnumerationDevices
                        {
                            DeviceID = d.Listed.DeviceID,
                            Scripts = d.Listed.Scripts,
                            Name = d.Found.Name,
                            Description = d.Found.Description,
                            Type = d.Found.Type,
                            Manufacturer = d.Found.Manufacturer,
                            Model = d.Found.Model,
                            PPID = d.Found.PPID,
                            Capabilities = d.Found.Capabilities
                        })
                        .ToList()
                })
                .Where(c => c.Devices.Count > 0)
                .ToList();
        }
    }

    /// <summary>The enumerated devices and their nested devices.</summary>
    internal static class DeviceTree
    {
        public static IEnumerable<Device> Flatten(List<Device> devices) =>
            (devices ?? new List<Device>()).SelectMany(d => new[] { d }.Concat(Flatten(d.Devices)));

        /// <summary>The enumerated device of that id, or null (no enumeration kept, or not found).</summary>
        public static Device Find(DomainModel.SystemInformation systemInformation, string deviceId) =>
            Flatten(systemInformation?.DeviceListMessage?.Devices).FirstOrDefault(d => d.DeviceID == deviceId);
    }

    public interface ITerminateAgents
    {
        void UnLoadPluginsAndTerminateSubAgents(IAgent agent, EServiceType serviceType, int timeOutInSeconds);
    }

    /// <summary>Asks the agent to unload its sub-agents (the external plug-ins).</summary>
    public class TerminateAgents : ITerminateAgents
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TerminateAgents));

        public void UnLoadPluginsAndTerminateSubAgents(IAgent agent, EServiceType serviceType, int timeOutInSeconds)
        {
            Logger.Info($"Unloading sub-agents for {serviceType}");
            (agent as StandIn.Agent)?.UnloadSubAgents();
        }
    }
}
