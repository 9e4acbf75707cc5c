using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
	/// <summary>
	/// Holds the status codes and messages reported to web request callers. Callers compare these
	/// strings exactly, so changing any value changes what they receive.
	/// </summary>
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
    /// <summary>
    /// Static class to handle responses and response methods.
    /// </summary>
    public static class ResponseMethods
    {

        /// <summary>
        /// Shared by every call, since the class is static.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ResponseMethods));

        /// <summary>
        /// Gets AdminCheckFailed text
        /// </summary>
        public static string AdminCheckFailed
        {
            get
            {
                // nameof gives the literal text "AdminCheckFailed", so renaming this property also
                // changes the value sent to callers.
                return nameof(AdminCheckFailed);
            }
        }

        /// <summary>
        /// Gets ServiceBusy text
        /// </summary>
        public static string ServiceBusy
        {
            get
            {
                // Short code for a busy service. It is distinct from ShortBusy, which returns
                // "SHORT_BUSY".
                return "SVCBUSY";
            }
        }

        /// <summary>
        /// Gets ServiceBlocked text
        /// </summary>
        public static string ServiceBlocked
        {
            get
            {
                // Short code for a blocked service. It is distinct from ServiceChainBlocked, which
                // returns "SVC_CHAIN_BLOCKED".
                return "SVCBLKD";
            }
        }

        /// <summary>
        /// Gets Invalid_Operation_Exception
        /// </summary>
        public static string InvalidOperation
        {
            get
            {
                // Unlike most codes here, this value has no "SVC" prefix and mixes upper and lower
                // case.
                return "Invalid_Operation_Exception";
            }
        }

        /// <summary>
        /// Gets short busy
        /// </summary>
        public static string ShortBusy
        {
            get
            {
                return "SHORT_BUSY";
            }
        }

        /// <summary>
        /// Gets Reboot pending
        /// </summary>
        public static string RebootPending
        {
            get
            {
                return "SVC_REBOOT_PENDING";
            }
        }

        /// <summary>
        /// Gets Service unavailable
        /// </summary>
        public static string ServiceUnavailable
        {
            get
            {
                // This value uses mixed case, so a caller comparing it case-sensitively must match
                // it exactly.
                return "Service_Unavailable";
            }
        }

        /// <summary>
        /// Gets install driver running exception message
        /// </summary>
        public static string AnotherDriverInstallRunning
        {
            get
            {
                // Used for the install case. The scan case has its own code in
                // AnotherDriverScanRunning, although both map to the same
                // OperationInProgressException message.
                return "SVC_ANOTHER_INSTALL_INPROGRESS";
            }
        }

        /// <summary>
        /// Gets scan driver running exception message
        /// </summary>
        public static string AnotherDriverScanRunning
        {
            get
            {
                return "SVC_ANOTHER_SCAN_INPROGRESS";
            }
        }

        /// <summary>
        /// Gets Service is restarting!
        /// </summary>
        public static string ServiceRestart
        {
            get
            {
                return "SVC_RESTART";
            }
        }

        /// <summary>
        /// Gets time out message string
        /// </summary>
        public static string TimeOut
        {
            get
            {
                // This value uses mixed case, unlike most other "SVC_" codes.
                return "SVC_Timeout";
            }
        }

        /// <summary>
        /// Gets Restart Required message string
        /// </summary>
        public static string RestartRequired
        {
            get
            {
                // This value has no "SVC" prefix. It is separate from RebootPending
                // ("SVC_REBOOT_PENDING").
                return "Restart_Required";
            }
        }

        /// <summary>
        /// Gets Chained Block message string
        /// </summary>
        public static string ServiceChainBlocked
        {
            get
            {
                return "SVC_CHAIN_BLOCKED";
            }
        }

        /// <summary>
        /// Gets the Self Update message string
        /// </summary>
        public static string SelfUpdate
        {
            get
            {
                return "SVC_SELF_UPDATE";
            }
        }

        /// <summary>
        /// Gets the oobe message string
        /// </summary>
        public static string ServiceOOBE
        {
            get
            {
                return "SVC_OOBE";
            }
        }

        /// <summary>
        /// Gets the Quite message string
        /// </summary>
        public static string ServiceQuitePeriod
        {
            get
            {
                // The spelling "QUITE" is part of the value itself. Correcting it would change
                // what callers receive.
                return "SVC_QUITE_PERIOD";
            }
        }

        /// <summary>
        /// Gets the Self update Reboot Notification message string
        /// </summary>
        public static string SelfUpdateRestartPending
        {
            get
            {
                // The four self-update notifications below share the "SVC_SELF_UPDATE" prefix.
                // Each one is a separate value and none contains another.
                return "SVC_SELF_UPDATE_RESTARTPENDING";
            }
        }

        /// <summary>
        /// Gets the Self update Stopping Notification message string
        /// </summary>
        public static string SelfUpdateStopping
        {
            get
            {
                return "SVC_SELF_UPDATE_STOPPING";
            }
        }

        /// <summary>
        /// Gets the Self update Stopped Notification message string
        /// </summary>
        public static string SelfUpdateStopped
        {
            get
            {
                return "SVC_SELF_UPDATE_STOPPED";
            }
        }

        /// <summary>
        /// Gets the Self update Restart Notification message string
        /// </summary>
        public static string SelfUpdateRestarting
        {
            get
            {
                return "SVC_SELF_UPDATE_RESTARTING";
            }
        }

        /// <summary>
        /// Gets the Stopping Notification message string
        /// </summary>
        public static string ServiceStopping
        {
            get
            {
                return "SVC_STOPPING";
            }
        }

        /// <summary>
        /// Gets the System Shutdown Notification message string
        /// </summary>
        public static string ServiceShutdown
        {
            get
            {
                return "SVC_SHUTDOWN";
            }
        }

        /// <summary>
        /// Gets the System ShuttingDown Notification message string
        /// </summary>
        public static string ServiceShuttingDown
        {
            get
            {
                return "SVC_SHUTTINGDOWN";
            }
        }

        /// <summary>
        /// Gets the Install Driver Not Applicable message string
        /// </summary>
        public static string InstallNotApplicable
        {
            get
            {
                return "INSTALL_NOTAPPLICABLE";
            }
        }

        /// <summary>
        /// Used to pass scan failed message correctly.
        /// </summary>
        public class ScanFailureException
        {
            /// <summary>
            /// Message property returns scan failourem message
            /// </summary>
            public string Message { get; protected set; } = "Scan failed!";
        }

        /// <summary>
        /// Used to pass Non Admin user is not allowed to perform this operation
        /// </summary>
        public class AdminCheckFailureException
        {
            /// <summary>
            /// Message property returns AdminCheckFailure message
            /// </summary>
            public string Message { get; protected set; } = "Non Admin user is not allowed to perform this operation";
        }

        /// <summary>
        /// Used to pass service restart message correctly.
        /// </summary>
        public class ServiceRestartException
        {
            /// <summary>
            /// Message property returns service is restarting
            /// </summary>
            public string Message { get; protected set; } = "Service is restarting!";
        }

        /// <summary>
        /// Used to pass system restart message correctly.
        /// </summary>
        public class SystemRestartException
        {
            /// <summary>
            /// Message property returns system restart required
            /// </summary>
            public string Message { get; protected set; } = "System restart required!";
        }

        /// <summary>
        /// Used to pass service reboot required message correctly.
        /// </summary>
        public class ServiceRebootException
        {
            /// <summary>
            /// Message property returns service reboot required
            /// </summary>
            public string Message { get; protected set; } = "Service requires reboot!";
        }

        /// <summary>
        /// Used to pass service busy message correctly.
        /// </summary>
        public class ShortBusyException
        {
            /// <summary>
            /// Message property returns service is busy message
            /// </summary>
            public string Message { get; protected set; } = "Service is busy!";
        }

        /// <summary>
        /// Used to pass service unavailable message correctly.
        /// </summary>
        public class ServiceUnavailableException
        {
            /// <summary>
            /// Message property returns service is unavailable message
            /// </summary>
            public string Message { get; protected set; } = "Service is unavailable!";
        }

        /// <summary>
        /// Used to pass service another install/scan operation progress message correctly.
        /// </summary>
        public class OperationInProgressException
        {
            /// <summary>
            /// Message property returns another operation in progress message
            /// </summary>
            public string Message { get; protected set; } = "Another operation is in progress!";
        }

        /// <summary>
        /// Used to pass service chaind blocked operation progress message correctly.
        /// </summary>
        public class ChainedBlockedException
        {
            /// <summary>
            /// Message property returns chain blocked text.
            /// </summary>
            public string Message { get; protected set; } = "Apply pending updates is in progress!";
        }

        /// <summary>
        /// Used to pass service self update in progress operation progress message correctly.
        /// </summary>
        public class SelfUpdateBlockedException
        {
            /// <summary>
            /// Message property returns self update blocked text.
            /// </summary>
            public string Message { get; protected set; } = "Self update is in progress!";
        }

        /// <summary>
        /// Used to pass service oobe in operation progress message correctly.
        /// </summary>
        public class OobeException
        {
            /// <summary>
            /// Message property returns oobe progress test.
            /// </summary>
            public string Message { get; protected set; } = "OOBE is in progress!";
        }

        /// <summary>
        /// Used to pass service  quite period post oobe in operation progress message correctly.
        /// </summary>
        public class QuitePeriodPostOobeException
        {
            /// <summary>
            /// Message property returns quite period post oobe progress test.
            /// </summary>
            public string Message { get; protected set; } = "Quite period is pending post OOBE!";
        }

        /// <summary>
        /// Used to pass service driver install not applicable.
        /// </summary>
        public class InstallNotApplicableException
        {
            /// <summary>
            /// Message property returns Driver update no longer applicable test.
            /// </summary>
            public string Message { get; protected set; } = "Driver Update No longer Applicable!";
        }

        /// <summary>
        /// Fills in the existing Exception object of the response in place rather than replacing
        /// it, so serviceResponse.Exception must already be non-null. The exception must not be
        /// null either. The code is always ServiceMethodCallFailed, whatever the type of the
        /// exception.
        /// </summary>
        public static void SetResponseException(ESupportServiceResponse serviceResponse, Exception ex, bool isTriggeredBySA = false)
        {
            // The full type name, for example "System.InvalidOperationException", is what callers
            // see as the type.
            serviceResponse.Exception.Type = ex.GetType().ToString();
            // This resolves to "SVCMTDFLD".
            serviceResponse.Exception.Code = ServiceErrorResponse.ServiceMethodCallFailed;
            serviceResponse.Exception.Message = ex.Message;
            // Logs the values after they are assigned, so the log matches exactly what the
            // response carries.
            Logger.Error($"An Exception occurred while executing SetResponse with ServiceResponseException type" +
                    $" {serviceResponse.Exception.Type}, code {serviceResponse.Exception.Code}, message {serviceResponse.Exception.Message}");
        }
    }
}
