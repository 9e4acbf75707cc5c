using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using System.Linq;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    /// <summary>
    /// Each request kind handled here has a matching start call and status call, so the website
    /// polls for progress after starting work.
    /// </summary>
    public interface IESupportHwDiagsHelper
    {
        /// <summary>
        /// Process device enumeration request.
        /// </summary>
        /// <param name="request"></param>
        void ProcessHardwareEnumerationRequest(EsupportRequest request);

        /// <summary>
        /// Process device enumeration request status.
        /// </summary>
        /// <param name="request"></param>
        void ProcessHardwareEnumerationStatusRequest(EsupportRequest request);

        /// <summary>
        /// Process run test request
        /// </summary>
        /// <param name="request"></param>
        void ProcessRunTestRequest(EsupportRequest request);

        /// <summary>
        /// Process run test request status
        /// </summary>
        /// <param name="request"></param>
        void ProcessRunTestStatusRequest(EsupportRequest request);

        /// <summary>
        /// Process diagnostic scan history request
        /// </summary>
        /// <param name="request"></param>
        void ProcessDiagsScanHistoryRequest(EsupportRequest request);

        /// <summary>
        /// Process diagnostic cancel request
        /// </summary>
        /// <param name="request"></param>
        void ProcessCancelHardwareScanRequest(EsupportRequest request);

        /// <summary>
        /// Register to hardware diagnostic progress change event.
        /// </summary>
        void RegisterToProgressChangeEvent();

        /// <summary>
        /// Unregister from hardware diagnostics progress change event.
        /// </summary>
        void UnRegisterToProgressChangeEvent();
    }
}
