using Torritix.SupportAssist.Client.Plugin.Esupport;
using Torritix.SupportAssist.Client.Plugin.Esupport.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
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
            processor = new EsupportProcessor(built);
            return built;
        });

        public static Agent Agent => agent.Value;

        public static MachineData Data => Agent.Data;

        private static EsupportProcessor processor;

        public static EsupportProcessor Processor
        {
            get
            {
                _ = Agent;
                return processor;
            }
        }

        /// <summary>
        /// Starts the plug-in's HTTP service as the agent does (once) and returns its base URL,
        /// for example http://localhost:8884/.
        /// </summary>
        public static string StartListener()
        {
            Processor.StartEsupportServiceAsync().GetAwaiter().GetResult();
            var listener = (HttpListenerServiceFacade)UnityResolver.ServiceProvider.GetService<IHttpListener>();
            SpinWait.SpinUntil(() => listener.IsListening, TimeSpan.FromSeconds(10));
            return $"http://localhost:{listener.Port}/";
        }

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
