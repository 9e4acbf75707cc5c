/*
 * Exercises the plug-in's driver jobs through TestAgent.Methods.CallServiceMethod, and the status
 * methods also over HTTP through the listener that TestAgent.StartListener starts. xUnit builds a
 * new DriverJobTests for each test, so the field initializers snapshot the driver data at that
 * test's start, and Dispose puts it back once the driver manager has gone idle. The helpers build
 * on one another: Call picks the service and adds the session arguments, Until polls any call for
 * up to 20 s, and HttpUntilFinal and ScanToEnd use Until to wait for a job's final answer.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Xunit;

namespace Esupport.Tests
{
    /// <summary>
    /// The driver jobs (scan, scan status, cancel, install, install status, device drivers,
    /// installed drivers, restart) through the stand-in driver manager. Each test, passed or failed,
    /// leaves the driver manager idle, no driver state and the driver data as it found them.
    /// Operations that a test must catch in their middle take a second or more a step, so a busy
    /// machine still catches them there; a cancel ends them at once.
    /// </summary>
    public sealed class DriverJobTests : IDisposable
    {
        /// <summary>
        /// Two drivers that the scan reports as updates; their fileUniqueId values are what
        /// FileProgress lists during an install.
        /// </summary>
        private const string NewDriversArgs = "[{\"driverId\":\"RN7Y1\",\"fileUniqueId\":\"f-RN7Y1\"},{\"driverId\":\"K3P9D\",\"fileUniqueId\":\"f-K3P9D\"}]";
        /// <summary>
        /// One client is shared by all tests; the 30 s timeout makes a listener that never answers
        /// fail the test instead of blocking it.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// ToList copies each list, so the saved copy keeps its test-start contents even if the
        /// plug-in changes the live list in place.
        /// </summary>
        private readonly List<DriverScan> driverScans = TestAgent.Data.DriverScans.ToList();
        private readonly List<DriverScanDetails> lastScanDrivers = TestAgent.Data.LastScanDrivers.ToList();
        private readonly List<string> installedDriverIds = TestAgent.Data.InstalledDriverIds.ToList();
        private readonly double driverOperationSeconds = TestAgent.Data.DriverOperationSeconds;

        public void Dispose()
        {
            // What still runs is cancelled; what a failed test left is cleared as the plug-in clears
            // it at a job's end, so one failure stays one failure.
            DriverManager.CancelAsync(new RequestDetails { RequestId = "test-end", ScanSource = EScanSource.User }, "t1").Wait();
            // Until asserts, so a driver manager still busy after 20 s makes Dispose throw and the
            // test fail.
            Until(DriverManagerIdle, idle => idle);
            // The plug-in gets 5 s to remove its own scan and install states; only states still
            // present after that are cleared by hand through the event processor.
            if (!SpinWait.SpinUntil(() => !DataStoreStates().Any(s => s.OperationType is EOperationType.DriverScan or EOperationType.DriverInstall), TimeSpan.FromSeconds(5)))
            {
                var events = UnityResolver.ServiceProvider.GetService<IEsupportDriverEventProcessor>();
                events.ClearAllData(null, EApiMessageId.DriverScan);
                events.ClearAllData(null, EApiMessageId.DriverInstall);
            }
            TestAgent.Data.DriverScans = driverScans;
            TestAgent.Data.LastScanDrivers = lastScanDrivers;
            TestAgent.Data.InstalledDriverIds = installedDriverIds;
            TestAgent.Data.DriverOperationSeconds = driverOperationSeconds;
            // UserIsAdmin is reset to null rather than to a saved value, which undoes
            // ANonAdminUserGetsTheAdminCheckError.
            TestAgent.Data.UserIsAdmin = null;
        }

        [Fact]
        public void RunDriverScanGivesAJobIdWhoseStatusOverHttpShowsProgressThenTheFoundUpdates()
        {
            // The base URL ends with a slash; the job id is appended once the scan has started.
            string url = TestAgent.StartListener() + "clientservice/getdriverscanstatus?s_id=t1&JobId=";
            TestAgent.Data.DriverOperationSeconds = 5; // time for answers over HTTP between the steps
            EsupportDriverServiceResponse started = Call("rundriverscan");
            Assert.True(started.success);
            Assert.False(string.IsNullOrEmpty(started.JobId));
            Assert.Contains(DataStoreStates(), s => s.OperationType == EOperationType.DriverScan);

            // Polls until an answer is final and comes from the DRIVER_SCAN branch, keeping every
            // answer so the progress can be checked afterwards.
            List<JsonElement> answers = HttpUntilFinal(url + started.JobId, a => a.GetProperty("ICsource").GetString() == DriverScanSource);

            JsonElement final = answers[^1];
            Assert.True(final.GetProperty("success").GetBoolean());
            // At least one answer must show the Scan stage before the end; the 5 s step makes this
            // likely even on a slow machine.
            Assert.Contains(answers, a => !a.GetProperty("FinalResponse").GetBoolean() && a.GetProperty("CurrentStage").GetString() == "Scan");
            Assert.Equal(new[] { "RN7Y1", "K3P9D", "B1OS7" }, final.GetProperty("data").GetProperty("Updates").EnumerateArray().Select(u => u.GetProperty("DriverId").GetString()));
            Assert.Equal(TestAgent.Data.DeviceDetails.ServiceTag, final.GetProperty("data").GetProperty("ServiceTag").GetString());
            // The scan's state is gone once its final answer has been given.
            Assert.DoesNotContain(DataStoreStates(), s => s.OperationType == EOperationType.DriverScan);
            // The operation log is one JSON file per service tag and UTC day, under the common
            // application data folder.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SupportAssist", "Agent", "logs", "ESupport",
                $"{TestAgent.Data.DeviceDetails.ServiceTag}_ESupport_{DateTime.UtcNow:yyyyMMdd}.json");
            // The answer is sent before its record is written.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllText(log).Contains("\"SessionId\":\"t1\",\"OperationName\":\"getdriverscanstatus\""), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void CancelDriverScanEndsTheRunningScanAndClearsItsState()
        {
            EsupportDriverServiceResponse started = Call("rundriverscan");

            // The cancel comes right after the start, with the default step length, and must end
            // the job at once: the manager is idle when the call returns and no scan record has
            // been added.
            EsupportDriverServiceResponse cancelled = Call("canceldriverscan", ("JobId", started.JobId));

            Assert.True(cancelled.success);
            Assert.True(cancelled.FinalResponse);
            Assert.True(DriverManagerIdle());
            Assert.Equal(driverScans.Count, TestAgent.Data.DriverScans.Count);
            Assert.DoesNotContain(DataStoreStates(), s => s.OperationType == EOperationType.DriverScan);
        }

        [Fact]
        public void GetDeviceDriversAnswersTheLastScansUpdates()
        {
            // A finished scan is needed first, because getdevicedrivers answers the last scan's
            // updates.
            ScanToEnd(Call("rundriverscan").JobId);

            EsupportDriverServiceResponse response = Call("getdevicedrivers");

            Assert.True(response.success);
            var updates = Assert.IsType<ProductDeviceUpdates>(response.data);
            Assert.Equal(new[] { "RN7Y1", "K3P9D", "B1OS7" }, updates.Updates.Select(u => u.DriverId));
            Assert.Equal("User", response.ScanSource);
        }

        [Fact]
        public void GetInstalledDriverDetailsAnswersTheInstalledDriverIds()
        {
            EsupportDriverServiceResponse response = Call("getinstalleddriverdetails");

            Assert.True(response.success);
            var updates = Assert.IsType<ProductDeviceUpdates>(response.data);
            // No install runs in this test, so only the installed id from the machine data is
            // listed.
            Assert.Equal(new[] { "X9Z2A" }, updates.InstalledUpdates.Select(u => u.DriverId));
        }

        [Fact]
        public void DownloadAndAutoInstallInstallsTheChosenDriversWithProgressPerFileOverHttp()
        {
            ScanToEnd(Call("rundriverscan").JobId);
            string url = TestAgent.StartListener() + "downloadservice/dlmcommand?s_id=t1";
            TestAgent.Data.DriverOperationSeconds = 5; // time for answers over HTTP between the steps

            // The arguments take the form a web page sends: the drivers as a JSON array string,
            // plus a locale.
            EsupportDriverServiceResponse started = Call("downloadandautoinstall", ("args", NewDriversArgs), ("locale", "en-US"));
            Assert.True(started.success);

            List<JsonElement> answers = HttpUntilFinal(url);

            // The progress sample is the first answer that is not final and carries an object as
            // data.
            JsonElement progress = answers.First(a => !a.GetProperty("FinalResponse").GetBoolean() && a.GetProperty("data").ValueKind == JsonValueKind.Object).GetProperty("data");
            // Which step that sample catches depends on timing, so the pattern accepts 1-2 or 2-2;
            // the final answer must read 2-2.
            Assert.Matches("^[12]-2$", progress.GetProperty("InstallationStatus").GetString());
            Assert.Equal(new[] { "f-RN7Y1", "f-K3P9D" }, progress.GetProperty("FileProgress").EnumerateArray().Select(f => f.GetProperty("FileUniqueId").GetString()));
            JsonElement final = answers[^1].GetProperty("data");
            Assert.Equal("2-2", final.GetProperty("InstallationStatus").GetString());
            Assert.Equal("0", final.GetProperty("CancelledFilesCount").GetString());
            Assert.All(final.GetProperty("FileProgress").EnumerateArray(), f => Assert.Equal((int)EDriverInstallationStatus.Success, f.GetProperty("Status").GetInt32()));
            var installed = Assert.IsType<ProductDeviceUpdates>(Call("getinstalleddriverdetails").data);
            // The new ids follow the existing X9Z2A, in the order the arguments gave them.
            Assert.Equal(new[] { "X9Z2A", "RN7Y1", "K3P9D" }, installed.InstalledUpdates.Select(u => u.DriverId));
        }

        [Fact]
        public void DlmCommandCancelStopsTheInstall()
        {
            ScanToEnd(Call("rundriverscan").JobId);
            TestAgent.Data.DriverOperationSeconds = 10; // the cancel comes while the first file downloads
            Call("downloadandautoinstall", ("args", NewDriversArgs));
            // Waits until the install reports data, so the cancel below reaches an install that
            // has already started.
            Until(() => Call("dlmcommand"), r => r.data != null);

            EsupportDriverServiceResponse cancelled = Call("dlmcommand", ("action", "cancel"));

            Assert.True(cancelled.FinalResponse);
            var dlm = Assert.IsType<DlmResponse>(cancelled.data);
            // Both files count as cancelled, and none is added to the installed ids.
            Assert.Equal("2", dlm.CancelledFilesCount);
            Assert.All(dlm.FileProgress, f => Assert.Equal(EDriverInstallationStatus.Cancelled, f.Status));
            Assert.Equal(installedDriverIds, TestAgent.Data.InstalledDriverIds);
        }

        [Fact]
        public void RestartSystemAsksTheLauncherToRunTheRestartCommand()
        {
            TextWriter standardError = Console.Error;
            var log = new StringWriter();
            EsupportDriverServiceResponse response;
            try
            {
                // The launcher writes the command it would start to standard error, so that stream
                // is captured here and restored in finally even if the call throws.
                Console.SetError(log);
                response = Call("restartsystem");
            }
            finally
            {
                Console.SetError(standardError);
            }

            Assert.True(response.success);
            // The restart command is the ShutDown program in the system directory with -r; it is
            // only logged, not run.
            Assert.Contains($"StartProcess (not run here): {Path.Combine(Environment.SystemDirectory, "ShutDown")} -r", log.ToString());
        }

        [Fact]
        public void AScanAndAnInstallRefuseEachOther()
        {
            string scanJob = Call("rundriverscan").JobId;
            // While the scan runs, an install is refused with the scan-in-progress code and the
            // running operation's name.
            EsupportDriverServiceResponse install = Call("downloadandautoinstall", ("args", NewDriversArgs));
            Assert.False(install.success);
            Assert.Equal("SVC_ANOTHER_SCAN_INPROGRESS", install.Exception.Code);
            Assert.Equal("Scan", install.OperationName);
            ScanToEnd(scanJob);

            Call("downloadandautoinstall", ("args", NewDriversArgs));
            // The reverse also holds: a scan requested during the install is refused and gets no
            // job id.
            EsupportDriverServiceResponse scan = Call("rundriverscan");
            Assert.False(scan.success);
            Assert.Equal("SVC_ANOTHER_INSTALL_INPROGRESS", scan.Exception.Code);
            Assert.Null(scan.JobId);
            // Waits for the install's final answer, so the install ends on its own before Dispose
            // runs.
            Until(() => Call("dlmcommand"), r => r.FinalResponse);
        }

        [Fact]
        public void DownloadAndAutoInstallOfDriversNotInTheLastScanGivesDriverDetailsNotAvailable()
        {
            ScanToEnd(Call("rundriverscan").JobId);

            // X9Z2A is an installed driver, not one of the last scan's updates, so the install
            // finds no details and leaves the manager idle.
            EsupportDriverServiceResponse response = Call("downloadandautoinstall", ("args", "[{\"driverId\":\"X9Z2A\",\"fileUniqueId\":\"f-X9Z2A\"}]"));

            Assert.False(response.success);
            Assert.Equal("Driver details is null.So not proceeding further", response.Exception.Message);
            Assert.True(DriverManagerIdle());
        }

        [Fact]
        public void AScanTimeOutGivesTheTimeOutErrorAndTheDriverManagersErrorReachesTheNextScan()
        {
            TestAgent.Data.DriverOperationSeconds = 5; // the old scan still runs when the next one is asked
            string jobId = Call("rundriverscan").JobId;

            // Forcing the tracker's time-out ends the status call's wait, but the scan keeps
            // running in the driver manager.
            Tracker.TimeOut(EMessageTrackerkey.SupportAssistProgress);
            EsupportDriverServiceResponse timedOut = Call("getdriverscanstatus", ("JobId", jobId));
            Assert.False(timedOut.success);
            Assert.Equal("Time out occurred before scan finishes!", timedOut.Exception.Message);

            // ScanToEnd still reaches a final DRIVER_SCAN answer for the refused job, and that
            // answer carries the driver manager's refusal.
            EsupportDriverServiceResponse refused = ScanToEnd(Call("rundriverscan").JobId);
            Assert.False(refused.success);
            Assert.Equal("SVC_ANOTHER_SCAN_INPROGRESS", refused.Exception.Code);
        }

        [Fact]
        public void AnInstallTimeOutMarksEveryFileTimedOut()
        {
            ScanToEnd(Call("rundriverscan").JobId);
            TestAgent.Data.DriverOperationSeconds = 10; // the time-out comes while the install runs
            Call("downloadandautoinstall", ("args", NewDriversArgs));
            Until(() => Call("dlmcommand"), r => r.data != null);

            // The same forced time-out during an install makes the next dlmcommand answer final.
            Tracker.TimeOut(EMessageTrackerkey.SupportAssistProgress);
            EsupportDriverServiceResponse timedOut = Call("dlmcommand");

            Assert.True(timedOut.FinalResponse);
            // Here data comes back as a JSON string of the DlmResponse, unlike the cancel case,
            // where data is the object itself.
            var dlm = JsonSerializer.Deserialize<DlmResponse>(Assert.IsType<string>(timedOut.data));
            Assert.Equal(2, dlm.FileProgress.Count);
            Assert.All(dlm.FileProgress, f => Assert.Equal(EDriverInstallationStatus.Timeout, f.Status));
        }

        [Fact]
        public void ANonAdminUserGetsTheAdminCheckError()
        {
            TestAgent.Data.UserIsAdmin = false;

            // With the user not an admin, both read methods fail with AdminCheckFailed, and a scan
            // fails without a job id.
            Assert.Equal("AdminCheckFailed", Call("getdevicedrivers").Exception.Code);
            Assert.Equal("AdminCheckFailed", Call("getinstalleddriverdetails").Exception.Code);
            EsupportDriverServiceResponse scan = Call("rundriverscan");
            Assert.False(scan.success);
            Assert.Null(scan.JobId);
        }

        private static readonly string DriverScanSource = ICSource.DRIVER_SCAN.ToString();

        private static IDriverManager DriverManager => (IDriverManager)TestAgent.Agent.GetInternalPlugin(typeof(IDriverManager));

        /// <summary>
        /// Idle means the manager reports no current progress; Result blocks until the asynchronous
        /// call ends.
        /// </summary>
        private static bool DriverManagerIdle() => DriverManager.GetCurrentDriverProgressAsync().Result == null;

        /// <summary>
        /// Cast to the concrete tracker because the time-out tests use its TimeOut method.
        /// </summary>
        private static MessageTracker Tracker => (MessageTracker)UnityResolver.ServiceProvider.GetService<IMessageTracker>();

        private static List<StateInfo> DataStoreStates() => TestAgent.Agent.DataStore.GetCurrentAppStateAsync().Result;

        /// <summary>Calls until the answer is done (at most 20 s) and returns the last answer.</summary>
        private static T Until<T>(Func<T> call, Func<T, bool> done)
        {
            // The call runs at least once and then every 50 ms until it is done or the 20 s
            // deadline passes. The final assertion fails the test on a not-done answer, so a call
            // that never finishes costs about 20 s.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            T answer = call();
            while (!done(answer) && DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
                answer = call();
            }
            Assert.True(done(answer));
            return answer;
        }

        /// <summary>Calls a driver job as ClientServiceHandler does, with the arguments a web page sends.</summary>
        private static EsupportDriverServiceResponse Call(string method, params (string Key, string Value)[] arguments)
        {
            // The session id is given both as s_id and as sessionId, just as the handler's
            // argument dictionary holds the query's s_id and then adds sessionId; a caller's
            // argument with the same key replaces either one.
            var args = new Dictionary<string, string> { ["s_id"] = "t1", ["sessionId"] = "t1" };
            foreach (var (key, value) in arguments)
            {
                args[key] = value;
            }
            // Only the install methods belong to downloadservice; every other method is called on
            // clientservice.
            string service = method is "downloadandautoinstall" or "dlmcommand" ? "downloadservice" : "clientservice";
            return Assert.IsType<EsupportDriverServiceResponse>(TestAgent.Methods.CallServiceMethod(service, method, args));
        }

        /// <summary>Asks an unsigned method over HTTP until its final answer (FinalResponse, and final as the plug-in's final branch marks it); returns every answer.</summary>
        private static List<JsonElement> HttpUntilFinal(string url, Func<JsonElement, bool> finalBranch = null)
        {
            var answers = new List<JsonElement>();
            // Each answer is parsed and kept before the check, so the list ends with the final
            // answer. Result blocks, and an HTTP failure or timeout throws out of the test.
            Until(() => { answers.Add(JsonDocument.Parse(Http.GetStringAsync(url).Result).RootElement); return answers[^1]; }, a => a.GetProperty("FinalResponse").GetBoolean() && (finalBranch == null || finalBranch(a)));
            return answers;
        }

        /// <summary>
        /// Asks the scan status until the plug-in's final answer, which it returns. An answer can
        /// show FinalResponse before that: the scan may end while the method answers its live
        /// response; the final branch marks its answer DRIVER_SCAN.
        /// </summary>
        private static EsupportDriverServiceResponse ScanToEnd(string jobId) => Until(() => Call("getdriverscanstatus", ("JobId", jobId)), r => r.FinalResponse && r.ICsource == DriverScanSource);
    }
}
