/*
 * Drives the diagnosticsservice methods through TestAgent.Methods.CallServiceMethod as the web
 * page would: jobs are started with getdevicelist or rundiagnostics, polled through the status
 * methods until the plug-in forgets them, and also read for history or cancelled. Call adds the
 * session id and checks the response type. Poll keeps calling until IsJobIdValid is false, then
 * waits until the sub-agent's begun and ended counters, fed by the static progress subscription,
 * match. ListDevices makes sure an enumeration is cached before a diagnostics run. Tests that
 * change TestAgent.Data (step time, TPM, policy, loaded flag) put it back in finally blocks.
 */
using System.Reflection;
using System.Text.Json;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Handler;
using Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags;
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using Torritix.SupportAssist.Client.Plugin.Esupport.Interface;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware;
using Torritix.SupportAssist.Client.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Esupport.Tests
{
    /// <summary>
    /// The hardware diagnostics jobs (diagnosticsservice): device list, diagnostics, history and
    /// cancel, through the stand-in hardware diagnostics sub-agent. Each test ends its own jobs, as
    /// the web page does, and the sub-agent's work for them, so the next one starts clean.
    /// </summary>
    public class HardwareJobTests
    {
        /// <summary>
        /// The stage name a status answer carries in CurrentStage once the job has its final
        /// result.
        /// </summary>
        private const string Result = nameof(DiagnosticScanStage.Result);

        /// <summary>
        /// The sub-agent's enumerations and test runs begun and ended, from its progress messages
        /// (0 begins one, 100 ends it). The plug-in replays each device list and diagnostics
        /// request on the job's first status poll, so the sub-agent may still work after the
        /// job's final answer.
        /// </summary>
        private static int workBegun, workEnded;

        /// <summary>
        /// The static constructor subscribes once for the whole class, so the counters keep growing
        /// across tests and Poll compares them against a snapshot.
        /// </summary>
        static HardwareJobTests() =>
            ((IHardwareDiagnostics)TestAgent.Agent.GetExternalPlugin(typeof(IHardwareDiagnostics), EServiceType.HardwareDiags)).OnProgressChanged += (_, message) =>
            {
                // Only messages with ResponseData at 0 or 100 are counted; other progress values
                // such as 40 are ignored. Interlocked is used because the event can fire on other
                // threads.
                if (message.ResponseData != null && message.Progress == 0)
                {
                    Interlocked.Increment(ref workBegun);
                }
                else if (message.ResponseData != null && message.Progress == 100)
                {
                    Interlocked.Increment(ref workEnded);
                }
            };

        [Fact]
        public void GetDeviceListEnumeratesOnceAndAgainOnlyWhenForced()
        {
            ListDevices();
            List<Device> devices = TestAgent.Data.Hardware.Devices;
            // The JSON round trip makes a separate copy, so renaming a device leaves the saved
            // list untouched for the finally block.
            TestAgent.Data.Hardware.Devices = JsonSerializer.Deserialize<List<Device>>(JsonSerializer.Serialize(devices));
            // This is the mem0 entry, which reads "DIMM A" before the rename, as the assertions
            // below show.
            TestAgent.Data.Hardware.Devices[0].Devices[0].Name = "DIMM B";
            try
            {
                // Without force the plug-in answers from the cached enumeration, so the poll below
                // still shows "DIMM A" although the data now says "DIMM B".
                EsupportDiagsServiceResponse started = Call("getdevicelist", ("locale", "en-US"));
                var data = Assert.IsType<DeviceListResponse>(started.data);
                Assert.True(data.StartDeviceList);
                Assert.Equal("DIMM A", DeviceOf(Poll("getdeviceliststatus", data.JobId).Last(), "mem0").Name);

                // A forced device list enumerates again and reads the renamed device.
                Assert.Equal("DIMM B", DeviceOf(ListDevices(force: true), "mem0").Name);
            }
            finally
            {
                TestAgent.Data.Hardware.Devices = devices;
                // Enumerating again with the original data puts the cache back for later tests.
                ListDevices(force: true);
            }
        }

        [Fact]
        public void GetDeviceListStatusAnswersProgressThenTheTestableDevicesThenForgetsTheJob()
        {
            string jobId = JobIdOf(Call("getdevicelist", ("force", "true")));

            // forced makes Poll also wait for the replay's fresh enumeration to begin and end.
            List<Answer> answers = Poll("getdeviceliststatus", jobId, forced: true);

            // At least one answer caught the enumeration midway, with progress strictly between 0
            // and 100.
            Assert.Contains(answers, a => a.Stage == nameof(DiagnosticScanStage.Enumeration) && a.Progress is > 0 and < 100);
            Assert.Equal(100, answers.Last().Progress);
            var categories = (List<EnumerationDiagCategory>)Assert.IsType<DeviceListStatusResponse>(answers.Last().Data).DiagCategories;
            Assert.Equal(new[] { "memory", "battery", "hdd" }, categories.Select(c => c.CategoryID));
            Assert.Equal(new[] { "mem0", "bat0", "disk0" }, categories.SelectMany(c => c.Devices).Select(d => d.DeviceID));
            Assert.All(categories.SelectMany(c => c.Devices), d => Assert.NotEmpty(d.Scripts));
            // After the final answer the job id is gone, so one more poll returns the InvalidJobID
            // code.
            Assert.Equal(ErrorCode(EsupportErrorCode.InvalidJobID), Call("getdeviceliststatus", ("JobId", jobId)).Exception.Code);
            // The poll of the forgotten job cleared the status; the next device list still works.
            Assert.NotEmpty(ListDevices());
        }

        [Fact]
        public void GetDeviceListStatusIsAnsweredOverHttpWithoutASignature()
        {
            ListDevices();
            // The returned base URL ends with a slash, since the service path is appended
            // directly.
            string baseUrl = TestAgent.StartListener();
            string jobId = JobIdOf(Call("getdevicelist"));
            using var http = new HttpClient();

            JsonElement data = default;
            // Plain GETs with no signature are repeated for up to 20 seconds until CurrentStage
            // reads "Result".
            Assert.True(SpinWait.SpinUntil(() =>
            {
                string body = http.GetStringAsync($"{baseUrl}diagnosticsservice/getdeviceliststatus?s_id=hw-http&JobId={jobId}").GetAwaiter().GetResult();
                data = JsonDocument.Parse(body).RootElement.GetProperty("data");
                return data.GetProperty("CurrentStage").GetString() == Result;
            }, TimeSpan.FromSeconds(20)));
            Assert.Contains("\"mem0\"", data.GetProperty("DiagCategories").GetRawText());
        }

        /// <summary>
        /// Quick runs mem0 and bat0, Full adds disk0, StaticComponent runs the scripts for the
        /// named part, and DynamicComponent runs one script on one device.
        /// </summary>
        [Theory]
        [InlineData("{\"category\":\"Quick\"}", "mem0:quick_test.xml bat0:quick_test.xml")]
        [InlineData("{\"category\":\"Full\"}", "mem0:full_test.xml bat0:full_test.xml disk0:full_test.xml")]
        [InlineData("{\"category\":\"StaticComponent\",\"devices\":[\"Memory\"]}", "mem0:memory_test.xml")]
        [InlineData("{\"category\":\"DynamicComponent\",\"devicescripts\":[{\"DeviceId\":\"bat0\",\"Script\":\"batterycharge\"}]}", "bat0:battery_test.xml")]
        public void RunDiagnosticsRunsThePolicysScriptsForTheCategory(string args, string expectedTests)
        {
            ListDevices();
            EsupportDiagsServiceResponse started = Call("rundiagnostics", ("args", args));
            var data = Assert.IsType<StartDiagsResponse>(started.data);
            Assert.True(data.StartDiags);

            var final = Assert.IsType<DiagsScanFinalResponse>(Poll("getdiagnosticsstatus", data.JobId).Last().Data);

            // The order counts: the expected "device:script" pairs must appear in the result XML
            // in the same order.
            Assert.Equal(expectedTests.Split(' '), TestsIn(final.Tests));
        }

        [Fact]
        public void RunDiagnosticsIsRefusedWhenHardwareIsOffOrAnotherScanHoldsAJob()
        {
            ListDevices();
            // With the Hardware feature off the request is refused with the NonAdmin code, and
            // StartDiags is false.
            TestAgent.Data.Policy.Features["Hardware"] = false;
            try
            {
                EsupportDiagsServiceResponse refused = Call("rundiagnostics", ("args", "{\"category\":\"Quick\"}"));
                Assert.Equal(ErrorCode(EsupportErrorCode.NonAdmin), refused.Exception.Code);
                Assert.False(Assert.IsType<StartDiagsResponse>(refused.data).StartDiags);
            }
            finally
            {
                TestAgent.Data.Policy.Features["Hardware"] = true;
            }

            string first = JobIdOf(Call("rundiagnostics", ("args", "{\"category\":\"Quick\"}")));
            // The first Quick job still holds the scan, so this Full request is refused. Its code
            // is checked only after the first job is polled to its end, so the job is gone even if
            // the assertion fails.
            EsupportDiagsServiceResponse second = Call("rundiagnostics", ("args", "{\"category\":\"Full\"}"));
            Poll("getdiagnosticsstatus", first);

            Assert.Equal(ErrorCode(EsupportErrorCode.WebScanInProgress), second.Exception.Code);
        }

        [Fact]
        public void GetDiagnosticsStatusAnswersTheTestsThenTheSignedResultAndSavesIt()
        {
            ListDevices();
            int saved = TestAgent.Data.HardwareTestHistory.Count;
            // 300 ms steps slow the run enough for polls to see one test running and some already
            // completed.
            TestAgent.Data.Hardware.StepMilliseconds = 300;
            List<Answer> answers;
            try
            {
                answers = Poll("getdiagnosticsstatus", JobIdOf(Call("rundiagnostics", ("args", "{\"category\":\"Full\"}"))));
            }
            finally
            {
                TestAgent.Data.Hardware.StepMilliseconds = 50;
            }

            Assert.Contains(answers, a => a.Stage == nameof(DiagnosticScanStage.Diagnostic) && a.Data is DiagsStatusResponse { TestRunning.Count: 1 });
            Assert.Contains(answers, a => a.Stage == nameof(DiagnosticScanStage.Diagnostic) && a.Data is DiagsStatusResponse { TestCompleted.Count: > 0 });
            var final = Assert.IsType<DiagsScanFinalResponse>(answers.Last().Data);
            Assert.Equal(100, answers.Last().Progress);
            Assert.Contains("<Device id=\"disk0\"/>", final.Devices);
            // The test results come wrapped in a CDATA section inside diagXml.
            Assert.StartsWith("<diagXml><![CDATA[<Tests>", final.Tests);
            var tpm = (TpmHelper)TestAgent.Agent.GetInternalPlugin(typeof(ITpmHelper));
            // The signature covers "TimeStamp:Tests", with a colon joining the two, and is checked
            // with the agent's TpmHelper.
            Assert.True(tpm.Verify($"{final.TimeStamp}:{final.Tests}", final.SignedTests));
            // History is saved after the final answer, so the test waits for the count to grow.
            Assert.True(SpinWait.SpinUntil(() => TestAgent.Data.HardwareTestHistory.Count > saved, TimeSpan.FromSeconds(10)));
            HardwareTestHistory history = TestAgent.Data.HardwareTestHistory.Last();
            Assert.Equal(("Full", "fail", "Esupport"), (history.Type, history.FinalResult, history.Triggered));
            Assert.Equal(new[] { "DIMM A", "Primary Battery", "NVMe SSD" }, history.DeviceTestStatus.Select(d => d.DeviceName));
            // Once the run ends, the Diagnostics app state is cleared.
            Assert.True(SpinWait.SpinUntil(() => !AppStates().Any(s => s.OperationType == EOperationType.Diagnostics), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void GetDiagnosticsStatusLeavesTheTestsUnsignedWithoutATpm()
        {
            ListDevices();
            // Without a TPM the results are still answered, but SignedTests stays null.
            TestAgent.Data.Tpm.Present = false;
            try
            {
                var final = (DiagsScanFinalResponse)Poll("getdiagnosticsstatus", JobIdOf(Call("rundiagnostics", ("args", "{\"category\":\"Quick\"}")))).Last().Data;

                Assert.NotNull(final.Tests);
                Assert.Null(final.SignedTests);
            }
            finally
            {
                TestAgent.Data.Tpm.Present = true;
            }
        }

        [Fact]
        public void GetDiagScanHistoryAnswersAtMostNinetyDaysWithResultsSpelledOut()
        {
            // The recent entry is 10 days old and the old one 100 days. Even though 120 days are
            // asked for, only the recent one comes back, since 100 is past 90.
            var recent = new HardwareTestHistory
            {
                ScanName = "history-test", Type = "Quick", FinalResult = "fail", FinalResultKey = "fail", Time = DateTime.Now.AddDays(-10), Triggered = "User",
                DeviceTestStatus = new List<DeviceTestDetails> { new DeviceTestDetails { DeviceId = "mem0", DeviceName = "DIMM A", Result = "pass" } }
            };
            var old = new HardwareTestHistory { ScanName = "history-test", Type = "Full", FinalResult = "pass", Time = DateTime.Now.AddDays(-100) };
            TestAgent.Data.HardwareTestHistory.AddRange(new[] { recent, old });
            try
            {
                var history = Assert.IsType<List<DiagScanTestHistory>>(Call("getdiagscanhistory", ("Period", "120")).data)
                    .Where(h => h.ScanName == "history-test").ToList();

                DiagScanTestHistory scan = Assert.Single(history);
                // The stored "fail" is spelled out as "Failed" while FinalResultKey keeps "fail";
                // a device's "pass" becomes "Passed".
                Assert.Equal(("Quick", "Failed", "fail", "User"), (scan.ScanType, scan.FinalResult, scan.FinalResultKey, scan.TriggerType));
                Assert.Equal("Passed", Assert.Single(scan.DeviceTestStatus).Result);
            }
            finally
            {
                TestAgent.Data.HardwareTestHistory.Remove(recent);
                TestAgent.Data.HardwareTestHistory.Remove(old);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelDiagnosticsEndsTheRunningTestsAndAddsTheResultWhenAsked(bool responseRequired)
        {
            ListDevices();
            // 1-second steps make the cancel arrive while tests are still running.
            TestAgent.Data.Hardware.StepMilliseconds = 1000;
            try
            {
                string jobId = JobIdOf(Call("rundiagnostics", ("args", "{\"category\":\"Full\"}")));
                // The cancel is sent only after at least one test has completed.
                Assert.True(SpinWait.SpinUntil(() => (Call("getdiagnosticsstatus", ("JobId", jobId)).data as DiagsStatusResponse)?.TestCompleted?.Count > 0, TimeSpan.FromSeconds(10)));

                EsupportDiagsServiceResponse canceled = Call("canceldiagnostics", ("JobId", jobId), ("ResponseRequired", responseRequired.ToString()));

                Assert.Null(canceled.Exception);
                if (responseRequired)
                {
                    var final = Assert.IsType<DiagsScanFinalResponse>(canceled.data);
                    Assert.Equal(Result, final.CurrentStage);
                    // With 1-second steps the cancelled run holds one or two finished tests.
                    Assert.InRange(TestsIn(final.Tests).Count(), 1, 2);
                }
                else
                {
                    Assert.Null(canceled.data);
                }
                // Whether or not a response was asked for, the job id is forgotten after the
                // cancel.
                Assert.Equal(ErrorCode(EsupportErrorCode.InvalidJobID), Call("getdiagnosticsstatus", ("JobId", jobId)).Exception.Code);
            }
            finally
            {
                TestAgent.Data.Hardware.StepMilliseconds = 50;
            }
        }

        [Fact]
        public void CancelDiagnosticsDropsADeviceListJob()
        {
            // Forced, so a real enumeration is running when the cancel comes.
            string jobId = JobIdOf(Call("getdevicelist", ("force", "true")));

            EsupportDiagsServiceResponse canceled = Call("canceldiagnostics", ("JobId", jobId));

            Assert.Null(canceled.data);
            Assert.Equal(ErrorCode(EsupportErrorCode.InvalidJobID), Call("getdeviceliststatus", ("JobId", jobId)).Exception.Code);
            // Dropping the job does not stop the enumeration: the cache still receives its
            // DeviceListMessage.
            Assert.True(SpinWait.SpinUntil(() => HardwareDiagsUtility.CachedEnumerationData?.systemInformation?.DeviceListMessage != null, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void GetDeviceListLaunchesTheInstallerAndAnswersItsProgressUntilTheFullServiceIsReady()
        {
            ListDevices();
            string jobId = null;
            BeforeTheFullServiceIsReady(launched =>
            {
                jobId = JobIdOf(Call("getdevicelist"));
                // The installer script writes its arguments to the file, so "esupport" shows it
                // was launched with that argument.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(launched) && File.ReadAllText(launched).Trim() == "esupport", TimeSpan.FromSeconds(10)));

                // Installer progress reaches the plug-in as an agent event, which a status poll
                // then reports as Downloading at 40.
                TestAgent.Agent.RaiseEvent("MspInstallationProgress", "{\"Progress\":40}");
                var status = Assert.IsType<DeviceListStatusResponse>(Call("getdeviceliststatus", ("JobId", jobId)).data);

                Assert.Equal((nameof(DiagnosticScanStage.Downloading), 40), (status.CurrentStage, status.Progress.CurrentValue));
            });
            // Once the finally block marks the service ready, the queued job runs through to
            // Result.
            Assert.Equal(Result, Poll("getdeviceliststatus", jobId).Last().Stage);
        }

        [Fact]
        public void AQueuedDiagnosticsRequestWithoutScriptsEndsWithTheStaticComponentErrorOnceTheFullServiceIsReady()
        {
            ListDevices();
            string jobId = null;
            // "NoSuchPart" matches no script, so once the service is ready the queued job ends
            // with Error_StaticComponent.
            BeforeTheFullServiceIsReady(_ => jobId = JobIdOf(Call("rundiagnostics", ("args", "{\"category\":\"StaticComponent\",\"devices\":[\"NoSuchPart\"]}"))));
            try
            {
                EsupportDiagsServiceResponse answer = null;
                Assert.True(SpinWait.SpinUntil(() => (answer = Call("getdiagnosticsstatus", ("JobId", jobId))).Exception != null, TimeSpan.FromSeconds(20)));

                Assert.Equal(ErrorCode(EsupportErrorCode.Error_StaticComponent), answer.Exception.Code);
            }
            finally
            {
                // Poll is not used here, so the job and the Diagnostics state are removed by hand.
                UnityResolver.ServiceProvider.GetService<IESupportJobStatus>().RemoveJobId(ESupportJobType.RunDiags, jobId);
                TestAgent.Agent.DataStore.RemoveCurrentAppStateAsync(EOperationType.Diagnostics, EScanSource.Esupport).Wait();
            }
        }

        [Fact]
        public void TheDiagnosticsStatusCanBeReadBeforeAnyDiagnosticsJob()
        {
            // A new ESupportJobStatus answers a DiagsStatusResponse even for a job id it has never
            // seen.
            Assert.IsType<DiagsStatusResponse>(new ESupportJobStatus().GetDiagsStatusResponse("no-such-job").Data);
        }

        [Fact]
        public void AResponseWakesTheRequestOfItsKeyBeforeAnEarlierOneForTheSameCommand()
        {
            _ = TestAgent.Agent;
            var handler = new ServiceHandler();
            var request = new EsupportRequestParam { CommandKey = ESupportKeys.GetDiagScanHistory, RequestParams = new Dictionary<string, string> { ["sessionId"] = "hw-test", ["Period"] = "1" } };
            // The same request added twice gets two separate keys.
            EsupportRequest earlier = handler.AddRequest(request);
            EsupportRequest later = handler.AddRequest(request);

            handler.SetResponse(new EsupportResponseParam { key = later.key, CommandKey = ESupportKeys.GetDiagScanHistory, Response = "later" });

            // WaitOne(0) only checks whether the handle is already signalled, without waiting.
            Assert.True(later.WaitHandler.WaitOne(0));
            Assert.Equal("later", handler.GetResponse(later.key));
            // The earlier request, which shares the command but not the key, gets no response.
            Assert.Null(handler.GetResponse(earlier.key));
        }

        [Fact]
        public void GetDeviceListAnswersFailedToLoadWhenTheHardwarePluginIsMissing()
        {
            // With the hardware plug-in not loaded, getdevicelist answers FailedToLoadHWPlugin.
            TestAgent.Data.Hardware.Loaded = false;
            try
            {
                Assert.Equal(ErrorCode(EsupportErrorCode.FailedToLoadHWPlugin), Call("getdevicelist").Exception.Code);
            }
            finally
            {
                TestAgent.Data.Hardware.Loaded = true;
                // The refused request stays queued for a replay; a later test's status poll must not replay it.
                UnityResolver.ServiceProvider.GetService<IESupportJobStatus>().ClearRequest(ESupportJobType.DeviceList);
            }
        }

        [Fact]
        public void EachDiagnosticsAnswerRestartsTheTerminationTimerAndAnErrorClearsTheDiagnosticsState()
        {
            object handler = UnityResolver.ServiceProvider.GetService<IHardwareAgentTermineHandler>();
            // The timer is read through reflection, since it is a private field.
            System.Timers.Timer before = TimerOf(handler);

            Call("getdiagscanhistory", ("Period", "1"));

            // Any diagnostics answer swaps in a new timer instance, which is why the test compares
            // references.
            Assert.True(SpinWait.SpinUntil(() => TimerOf(handler) is { } timer && timer != before, TimeSpan.FromSeconds(10)));
            // 300 seconds, that is 300000 ms.
            Assert.Equal(TimeSpan.FromSeconds(300).TotalMilliseconds, TimerOf(handler).Interval);

            TestAgent.Agent.DataStore.SaveCurrentAppStateAsync(new StateInfo { CurrentOwner = EScanSource.Esupport, OperationType = EOperationType.Diagnostics }).Wait();
            // An unknown job id gives an error answer, which must clear the Diagnostics state
            // saved above.
            Call("getdeviceliststatus", ("JobId", "no-such-job"));
            Assert.True(SpinWait.SpinUntil(() => !AppStates().Any(s => s.OperationType == EOperationType.Diagnostics), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void TheTerminationTimeOutUnloadsTheSubAgentClearsTheStatesAndUploadsTheCollection()
        {
            ListDevices();
            object handler = UnityResolver.ServiceProvider.GetService<IHardwareAgentTermineHandler>();
            string logs = Path.Combine(TestAgent.Data.InstallDetails.ProgramDataDir, "logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "hardware-timeout.log"), "diagnostics");
            // Both Esupport-owned states are saved so the timeout can be seen clearing them.
            foreach (EOperationType operation in new[] { EOperationType.Diagnostics, EOperationType.Enumeration })
            {
                TestAgent.Agent.DataStore.SaveCurrentAppStateAsync(new StateInfo { CurrentOwner = EScanSource.Esupport, OperationType = operation }).Wait();
            }
            Assert.True(TestAgent.Agent.SubAgentLoaded);
            try
            {
                // What the 300 s timer does when it elapses, without the wait.
                handler.GetType().GetMethod("OnTimerElapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, new object[] { null, null });

                Assert.False(TestAgent.Agent.SubAgentLoaded);
                Assert.DoesNotContain(AppStates(), s => s.CurrentOwner == EScanSource.Esupport);
                // The log file written above must show up under a folder path that contains
                // "Collection".
                Assert.Contains(Directory.GetFiles(TestAgent.Data.UploadFolder, "hardware-timeout.log", SearchOption.AllDirectories), f => f.Contains("Collection"));
            }
            finally
            {
                File.Delete(Path.Combine(logs, "hardware-timeout.log"));
            }
        }

        /// <summary>
        /// Runs the action while the full service is not ready, with a stand-in installer that
        /// writes its arguments to the file named to the action.
        /// </summary>
        private static void BeforeTheFullServiceIsReady(Action<string> action)
        {
            string binDir = TestAgent.Data.InstallDetails.InstallBinDir;
            string installer = Path.Combine(binDir, "SupportAssistInstaller.exe");
            string launched = Path.Combine(binDir, "installer-launched");
            Directory.CreateDirectory(binDir);
            // The script writes its arguments into installer-launched beside itself;
            // File.SetUnixFileMode below needs a Unix platform.
            File.WriteAllText(installer, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/installer-launched\"\n");
            File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // While this flag is false, device list and diagnostics requests wait for the
            // installer.
            ApplicationConstants.IsMspServiceReady = false;
            try
            {
                action(launched);
            }
            finally
            {
                ApplicationConstants.IsMspServiceReady = true;
                // The installer progress is reset too, so a later status poll does not report
                // Downloading.
                AppConstants.InstallerProgress = null;
                File.Delete(installer);
                File.Delete(launched);
            }
        }

        private static EsupportDiagsServiceResponse Call(string method, params (string Key, string Value)[] args)
        {
            // ToDictionary throws on a duplicate key; sessionId is always set last and overwrites
            // any given one.
            Dictionary<string, string> arguments = args.ToDictionary(a => a.Key, a => a.Value);
            arguments["sessionId"] = "hw-test";
            return Assert.IsType<EsupportDiagsServiceResponse>(TestAgent.Methods.CallServiceMethod("diagnosticsservice", method, arguments));
        }

        /// <summary>
        /// Polls a status method until its final answer, the one on which the plug-in forgets the
        /// job, then waits for the sub-agent's work (a forced device list's replay enumerates
        /// again); every answer with its stage and progress when answered (the answers share the
        /// live status object, so the final one is read when the sub-agent is done).
        /// </summary>
        private static List<Answer> Poll(string method, string jobId, bool forced = false)
        {
            // The counter snapshot lets the wait below tell this job's work from earlier work.
            int begun = workBegun;
            var jobType = method == "getdeviceliststatus" ? ESupportJobType.DeviceList : ESupportJobType.RunDiags;
            var answers = new List<Answer>();
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < deadline)
            {
                EsupportDiagsServiceResponse response = Call(method, ("JobId", jobId));
                answers.Add(AnswerOf(response));
                // The null-conditional makes both a missing Exception and one with no Code pass.
                Assert.Null(response.Exception?.Code);
                // A job id that is no longer valid marks the final answer.
                if (!UnityResolver.ServiceProvider.GetService<IESupportJobStatus>().IsJobIdValid(jobType, jobId))
                {
                    // Forced polls need at least one enumeration begun since the snapshot; every
                    // poll needs all begun work ended.
                    Assert.True(SpinWait.SpinUntil(() => workBegun - begun >= (forced ? 1 : 0) && workBegun == workEnded, TimeSpan.FromSeconds(20)));
                    // The answer is rebuilt because the status object is live; reading it again
                    // picks up its final stage and progress.
                    answers[^1] = AnswerOf(response);
                    return answers;
                }
                Thread.Sleep(10);
            }
            // The 30-second deadline throws rather than returning a partial list.
            throw new TimeoutException($"{method} gave no final answer");
        }

        private static Answer AnswerOf(EsupportDiagsServiceResponse response)
        {
            var status = response.data as StatusServiceResponse;
            // Data that is not a status response gives a null stage and progress 0.
            return new Answer(response, status?.CurrentStage, status?.Progress?.CurrentValue ?? 0);
        }

        private record Answer(EsupportDiagsServiceResponse Response, string Stage, int Progress)
        {
            public object Data => Response.data;
        }

        /// <summary>
        /// The web page's first step: the device list, enumerated when forced; one not yet known
        /// is asked with force, whose replay surely enumerates again.
        /// </summary>
        private static List<EnumerationDiagCategory> ListDevices(bool force = false)
        {
            // is not { Count: > 0 } is true when the cache, its categories or their count is
            // missing or zero, and any of these forces an enumeration.
            force |= HardwareDiagsUtility.CachedEnumerationData?.DiagCategories is not { Count: > 0 };
            string jobId = JobIdOf(Call("getdevicelist", ("force", force.ToString())));
            // Poll is told whether force was used, so it waits for the replay's enumeration only
            // then.
            return (List<EnumerationDiagCategory>)((DeviceListStatusResponse)Poll("getdeviceliststatus", jobId, force).Last().Data).DiagCategories;
        }

        private static EnumerationDevices DeviceOf(Answer answer, string deviceId) =>
            DeviceOf((List<EnumerationDiagCategory>)((DeviceListStatusResponse)answer.Data).DiagCategories, deviceId);

        /// <summary>
        /// Single throws if the id is missing or appears in more than one category.
        /// </summary>
        private static EnumerationDevices DeviceOf(List<EnumerationDiagCategory> categories, string deviceId) =>
            categories.SelectMany(c => c.Devices).Single(d => d.DeviceID == deviceId);

        private static string JobIdOf(EsupportDiagsServiceResponse answer)
        {
            Assert.Null(answer.Exception);
            return Assert.IsAssignableFrom<BaseServiceResponse>(answer.data).JobId;
        }

        /// <summary>"device:script" of each test in the stand-in's test result XML.</summary>
        private static IEnumerable<string> TestsIn(string testsXml) =>
            System.Text.RegularExpressions.Regex.Matches(testsXml, "<Test device=\"([^\"]+)\" script=\"([^\"]+)\"").Select(m => $"{m.Groups[1].Value}:{m.Groups[2].Value}");

        /// <summary>
        /// The enum value is written as decimal text, the form the response's Exception.Code uses.
        /// </summary>
        private static string ErrorCode(EsupportErrorCode code) => ((int)code).ToString();

        private static List<StateInfo> AppStates() => TestAgent.Agent.DataStore.GetCurrentAppStateAsync().Result;

        private static System.Timers.Timer TimerOf(object handler) =>
            (System.Timers.Timer)handler.GetType().GetField("_terminateTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
    }
}
