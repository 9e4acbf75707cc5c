/*
 * Relays driver job progress and clears driver state for the e-support plugin. Progress events
 * from the driver manager are passed to the message router together with the job details currently
 * in progress. ClearAllData detaches that handler, removes finished job details, deletes the saved
 * scan and install states through the database handler, and replaces DriverResponse with a fresh
 * one.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Handler
{
    /// <summary>
    /// Marks the class as Windows-only for the platform compatibility analyzer.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class EsupportDriverEventProcessor : Interface.IEsupportDriverEventProcessor
    {
        private readonly IMessageRouterManager MessageRouter;
        private readonly IPluginResolver PluginResolver;
        private readonly Interface.IDbHandler DbHandler;
        /// <summary>
        /// Mutable response for the current driver job; ClearAllData replaces it with a new default
        /// instance rather than clearing its fields.
        /// </summary>
        public EsupportDriverServiceResponse DriverResponse { get; set; } = DetectUtility.GetDriverServiceResponse();
        private readonly ILogger Logger = LogManager.GetLogger(typeof(EsupportDriverEventProcessor));

        /// <summary>
        /// Constructor for the EsupportDriverEventProcessor.
        /// </summary>
        /// <param name="messageRouter"></param>
        /// <param name="pluginResolver"></param>
        /// <param name="dbHandler"></param>
        public EsupportDriverEventProcessor(IMessageRouterManager messageRouter, IPluginResolver pluginResolver, Interface.IDbHandler dbHandler)
        {
            PluginResolver = pluginResolver;
            this.MessageRouter = messageRouter;
            this.DbHandler = dbHandler;
        }

        /// <summary>
        /// Handles the DriverProgressChanged event raised from the driver management process.
        /// This event is used to get progress of any driver job.
        /// </summary>
        public void DriverManager_DriverProgressChangedEvent(object? sender, MessageResponse response)
        {
            // The in-progress job details are read on each event, so progress is routed to
            // whichever job is recorded at that moment.
            this.MessageRouter.ProcessInternalResponse(response, Utilities.HandlerUtilities.GetJobDetailsInProgress());
        }

        /// <summary>
        /// Clear all data event ind IPC
        /// </summary>
        public void ClearAllData(MessageResponse? response = null, EApiMessageId? eApiMessageId = null)
        {
            // Removing the handler first stops progress events from reaching the router while
            // state is cleared. Removing a handler that was never attached has no effect. The
            // null-forgiving operator only quiets the compiler, so a null plugin would throw here
            // before any cleanup runs.
            Logger.Info("Clearing all data.");

            ((IDriverManager)PluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(IDriverManager)))!.DriverProgressChangedEvent -= DriverManager_DriverProgressChangedEvent;

            // Both arguments are passed as null when ClearAllData is called with its defaults.
            HandlerUtilities.RemoveJobDetailsOnCompletion(response, eApiMessageId);

            // Scan and install states are both removed on every call, whichever job just ran.
            DbHandler.RemoveServiceState(EOperationType.DriverScan);
            DbHandler.RemoveServiceState(EOperationType.DriverInstall);
            DriverResponse = DetectUtility.GetDriverServiceResponse();
        }
    }
}
