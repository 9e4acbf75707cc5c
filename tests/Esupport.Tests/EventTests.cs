/*
 * Raises the plug-in's scheduled agent events (session change, upload collection and installer
 * event) on the shared TestAgent and checks what they leave behind: the HTTP listener's state, the
 * impersonated identity, new upload folders and the scheduler's entries. EnsureRegistered puts the
 * handlers on the shared agent at most once. RegisterOnNewAgent registers them on a separate Agent
 * instead, so that registrations that depend on settings can be checked without touching the
 * shared agent. UploadsOf compares the upload folder before and after a raise. Each test puts back
 * the shared data, flags and files it changes in a finally block.
 */
using System.Security.Principal;
using Microsoft.Extensions.DependencyInjection;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Plugin.Esupport.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.StandIn;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Esupport.Tests
{
    /// <summary>The agent events ExternalHandler subscribes to, raised by the stand-in agent.</summary>
    public class EventTests
    {
        /// <summary>
        /// These names are both what RaiseEvent is given and the keys of Scheduler.Entries that the
        /// tests look up.
        /// </summary>
        private const string SessionEvent = "EsupportSessionChanged", UploadEvent = "EsupportUploadCollection", InstallerEvent = "EsupportMSPInstallEvent";

        /// <summary>
        /// Resolved from UnityResolver's provider again on every access rather than cached.
        /// </summary>
        private static IEsupportInitialization Initialization => UnityResolver.ServiceProvider.GetService<IEsupportInitialization>();

        private static string ProgramData => TestAgent.Data.InstallDetails.ProgramDataDir;

        /// <summary>Registers the plug-in's events on the shared agent once, unless OnStartPlugin already did.</summary>
        private static void EnsureRegistered()
        {
            // The upload event's criteria stands for the whole registration: if it exists, the
            // handlers are taken as already registered. Result blocks on the async check.
            if (!TestAgent.Agent.Scheduler.IsScheduledCriteriaAvailableAsync(UploadEvent).Result)
            {
                UnityResolver.ServiceProvider.GetService<IExternalHandler>().ResgisterForEvents();
            }
        }

        /// <summary>Registers a new ExternalHandler's events on a second agent over the same data, so the shared agent keeps its handlers.</summary>
        private static Agent RegisterOnNewAgent()
        {
            _ = TestAgent.Agent;
            IAgent shared = AppConstants.Agent;
            var agent = new Agent(TestAgent.Data);
            // Registration goes to whatever AppConstants.Agent holds while ResgisterForEvents
            // runs, so this swap points it at the new agent.
            AppConstants.Agent = agent;
            try
            {
                new ExternalHandler(new PluginResolver(), Initialization).ResgisterForEvents();
            }
            finally
            {
                // Restored even if registration throws, so later tests still reach the shared
                // agent through AppConstants.Agent.
                AppConstants.Agent = shared;
            }
            return agent;
        }

        private static string WriteFile(params string[] path)
        {
            // WriteFile("logs", "ESupport", "esupport.log") gives
            // ProgramData/logs/ESupport/esupport.log.
            string file = Path.Combine(new[] { ProgramData }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "log");
            return file;
        }

        /// <summary>Raises the event and returns the upload folders it made.</summary>
        private static List<string> UploadsOf(string eventName)
        {
            Directory.CreateDirectory(TestAgent.Data.UploadFolder);
            // The snapshot makes only folders created by this raise count; folders left by earlier
            // tests are ignored.
            var before = Directory.GetDirectories(TestAgent.Data.UploadFolder).ToHashSet();
            // RaiseEvent returns false once an event has no entry (see the installer test), so
            // true here shows the event was registered.
            Assert.True(TestAgent.Agent.RaiseEvent(eventName));
            // Only folder names are returned, not full paths, so callers match them with
            // StartsWith.
            return Directory.GetDirectories(TestAgent.Data.UploadFolder).Where(d => !before.Contains(d)).Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// Exactly one new folder may start with "DebugLogs". Its sub-folder names are sorted
        /// ordinally, so "ESupport" sorts before "Entitlement" because 'S' is below 'n'.
        /// </summary>
        private static string[] DebugLogTypes(List<string> uploads) =>
            Directory.GetDirectories(Path.Combine(TestAgent.Data.UploadFolder, Assert.Single(uploads, u => u.StartsWith("DebugLogs")))).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();

        /// <summary>Runs the upload event with the log files in place and ClickFix scans at the given ages.</summary>
        private static List<string> UploadWithClickFixScans(double driverScanHoursAgo, double hardwareScanHoursAgo)
        {
            EnsureRegistered();
            string[] files = { WriteFile("logs", "ESupport", "esupport.log"), WriteFile("logs", "Entitlement", "entitlement.log"), WriteFile("logs", "ScanReport", "report.xml"), WriteFile("HardwareDiagnostics", "ClickFix", "result.xml") };
            // Both scans are marked ClickFix and dated the given number of hours back as Unix
            // timestamps.
            var driverScan = new DriverScan { ScanType = EScanSource.ClickFix, ModifiedTime = DateTime.Now.AddHours(-driverScanHoursAgo).ToUnixTimeStamp() };
            var hardwareScan = new HardwareDiagResult { ScanSource = EScanSource.ClickFix, ModifiedTime = DateTime.Now.AddHours(-hardwareScanHoursAgo).ToUnixTimeStamp() };
            lock (TestAgent.Data)
            {
                TestAgent.Data.DriverScans.Add(driverScan);
                TestAgent.Data.HardwareDiags.Add(hardwareScan);
            }
            try
            {
                return UploadsOf(UploadEvent);
            }
            finally
            {
                // Only these two instances and the four files are removed, even when the raise
                // fails, so later upload tests do not see them.
                lock (TestAgent.Data)
                {
                    TestAgent.Data.DriverScans.Remove(driverScan);
                    TestAgent.Data.HardwareDiags.Remove(hardwareScan);
                }
                Array.ForEach(files, File.Delete);
            }
        }

        [Fact]
        public void SessionChangeStartsTheListenerWhenItIsDown()
        {
            EnsureRegistered();
            // Saved so the finally block leaves the listener as it was found.
            bool wasRunning = Initialization.GetHttpListerRunningStatus();
            // With the listener stopped, only the session event can make it run again.
            TestAgent.Processor.StopEsupportServiceAsync().Wait();
            try
            {
                Assert.True(TestAgent.Agent.RaiseEvent(SessionEvent));

                // Starting may finish after RaiseEvent returns, so the status is polled for up to
                // 10 seconds.
                Assert.True(SpinWait.SpinUntil(Initialization.GetHttpListerRunningStatus, TimeSpan.FromSeconds(10)));
                Assert.Equal(new ServiceWindowLauncher().GetImpersonatedIdentity(true).User, AppConstants.UserSId);
            }
            finally
            {
                if (!wasRunning)
                {
                    TestAgent.Processor.StopEsupportServiceAsync().Wait();
                }
            }
        }

        [Fact]
        public void SessionChangeRestartsTheListenerForAnotherUser()
        {
            EnsureRegistered();
            bool wasRunning = Initialization.GetHttpListerRunningStatus();
            TestAgent.StartListener();
            // A new SID makes the session event see a user other than the one the listener runs
            // for.
            AppConstants.UserSId = new SecurityIdentifier("S-1-5-21-424242");
            try
            {
                Assert.True(TestAgent.Agent.RaiseEvent(SessionEvent));

                Assert.Equal(new ServiceWindowLauncher().GetImpersonatedIdentity(true).User, AppConstants.UserSId);
                Assert.True(SpinWait.SpinUntil(Initialization.GetHttpListerRunningStatus, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                if (!wasRunning)
                {
                    TestAgent.Processor.StopEsupportServiceAsync().Wait();
                }
            }
        }

        [Fact]
        public void UploadCollectionSendsTheLogsOfRecentClickFixScansAndTheClickFeed()
        {
            var uploads = UploadWithClickFixScans(driverScanHoursAgo: 1, hardwareScanHoursAgo: 1);

            // Both scans are 1 hour old, so all four log types go into the DebugLogs folder and a
            // ClickFeed folder is made.
            Assert.Equal(new[] { "ESupport", "Entitlement", "HwDiagnostics", "ScanReport" }, DebugLogTypes(uploads));
            Assert.Single(uploads, u => u.StartsWith("ClickFeed"));
            SchedulerConfiguration entry = TestAgent.Agent.Scheduler.Entries[UploadEvent];
            // 360 minutes is 6 hours, the same span as the scan age cutoff the next test checks.
            Assert.Equal(360, entry.TimeIntervalInMinutes);
            Assert.Equal(new[] { SecondaryTriggerCondition.ClientStartup }, entry.SecondaryTriggerConditions);
        }

        [Fact]
        public void UploadCollectionLeavesOutScansOlderThanSixHoursAndThenTheClickFeed()
        {
            // The driver scan is 7 hours old, past 6, so ScanReport and the ClickFeed are left
            // out. The 1-hour hardware scan still adds HwDiagnostics.
            var uploads = UploadWithClickFixScans(driverScanHoursAgo: 7, hardwareScanHoursAgo: 1);

            Assert.Equal(new[] { "ESupport", "Entitlement", "HwDiagnostics" }, DebugLogTypes(uploads));
            Assert.DoesNotContain(uploads, u => u.StartsWith("ClickFeed"));
        }

        [Fact]
        public void UploadCollectionWithAnEmptyEsupportLogFolderUploadsNothing()
        {
            EnsureRegistered();
            // The Esupport log folder exists but is empty; an entitlement log alone still makes no
            // upload folder.
            Directory.CreateDirectory(FolderPath.GetFolderPath(EFeaurePath.EsupportLogPath, ProgramData));
            string entitlement = WriteFile("logs", "Entitlement", "entitlement.log");
            try
            {
                Assert.Empty(UploadsOf(UploadEvent));
            }
            finally
            {
                File.Delete(entitlement);
            }
        }

        [Fact]
        public void InstallerEventUnregistersItselfAndUploadsTheCollectionWhenAsked()
        {
            EnsureRegistered();
            Assert.Equal(PrimaryTriggerCondition.ApplicationEvent, TestAgent.Agent.Scheduler.Entries[InstallerEvent].PrimaryTriggerCondition);
            // This flag asks the installer handler to upload the collection.
            AppConstants.IsUploadLogsNeeded = true;

            var uploads = UploadsOf(InstallerEvent);

            Assert.Single(uploads, u => u.StartsWith("Collection"));
            // After the raise the handler clears the flag, removes its own entry, and a second
            // raise finds nothing.
            Assert.False(AppConstants.IsUploadLogsNeeded);
            Assert.False(TestAgent.Agent.Scheduler.Entries.ContainsKey(InstallerEvent));
            Assert.False(TestAgent.Agent.RaiseEvent(InstallerEvent));
        }

        [Fact]
        public void SigningOnSkipsTheInstallerEvent()
        {
            string saved = TestAgent.Data.AppSettings["EnableCryptographicSigning"];
            TestAgent.Data.AppSettings["EnableCryptographicSigning"] = "true";
            Agent agent;
            try
            {
                // The setting is put back straight after registration, so the assertions below
                // rely on it being read only while registering.
                agent = RegisterOnNewAgent();
            }
            finally
            {
                TestAgent.Data.AppSettings["EnableCryptographicSigning"] = saved;
            }

            Assert.False(agent.Scheduler.Entries.ContainsKey(InstallerEvent));
            Assert.False(agent.RaiseEvent(InstallerEvent));
            // Only the installer entry is skipped; the session entry is still made.
            Assert.True(agent.Scheduler.Entries.ContainsKey(SessionEvent));
        }

        [Fact]
        public void LaterServiceStartsMakeNoSessionOrInstallerEntries()
        {
            // On a later service start only the upload entry is registered.
            TestAgent.Data.FirstServiceStart = false;
            Agent agent;
            try
            {
                agent = RegisterOnNewAgent();
            }
            finally
            {
                TestAgent.Data.FirstServiceStart = true;
            }

            Assert.False(agent.Scheduler.Entries.ContainsKey(SessionEvent));
            Assert.False(agent.Scheduler.Entries.ContainsKey(InstallerEvent));
            Assert.True(agent.Scheduler.Entries.ContainsKey(UploadEvent));
        }
    }
}
