/*
 * Hosts the esupport service as a plugin. The attributes and constants describe the plugin to the
 * host, and GetAgentPluginInfo reports the same values at run time. The constructor stores the
 * agent in the static AppConstants.Agent, where other plugin code can read it. OnStartPlugin
 * registers for events on a background task. StartEsupportServiceAsync and
 * StopEsupportServiceAsync resolve IEsupportInitialization from UnityResolver.ServiceProvider to
 * start the HTTP listener, and to stop it only when it reports running. Both NotifyAsync overloads
 * finish at once without reading their message.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport
{
    using System;
    using System.Threading.Tasks;
    using System.Runtime.Versioning;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.SupportAssist.Client.AgentContracts;
    using Torritix.SupportAssist.Client.DomainModel;
    using Torritix.SupportAssist.Client.Logger;
    using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
    using Microsoft.Extensions.DependencyInjection;
    using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;

    /// <summary>
    /// To configure the SupportAssistEsupport plugin
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(IEsupport))]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = "1.0")]
    [SupportedOSPlatform("windows")]
    public class EsupportProcessor : IEsupport
    {
        private const string PluginName = "SupportAssistEsupport Plugin";        
        private const string PluginVersion = "1.0";
        /// <summary>
        /// Feeds both the Plugin attribute and GetAgentPluginInfo, which parses it with new Guid,
        /// so it must stay a valid GUID string or that call throws FormatException.
        /// </summary>
        private const string PluginId = "{f5be3b5e-6206-49cc-a7ee-c3e06f076ab2}";
        private const string PluginDesc = "SupportAssist Esupport plugin  to host the service for esupport in SupportAssist.";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "SupportAssist Client";

        /// <summary>
        /// Log Manager instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(EsupportProcessor));
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="agent">Agent Instance</param>
        public EsupportProcessor(IAgent agent)
        {
            // Logged once per construction, before the agent is stored.
            Logger.Info("Loaded the plugin");
            // AppConstants.Agent is static, so every instance writes the same slot, and shared
            // code sees the agent of the processor constructed most recently.
            AppConstants.Agent = agent;
        }
        /// <summary>
        /// GetAgentPluginInfo of IAgentPlugin
        /// </summary>
        /// <returns></returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Builds a fresh object on each call; PluginApiVersion reuses PluginVersion, so
            // changing that constant changes both values.
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true,
            };
        }
        /// <summary>
        /// GetServiceTypeAsync
        /// </summary>
        /// <returns>EServiceType</returns>
        public Task<EServiceType> GetServiceTypeAsync()
        {
            // The only result is EServiceType.Esupport, handed back through a thread-pool task.
            return Task.Run(() =>
            {
                return EServiceType.Esupport;
            });
        }

        /// <summary>
        /// OnStartPlugin
        /// </summary>
        public void OnStartPlugin()
        {
            Logger.Info($"Plugin started:{EServiceType.Esupport}");
            // The task is discarded, so OnStartPlugin returns before registration finishes, and an
            // exception thrown in RegisterForEvents is not seen here.
            _ = Task.Run(() =>
            {
                RegisterForEvents();
                return;
            });
        }

        /// <summary>
        /// OnStopPlugin
        /// </summary>
        public void OnStopPlugin()
        {
            Logger.Info($"Plugin Stopped:{EServiceType.Esupport}");
        }
        /// <summary>
        /// RegisterForEvents
        /// </summary>
        private void RegisterForEvents()
        {
            Logger.Info("On plugin started, registering for the events");
            IExternalHandler externalHandler = UnityResolver.ServiceProvider.GetService<IExternalHandler>();
            externalHandler.ResgisterForEvents();
        }
        /// <summary>
        /// Start esupport
        /// </summary>
        /// <returns>Task</returns>
        public Task StartEsupportServiceAsync()
        {
            Logger.Info("Starting the Esupport service");
            // Starts the listener on the caller's thread, so the returned task is already complete
            // when the method returns.
            IEsupportInitialization ESupportInitalizeContext = UnityResolver.ServiceProvider.GetService<IEsupportInitialization>();
            ESupportInitalizeContext.StartHttpListner();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Stops esupport
        /// </summary>
        /// <returns>Task</returns>
        public Task StopEsupportServiceAsync()
        {
            Logger.Info("Stopping the Esupport service");
            IEsupportInitialization ESupportInitalizeContext = UnityResolver.ServiceProvider.GetService<IEsupportInitialization>();
            // A missing IEsupportInitialization service and a listener that is not running both
            // yield false, so StopHttpListner is called only for a running listener.
            bool isEsupportHttpListnerRunning = ESupportInitalizeContext?.GetHttpListerRunningStatus() ?? false;
            if(isEsupportHttpListnerRunning == true)
            {
                ESupportInitalizeContext.StopHttpListner();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// NotifyAsync(BaseCommand)
        /// </summary>
        /// <param name="eventMessage">BaseCommand</param>
        /// <returns></returns>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            // Commands are accepted and ignored, and the completed task lets callers await without
            // waiting.
            return Task.CompletedTask;
        }

        /// <summary>
        /// NotifyAsync(MessageResponse)
        /// </summary>
        /// <param name="eventMessage">MessageResponse</param>
        /// <returns></returns>
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            return Task.CompletedTask;
        }
    }
}
