/*
 * Builds the plugin's dependency injection container once and caches it for the process.
 * ApplicationConfiguration and EndPointConfiguration each load a JSON file on first read, and
 * ServiceProvider registers both objects as singletons. ServiceProvider holds a lock while it adds
 * every registration to one static ServiceCollection. It then asks the central data store plugin
 * for the sub-client type to choose the IProjectHelper, records the installed build and processor
 * architecture, lets the message router add its own registrations, and builds the provider. A
 * successful build is returned to all later callers; a failed one leaves nothing cached.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.API;
using Torritix.SupportAssist.Client.Plugin.Esupport.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags.Api;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.ProjectHelper;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.SystemInformation;
using Torritix.SupportAssist.Client.SystemInformation.Interfaces;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.WebServiceLayer;
using Torritix.SupportAssist.Client.WebServiceLayer.Interface;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using EsupportDiagsHelper = Torritix.SupportAssist.Client.DiagsHelper;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
	/// <summary>
	/// All state in this class is static, so every caller in the process shares one container and
	/// one pair of configuration objects.
	/// </summary>
	[SupportedOSPlatform("windows")]
	/// <summary>
	/// Static class to register and resolve the plugin's dependencies.
	/// </summary>
	public static class UnityResolver
    {
        /// <summary>
        /// Stays null until a build finishes; it is read and written only inside the lock in
        /// ServiceProvider.
        /// </summary>
        private static IServiceProvider _serviceProvider;
        /// <summary>
        /// Set on the first read of ApplicationConfiguration and reused afterwards.
        /// </summary>
        private static IConfigurationRoot _configuration;
        private static IConfigurationRoot _endPointConfiguration;
        /// <summary>
        /// Created on the first build attempt and kept across failed attempts; the container
        /// creates its own PluginResolver separately for IPluginResolver.
        /// </summary>
        private static IPluginResolver _pluginResolver;
        /// <summary>
        /// Serializes builds so two first callers cannot both add registrations to the shared
        /// collection.
        /// </summary>
        private static readonly object _syncObject = new();
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UnityResolver));

        /// <summary>
        /// Gets current installed esupport build
        /// </summary>
        public static EProjectType ESupportInstalledBuild { get; private set; }

        /// <summary>
        /// Gets processor architecture type intel(x64),arm(ARM64)
        /// </summary>
        public static string ProcessorArchitecture { get; private set; }

        /// <summary>
        /// Config setting for application.
        /// </summary>
        public static IConfigurationRoot ApplicationConfiguration
        {
            get
            {
                // The file is not marked optional, so Build throws if it is missing; the field
                // then stays null and the next read tries again.
                _configuration ??= new ConfigurationBuilder()
                                    .AddJsonFile("applicationSettings.json")
                                    .Build();
                return _configuration;
            }
        }

        /// <summary>
        /// Gets configuration manager contained endpoints.
        /// </summary>
        public static IConfigurationRoot EndPointConfiguration
        {
            get
            {
                // Same pattern as ApplicationConfiguration, applied to endPoints.json.
                _endPointConfiguration ??= new ConfigurationBuilder()
                                                 .AddJsonFile("endPoints.json")
                                                 .Build();
                return _endPointConfiguration;
            }
        }

        /// <summary>
        /// Gets the specific implementation of the <see cref="IServiceProvider"/> interface.
        /// </summary>
        public static IServiceProvider ServiceProvider
        {
            get
            {
                // The lock is held for the whole build, including the synchronous waits on the
                // central data store, so other callers block until it finishes.
                lock (_syncObject)
                {
                    // Fast path once a build has succeeded; no registration code runs again.
                    if (_serviceProvider is not null)
                    {
                        return _serviceProvider;
                    }

                    // ??= keeps the resolver instance from an earlier attempt that returned null.
                    _pluginResolver ??= new PluginResolver();
                    // Microsoft DI lets a type be registered more than once. GetService returns
                    // the last registration, and GetServices returns all of them in the order they
                    // were added.
                    ServiceRegistryCollections.AddSingleton<IPluginResolver, PluginResolver>();
                    ServiceRegistryCollections.AddSingleton(ApplicationConfiguration);
                    ServiceRegistryCollections.AddSingleton(EndPointConfiguration);
                    ServiceRegistryCollections.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
                    ServiceRegistryCollections.AddSingleton<IPluginResolver, PluginResolver>();
                    ServiceRegistryCollections.AddSingleton<ICertificateUtility, CertificateUtility>();
                    //Custom action interface inplementation
                    ServiceRegistryCollections.AddSingleton<IClientServiceHandler, ClientServiceHandler>();
                    ServiceRegistryCollections.AddSingleton<IEsupportInitialization, EsupportInitialization>();
                    ServiceRegistryCollections.AddSingleton<IServiceHandler, ServiceHandler>();
                    ServiceRegistryCollections.AddSingleton<IDbHandler, DbHandler>();
                    ServiceRegistryCollections.AddSingleton<IESupportJobStatus, ESupportJobStatus>();
                    ServiceRegistryCollections.AddSingleton<IExternalHandler, ExternalHandler>();
                    ServiceRegistryCollections.AddSingleton<IDeviceDetailsProvider, WindowsDeviceDetailsProvider>();
                    ServiceRegistryCollections.AddSingleton<IDllImports, DllImports>();
                    ServiceRegistryCollections.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
                    ServiceRegistryCollections.AddSingleton<IMessageRouterManager, MessageRouterManager>();
                    ServiceRegistryCollections.AddSingleton<IEsupportDriverEventProcessor, EsupportDriverEventProcessor>();
                    // Several IBaseHandler registrations share one service type: DriverScanApi,
                    // DriverInstallApi and, later, the transient ProgressResponseApi.
                    // GetServices<IBaseHandler> yields all three in that order.
                    ServiceRegistryCollections.AddSingleton<IBaseHandler, DriverScanApi>();
                    ServiceRegistryCollections.AddSingleton<IBaseHandler, DriverInstallApi>();
                    ServiceRegistryCollections.AddSingleton<IMessageTracker, MessageTracker>();
                    ServiceRegistryCollections.AddSingleton<IEsupportCyberProtectProcessor, EsupportCyberProtectProcessor>();
                    ServiceRegistryCollections.AddSingleton<IEsupportConfigProcessor, EsupportConfigProcessor>();
                    ServiceRegistryCollections.AddSingleton<IServiceMethodHandler, ServiceMethodHandler>();
                    ServiceRegistryCollections.AddSingleton<IESupportDriverProcessor, ESupportDriverProcessor>();
                    ServiceRegistryCollections.AddSingleton<IHttpListener, HttpListenerServiceFacade>();

                    // Without the central data store the build cannot continue. Null is returned
                    // and nothing is cached, so callers must handle null and the next access runs
                    // the registrations again, on an emptied collection.
                    if (_pluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) is not ICentralDataStore centralDataStore)
                    {
                        Logger.Error("Central Data Store plugin could not be loaded.");
                        ServiceRegistryCollections.Clear();
                        return null;
                    }
                    // The call blocks until the async result is ready. Any value other than
                    // Consumer selects CommercialHelper.
                    if (centralDataStore.GetSubClientTypeAsync().GetAsyncResult(false) == EProjectType.Consumer)
                    {
                        ServiceRegistryCollections.AddSingleton<IProjectHelper, ConsumerHelper>();
                    }
                    else
                    {
                        ServiceRegistryCollections.AddSingleton<IProjectHelper, CommercialHelper>();
                    }

                    // Both values are set before the provider is built. Once ServiceProvider has
                    // returned non-null, ESupportInstalledBuild and ProcessorArchitecture hold
                    // values from the central data store.
                    ESupportInstalledBuild = centralDataStore.GetInstallDetailsAsync().GetAsyncResult(false).ProjectType;
                    ProcessorArchitecture = centralDataStore.GetDeviceDetailsAsync().GetAsyncResult(false).ProcessorArchitecture;

                    // The message router adds its registrations to this same collection, with
                    // ESupport as the only client source, so it must run before
                    // BuildServiceProvider.
                    MessageRouterContainer.InitializeMessageRouter(ServiceRegistryCollections, new List<EClientSource>() { EClientSource.ESupport });
                    ServiceRegistryCollections.AddTransient<IRegistryUtility, RegistryUtility>();
                    ServiceRegistryCollections.AddSingleton<IClientServiceLogicHandler, ClientServiceLogicHandler>();
                    ServiceRegistryCollections.AddSingleton<IESupportHwDiagsHelper, ESupportHwDiagsHelper>();
                    ServiceRegistryCollections.AddSingleton<ILaunchProcessArguments, LaunchProcessArguments>();
                    // IServiceWindowLauncher and IESupportJobStatus were already added above; by
                    // the last-registration rule, GetService resolves these later entries.
                    ServiceRegistryCollections.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
                    ServiceRegistryCollections.AddSingleton<IESupportJobStatus, ESupportJobStatus>();
                   

                    //HW diag update Registration
                    ServiceRegistryCollections.AddTransient<IBaseHandler, ProgressResponseApi>();

                    //HW Diag helper classes
                    ServiceRegistryCollections.AddTransient<EsupportDiagsHelper.IDiagsHelper, EsupportDiagsHelper.DiagsHelper>();
                    // Transient registrations give a new instance on every resolution, unlike the
                    // singletons, which the provider creates once and reuses.
                    ServiceRegistryCollections.AddTransient<EsupportDiagsHelper.IDiagnosticDataTransformer, EsupportDiagsHelper.DiagnosticDataTransformer>();

                    ServiceRegistryCollections.AddTransient<IESupportHardwareDiagsProcessor, ESupportHardwareDiagsProcessor>();
                    ServiceRegistryCollections.AddSingleton<IHardwareAgentTermineHandler, HardwareAgentTermineHandler>();
                    ServiceRegistryCollections.AddSingleton<EsupportDiagsHelper.ITerminateAgents, EsupportDiagsHelper.TerminateAgents>();

                    // The provider is built from the registrations present at this point. Anything
                    // added to the collection afterwards does not reach this cached provider.
                    _serviceProvider = ServiceRegistryCollections.BuildServiceProvider();
                    return _serviceProvider;
                }
            }
        }

        /// <summary>
        /// A single static collection receives every registration; a failed build empties it.
        /// </summary>
        private static ServiceCollection ServiceRegistryCollections { get; set; } = new ServiceCollection();
    }
}
