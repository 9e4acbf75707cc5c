/*
 * Routes an eSupport hardware-diagnostics request by its command key to the matching helper method
 * and starts that work on a thread-pool task without waiting for it. The helper and agent handler
 * are resolved lazily on the first request and then kept on the instance. ProcessRequest returns
 * at once, so any result has to be delivered by the helper itself, and command keys that match no
 * case are ignored.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    [ExcludeFromCodeCoverage]
    public class ESupportHardwareDiagsProcessor : IESupportHardwareDiagsProcessor
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ESupportHardwareDiagsProcessor));
        private IESupportHwDiagsHelper _hardwareDiagsHelper;
        private IHardwareAgentTermineHandler _hardwareAgentTermineHandler;
        /// <summary>
        /// This method checks which operation is to be performed depending on the request object and runs it in the background
        /// </summary>
        /// <param name="request"></param>
        public void ProcessRequest(EsupportRequest request)
        {
            // Looked up here rather than in a constructor; if the provider returns null the field
            // stays null and the lookup is repeated on the next request.
            if (_hardwareDiagsHelper is null)
            {
                _hardwareDiagsHelper = (IESupportHwDiagsHelper)UnityResolver.ServiceProvider.GetService(typeof(IESupportHwDiagsHelper));
            }
            if (_hardwareAgentTermineHandler is null)
            {
                _hardwareAgentTermineHandler = (IHardwareAgentTermineHandler)UnityResolver.ServiceProvider.GetService(typeof(IHardwareAgentTermineHandler));
            }
            // The catch only sees synchronous failures such as a null request; exceptions thrown
            // inside the started tasks are not observed here.
            try
            {

                // Each case starts its own fire-and-forget task, so two requests with the same key
                // can run their helper methods at the same time.
                switch (request.CommandKey)
                {
                    case ESupportKeys.CancelDiagsScan:
                        Task.Run(() => _hardwareDiagsHelper.ProcessCancelHardwareScanRequest(request));
                        break;
                    case ESupportKeys.GetDiagScanHistory:
                        Task.Run(() => _hardwareDiagsHelper.ProcessDiagsScanHistoryRequest(request));
                        break;
                    case ESupportKeys.GetDiagsDeviceList:
                        Task.Run(() => _hardwareDiagsHelper.ProcessHardwareEnumerationRequest(request));
                        break;
                    case ESupportKeys.GetDiagsDeviceListStatus:
                        Task.Run(() => _hardwareDiagsHelper.ProcessHardwareEnumerationStatusRequest(request));
                        break;
                    case ESupportKeys.RunDiags:
                        Task.Run(() => _hardwareDiagsHelper.ProcessRunTestRequest(request));
                        break;
                    case ESupportKeys.GetDiagsStatus:
                        Task.Run(() => _hardwareDiagsHelper.ProcessRunTestStatusRequest(request));
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Error in ProcessRequest method : {ex.Message}");
            }
        }

    }
}
