/*
 * Turns driver-scan progress messages from the message router into an
 * EsupportDriverServiceResponse and hands it to the driver event processor. Invoke reads the
 * DriverUpdateProgressResponse payload and, when error details are present, builds an error
 * response through HandlerError. Otherwise it records the percent done out of 100. It then copies
 * operation info, the scan error code and the final flag. The response object lives in a field
 * across messages and is replaced with a fresh one only after a final response.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.API
{
    /// <summary>
    /// Marks the class as Windows-only, so the platform compatibility analyzer warns about calls
    /// made from code that is not Windows-specific.
    /// </summary>
    [SupportedOSPlatform("windows")]
    /// <summary>
    /// This class process response comes from DriverManager
    /// </summary>
    public class DriverScanApi : BaseHandler
    {
        /// <summary>
        /// Esupport driver event processor
        /// </summary>
        private readonly IEsupportDriverEventProcessor EsupportDriverEventProcessor;

        /// <summary>
        /// Logger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriverScanApi));

        /// <summary>
        /// Driver status response object.
        /// </summary>
        private EsupportDriverServiceResponse DriverStatusResponse = DetectUtility.GetDriverServiceResponse();

        /// <summary>
        /// Creates an instance of DriverScanApi class
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="driverEventProcessor"></param>
        public DriverScanApi(IMessageRouterManager messageRouterManager, IEsupportDriverEventProcessor driverEventProcessor) : base(messageRouterManager)
        {
            this.EsupportDriverEventProcessor = driverEventProcessor;
            this.MessageRouter = messageRouterManager;
        }

        /// <summary>
        /// Processes response comes from DriverManager
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(MessageResponse message)
        {
            Logger.Info("Got response from driverUpdate for Driver scan for Esupport.");
            DriverUpdateProgressResponse scanResponse = null;
            try
            {
                // A payload of another type makes this cast throw, which the catch block turns
                // into the default driver error response.
                scanResponse = (DriverUpdateProgressResponse)(message.ResponseData);
                if (message.ErrorDetails != null)
                {
                    // HandlerError returns the possibly replaced object, and assigning it back is
                    // what updates the field.
                    DriverStatusResponse = HandlerError(message, DriverStatusResponse, scanResponse);
                }
                else
                {
                    // Clears any exception left by an earlier error message, so a later successful
                    // progress message does not still report it.
                    DriverStatusResponse.Exception = null;
                    DriverStatusResponse.Progress.CurrentValue = scanResponse.PercentageCompleted;
                    // Progress is expressed as CurrentValue out of a fixed maximum, so 40 percent
                    // done reads 40 of 100.
                    DriverStatusResponse.Progress.MaxValue = 100;
                }
                // Set overall progress
                ProcessRequestUtility.SetOperationInfo(ref DriverStatusResponse, scanResponse);
                // The scan error code is copied on both the error and success paths.
                DriverStatusResponse.BradBuryScanErrorCode = scanResponse.BDBScanErrorCode;
                DriverStatusResponse.FinalResponse = scanResponse.IsFinalResponse;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in the esupport scan invoke: " + ex.Message);
                DriverStatusResponse = ServiceErrorResponse.GetDefaultDriverErrorResponse();
                // The default error response replaces all scan state and carries the exception
                // text of this failure.
                DriverStatusResponse.Exception.Message = ex.Message;
            }
            finally
            {
                // The response is published after every message, including failures.
                EsupportDriverEventProcessor.DriverResponse = DriverStatusResponse;
                if(DriverStatusResponse.FinalResponse == true)
                {
                    // A fresh object after a final response keeps the next scan from inheriting
                    // this scan's progress or error.
                    DriverStatusResponse = DetectUtility.GetDriverServiceResponse();
                }
            }
        }

        /// <summary>
        /// The parameter shadows the field; since it is passed by value, the ref call below can
        /// only replace the local copy, so the result must be returned.
        /// </summary>
        private EsupportDriverServiceResponse HandlerError(MessageResponse message, EsupportDriverServiceResponse DriverStatusResponse, DriverUpdateProgressResponse scanResponse)
        {
            Logger.Info("Scan Error details." + message.ErrorDetails.ErrorNumber);
            // Error numbers that do not parse become InvalidOperation.
            if (!Enum.TryParse(message.ErrorDetails.ErrorNumber, out EDriverUpdateErrorCode errorCode))
            {
                errorCode = EDriverUpdateErrorCode.InvalidOperation;
            }
            ProcessRequestUtility.CreateErrorResponse(errorCode, ref DriverStatusResponse, scanResponse.OperationCategory, message.ErrorDetails.Description);
            return DriverStatusResponse;
        }
    }
}
