/*
 * Turns driver-install progress messages from the message router into an
 * EsupportDriverServiceResponse and hands it to the driver event processor. Invoke casts the
 * message payload to DriverUpdateProgressResponse. It then either builds an error response through
 * errorResponse, or fills progress through SetProgress plus a DlmResponse summary, and afterwards
 * copies the final flag and operation info. One response object is kept in a field across calls
 * and updated in place, so successive messages build on it. It is published after every message
 * and swapped for a fresh one only once a final response has been seen.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.API
{
    /// <summary>
    /// This class process response comes from DriverManager
    /// </summary>
    public class DriverInstallApi : BaseHandler
    {
        /// <summary>
        /// Provides implementation of the instance of IEsupportDriverEventProcessor
        /// </summary>
        private readonly IEsupportDriverEventProcessor EsupportDriverEventProcessor;

        /// <summary>
        /// Logger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriverInstallApi));

        /// <summary>
        /// Driver install response object
        /// </summary>
        private EsupportDriverServiceResponse DriverInstallResponse = DetectUtility.GetDriverServiceResponse();

        /// <summary>
        /// Initializes an instance of DriverInstallApi
        /// </summary>
        /// <param name="messageRouterManager">Instance of IMessageRouterManager</param>
        /// <param name="driverEventProcessor">Instance of IEsupportDriverEventProcessor</param>
        public DriverInstallApi(IMessageRouterManager messageRouterManager, IEsupportDriverEventProcessor driverEventProcessor) : base(messageRouterManager)
        {
            // The processor's DriverResponse is overwritten in Invoke's finally block after every
            // message, so it always holds the latest install state.
            this.EsupportDriverEventProcessor = driverEventProcessor;
            this.MessageRouter = messageRouterManager;
        }

        /// <summary>
        /// Process response comes from DriverManager
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(MessageResponse message)
        {
            Logger.Info("Got response from driverUpdate for Driver install for e-support.");
            DriverUpdateProgressResponse driverUpdateProgressResponse = null;
            try
            {

                // If the payload is some other type, this cast throws and the catch block turns
                // the message into the default driver error response.
                driverUpdateProgressResponse = (DriverUpdateProgressResponse)message.ResponseData;
                // The presence of ErrorDetails alone chooses the error path, but the payload is
                // still read afterwards for IsFinalResponse and operation info.
                if (message.ErrorDetails != null)
                {
                   // The field is passed by ref so that CreateErrorResponse can replace the object
                   // held in DriverInstallResponse, not just modify it.
                   errorResponse(message, ref DriverInstallResponse);
                }
                else
                {
                    // The parameter of SetProgress shadows the field but refers to the same
                    // object, so this updates the shared response's OverallProgress.
                    SetProgress(DriverInstallResponse, driverUpdateProgressResponse);
                    //Set Final installation status & status count
                    DlmResponse dlm = new DlmResponse();
                    dlm.FileProgress = driverUpdateProgressResponse.DriverInstallInfo.AllDriversProgress;
                    // A cancelled install counts every entry in the per-driver progress list as
                    // cancelled, so a cancel with 5 entries gives "5", and any uncancelled message
                    // gives "0".
                    dlm.CancelledFilesCount = driverUpdateProgressResponse.IsCancelled ? driverUpdateProgressResponse.DriverInstallInfo.AllDriversProgress.Count.ToString() :  "0";
                    // Builds a "current-total" string, so item 2 of 5 becomes "2-5".
                    dlm.InstallationStatus = driverUpdateProgressResponse.DriverInstallInfo.CurrentItemNumber.ToString()+"-"+driverUpdateProgressResponse.DriverInstallInfo.TotalItemNumber.ToString();
                    DriverInstallResponse.data = dlm;

                }
                // This is set on both the error and success paths, because the finally block uses
                // it to decide whether the state is reset.
                DriverInstallResponse.FinalResponse = driverUpdateProgressResponse.IsFinalResponse;
                // Passed by ref, so the utility may replace the response object rather than only
                // filling it.
                ProcessRequestUtility.SetOperationInfo(ref DriverInstallResponse, driverUpdateProgressResponse);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in the e-support install invoke: " + ex.Message);
                // All accumulated progress is discarded here; whether the next message starts
                // fresh then depends on the FinalResponse carried by this default error object.
                DriverInstallResponse = ServiceErrorResponse.GetDefaultDriverErrorResponse();
                DriverInstallResponse.Exception.Message = ex.Message;
            }
            finally
            {
                // The response is published even after an error or exception, so the event
                // processor never keeps a stale state.
                EsupportDriverEventProcessor.DriverResponse = DriverInstallResponse;
                if (DriverInstallResponse.FinalResponse == true)
                {
                    // After a final response, the next install starts from a new object, while the
                    // event processor keeps its reference to the finished one.
                    DriverInstallResponse = DetectUtility.GetDriverServiceResponse();
                }
            }

        }

        /// <summary>
        /// Sets progress value from response to driver install response object.
        /// </summary>
        /// <param name="DriverInstallResponse"></param>
        /// <param name="downloadResponse"></param>
        private void SetProgress(EsupportDriverServiceResponse DriverInstallResponse, DriverUpdateProgressResponse downloadResponse)
        {
            // Copies the fields of the install info onto OverallProgress one to one;
            // DriverInstallInfo is dereferenced without a check, so a missing one throws into
            // Invoke's catch.
            Logger.Info("Setting the progress - " + downloadResponse.DriverInstallInfo.PercentCompleted);
            DriverInstallResponse.OverallProgress.CurrentItemStatus = downloadResponse.DriverInstallInfo.CurrentStage.ToString();
            DriverInstallResponse.OverallProgress.CurrentItemName = downloadResponse.DriverInstallInfo.ProgressItemName;
            DriverInstallResponse.OverallProgress.PercentCompleted = Convert.ToInt32(downloadResponse.DriverInstallInfo.PercentCompleted);

            DriverInstallResponse.OverallProgress.CurrentItemNumber = downloadResponse.DriverInstallInfo.CurrentItemNumber;
            DriverInstallResponse.OverallProgress.TotalItemNumber = downloadResponse.DriverInstallInfo.TotalItemNumber;
            DriverInstallResponse.OverallProgress.CurrentItemSize = downloadResponse.DriverInstallInfo.CurrentItemSize;
            DriverInstallResponse.OverallProgress.TotalItemSize = downloadResponse.DriverInstallInfo.TotalItemSize;
            DriverInstallResponse.OverallProgress.OverallErrorStatus = downloadResponse.DriverInstallInfo.OverallErrorStatus;
        }

        /// <summary>
        /// Creates error response
        /// </summary>
        /// <param name="message"></param>
        /// <param name="DriverInstallResponse"></param>
        private void errorResponse(MessageResponse message, ref  EsupportDriverServiceResponse DriverInstallResponse)
        {
            Logger.Info("Creating Error Response.");
            // Error numbers that do not parse fall back to InvalidOperation, e.g. a non-numeric
            // text that names no member; Enum.TryParse still accepts any numeric string, even one
            // that matches no defined member.
            if (!Enum.TryParse(message.ErrorDetails.ErrorNumber, out EDriverUpdateErrorCode errorCode))
            {
                errorCode = EDriverUpdateErrorCode.InvalidOperation;
            }
            // The payload is cast again only to pass its OperationCategory into the error
            // response.
            var response = (DriverUpdateProgressResponse)message.ResponseData;
            ProcessRequestUtility.CreateErrorResponse(errorCode, ref DriverInstallResponse, response.OperationCategory, message.ErrorDetails.Description);
        }
    }
}
