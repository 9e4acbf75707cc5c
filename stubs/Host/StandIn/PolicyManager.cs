// Stand-in for the agent's policy manager plug-in (not here): feature states and diagnostic
// script names from the machine data file. See README.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class PolicyManager : IPolicyManager
    {
        private readonly MachineData data;

        public PolicyManager(MachineData data)
        {
            this.data = data;
        }

        /// <summary>A feature the data file does not list is off.</summary>
        public Task<bool> GetFeatureStateAsync(EFeatureName featureName, ELaunchContext launchContext = ELaunchContext.None) =>
            Task.FromResult(data.Policy.Features.TryGetValue(featureName.ToString(), out bool enabled) && enabled);

        /// <summary>The script file for a device, category or script name, or null.</summary>
        public Task<string> GetHwDiagnosticScriptsAsync(string deviceOrScript) =>
            Task.FromResult(data.Policy.Scripts.FirstOrDefault(s => string.Equals(s.Key, deviceOrScript, StringComparison.OrdinalIgnoreCase)).Value);
    }
}
