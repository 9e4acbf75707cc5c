using Torritix.SupportAssist.Client.Plugin.Esupport;
using Torritix.SupportAssist.Client.Plugin.Esupport.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Esupport.Tests
{
    /// <summary>
    /// The plug-in keeps its agent and container in static state, so every test shares one
    /// stand-in agent built from stubs/machine.json, with its folders in a temporary directory.
    /// </summary>
    public static class TestAgent
    {
        private static readonly Lazy<Agent> agent = new(() =>
        {
            MachineData data = MachineData.Load(Path.Combine(AppContext.BaseDirectory, "machine.json"));
            string root = Path.Combine(Path.GetTempPath(), "esupport-tests-" + Guid.NewGuid().ToString("N"));
            data.InstallDetails.ProgramDataDir = Path.Combine(root, "ProgramData");
            data.InstallDetails.InstallBinDir = Path.Combine(root, "bin");
            data.UploadFolder = Path.Combine(root, "uploads");
            data.DriverOperationSeconds = 0.5;
            data.Hardware.StepMilliseconds = 50;
            var built = new Agent(data);
            Processor = new EsupportProcessor(built);
            return built;
        });

        public static Agent Agent => agent.Value;

        public static MachineData Data => Agent.Data;

        public static EsupportProcessor Processor { get; private set; }

        /// <summary>The method handler ClientServiceHandler calls once a request passed its checks.</summary>
        public static IServiceMethodHandler Methods
        {
            get
            {
                _ = Agent;
                return UnityResolver.ServiceProvider.GetService<IServiceMethodHandler>();
            }
        }
    }
}
