/*
 * Starts the installer executable in its esupport mode. InstallOrUpdateSupportAssist first looks
 * for a running installer process by name and starts a new one only when none is found.
 * UpgradeSupportAssistClient starts it without that check. Both go through TriggerInstaller, which
 * reads the install folder from the agent's central data store, builds the installer path and
 * checks the file's certificate. Only after that check passes does it start the process, without
 * waiting for it to finish. Failures are logged and reported as false rather than thrown.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities.Contracts;

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    [ExcludeFromCodeCoverage]
    public static class InstallationUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(InstallationUtility));
        /// <summary>
        /// Resolved once, when the class is first used, during static initialization.
        /// </summary>
        private static IPluginResolver PluginResolver { get; set; } = (IPluginResolver)UnityResolver.ServiceProvider.GetService(typeof(IPluginResolver));
        public static IServiceWindowLauncher ServiceWindowLauncher { get; set; } = (IServiceWindowLauncher)UnityResolver.ServiceProvider.GetService(typeof(IServiceWindowLauncher));
        public static ILaunchProcessArguments LaunchProcessArguments { get; set; } = (ILaunchProcessArguments)UnityResolver.ServiceProvider.GetService(typeof(ILaunchProcessArguments));
        /// <summary>
        /// Looked up through the plugin resolver on every read. If the agent plugin does not
        /// provide ICentralDataStore, the cast yields null, and the catch in TriggerInstaller turns
        /// the resulting exception into false.
        /// </summary>
        public static ICentralDataStore DataAccess
        {
            get
            {
                return PluginResolver.GetInternalPlugin(AppConstants.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }
        public static bool UpgradeSupportAssistClient()
        {
            return TriggerInstaller();
        }

        public static bool InstallOrUpdateSupportAssist()
        {
            // Starts as true so that an installer that is already running counts as launched, and
            // no second one is started.
            bool isLaunched = true;
            try
            {
                Logger.Info("Full package is not installed completely.");

                Process[] installerProc = Process.GetProcessesByName(AppConstants.SupportAssistInstaller);
                if (installerProc is null || installerProc.Length == 0)
                {
                    Logger.Debug("Triggered installer process could not found");
                    isLaunched = TriggerInstaller();
                    Logger.Debug("Triggered finished");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred during InstallOrUpdateSupportAssist : " + e.Message);
                isLaunched = false;
            }
            return isLaunched;
        }

        private static bool TriggerInstaller()
        {
            bool isLaunched = false;
            try
            {
                // Blocks until the async lookup completes; a null result passes a null install
                // folder to the path builder.
                var installDetails = DataAccess.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                string installerFileName = FolderPath.GetExecutableFilePath(EFeaurePath.SA_Installer, installDetails?.InstallBinDir);
                string cmdArgs = "esupport";
                CertificateUtility utility = new CertificateUtility();
                // An installer whose certificate fails validation is never started, and false is
                // returned.
                if (utility.ValidateFileCertificate(installerFileName))
                {
                    Logger.Info("Launching Installer - Esupport Flow");

                    // The shared static LaunchProcessArguments object is overwritten here, so its
                    // values stay set after the call returns.
                    LaunchProcessArguments.ExePath = installerFileName;
                    // The argument string sent to the installer is " esupport", with a leading
                    // space.
                    LaunchProcessArguments.Arguments = string.Format(" {0}", cmdArgs);
                    // With WaitForExit false the launcher returns as soon as the process is
                    // started, and the result only says whether the launch succeeded.
                    LaunchProcessArguments.WaitForExit = false;
                    isLaunched = ServiceWindowLauncher.LaunchProcessAndReadStdOutput(LaunchProcessArguments, "");
                }
                else
                {
                    Logger.Error("Installer Certificate Validation Failed. Returning error as response");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred while Triggering the installer:" + ex.Message);
            }

            return isLaunched;

        }
    }
}
