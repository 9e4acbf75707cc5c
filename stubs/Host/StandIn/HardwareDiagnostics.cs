// Stand-in for the hardware diagnostics sub-agent (an external plug-in, not here): enumerates
// the machine data file's devices and categories, runs a script's tests on the devices that have
// it with the results the data file gives, writes the result files and reports progress through
// OnProgressChanged. The agent hands out one object for the sub-agent; unloading stops its work
// and keeps the object, so the plug-in's subscription to OnProgressChanged stays. See README.
using System.Security;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.HardwareDiags;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class HardwareDiagnostics : IHardwareDiagnostics
    {
        private const int InvalidOrNoScripts = 1064;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagnostics));
        private readonly MachineData data;
        private readonly CentralDataStore dataStore;
        private CancellationTokenSource running;

        public HardwareDiagnostics(MachineData data, CentralDataStore dataStore)
        {
            this.data = data;
            this.dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> OnProgressChanged;

        /// <summary>Reports enumeration progress, then the devices and categories at 100.</summary>
        public Task GetSystemInfoAsync(SystemInfoRequest request) => OnOwnThread(() =>
        {
            foreach (int percent in new[] { 0, 25, 50, 75 })
            {
                Raise(request.RequestDetails, percent, new DomainModel.SystemInformation());
                Thread.Sleep(data.Hardware.StepMilliseconds);
            }
            Raise(request.RequestDetails, 100, new DomainModel.SystemInformation
            {
                DeviceListMessage = new DeviceListMessage { Devices = data.Hardware.Devices },
                DiagsListMessage = new DiagsListMessage { DiagCategories = data.Hardware.Categories }
            });
        });

        /// <summary>
        /// Runs each selected script on its devices. One run at a time: a request while a run goes on
        /// is answered by the messages of the run going on.
        /// </summary>
        public Task RunTestAsync(RunTestRequest request)
        {
            List<(string DeviceId, string Script)> tests = request.SelectedDevices.SelectMany(TestsOf).ToList();
            if (tests.Count == 0)
            {
                RaiseError(request.RequestDetails, InvalidOrNoScripts, "No device has the selected scripts");
                return Task.CompletedTask;
            }
            var cancellation = new CancellationTokenSource();
            if (Interlocked.CompareExchange(ref running, cancellation, null) != null)
            {
                Logger.Info("A diagnostics run is in progress; it answers this request");
                return Task.CompletedTask;
            }
            return OnOwnThread(() =>
            {
                var completed = new List<TestsCompleted>();
                for (int i = 0; i < tests.Count && !cancellation.IsCancellationRequested; i++)
                {
                    var runningTest = new TestsRunning { DeviceId = tests[i].DeviceId, Tests = new List<Test> { new Test { Name = tests[i].Script } } };
                    Raise(request.RequestDetails, i * 100 / tests.Count, new DiagsRunningInformation
                    {
                        TestsCompleted = completed.ToList(),
                        TestsRunning = new List<TestsRunning> { runningTest },
                        Scripts = new ScriptsResult { Result = "Running" }
                    });
                    cancellation.Token.WaitHandle.WaitOne(data.Hardware.StepMilliseconds);
                    if (!cancellation.IsCancellationRequested)
                    {
                        completed.Add(new TestsCompleted { DeviceId = tests[i].DeviceId, Name = tests[i].Script, Result = ResultOf(tests[i].DeviceId) });
                    }
                }
                bool canceled = cancellation.IsCancellationRequested;
                WriteResultFiles(tests.Select(t => t.DeviceId).Distinct(), completed);
                Interlocked.Exchange(ref running, null);
                Raise(request.RequestDetails, 100, new DiagsRunningInformation
                {
                    TestsCompleted = canceled && completed.Count == 0 ? null : completed,
                    TestsRunning = null,
                    Scripts = new ScriptsResult { Result = canceled ? "Canceled" : (completed.All(t => t.Result == "pass") ? "pass" : "fail") }
                });
            });
        }

        public Task CancelJobAsync(RequestDetails requestDetails)
        {
            Logger.Info("Cancel requested for " + requestDetails.RequestId);
            Volatile.Read(ref running)?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>The sub-agent is unloaded: a run going on ends as cancelled.</summary>
        public void Unload() => Volatile.Read(ref running)?.Cancel();

        /// <summary>The devices a script applies to: the one named, else every device listed with the script.</summary>
        private IEnumerable<(string, string)> TestsOf(SelectedDeviceInfo selected)
        {
            IEnumerable<string> devices = data.Hardware.Categories
                .SelectMany(c => c.Devices ?? new List<Devices>())
                .Where(d => d.Scripts != null && d.Scripts.Any(s => s.FileName == selected.ScriptFileName))
                .Select(d => d.DeviceID)
                .Distinct();
            if (!string.IsNullOrEmpty(selected.DeviceId))
            {
                devices = devices.Where(d => d == selected.DeviceId);
            }
            return devices.Select(d => (d, selected.ScriptFileName));
        }

        private string ResultOf(string deviceId) => data.Hardware.Results.TryGetValue(deviceId, out var result) ? result : "pass";

        private void WriteResultFiles(IEnumerable<string> deviceIds, List<TestsCompleted> completed)
        {
            string programDataDir = dataStore.GetInstallDetailsAsync().Result.ProgramDataDir;
            string devicePath = DiagnosticUtility.GetHwDiagResultsFilePath(programDataDir, EHwDiagFileType.DeviceInfo);
            Directory.CreateDirectory(Path.GetDirectoryName(devicePath));
            File.WriteAllText(devicePath, "<Devices>" + string.Concat(deviceIds.Select(d => $"<Device id=\"{SecurityElement.Escape(d)}\"/>")) + "</Devices>");
            File.WriteAllText(DiagnosticUtility.GetHwDiagResultsFilePath(programDataDir, EHwDiagFileType.DiagInfo),
                "<Tests>" + string.Concat(completed.Select(t => $"<Test device=\"{SecurityElement.Escape(t.DeviceId)}\" script=\"{SecurityElement.Escape(t.Name)}\" result=\"{t.Result}\"/>")) + "</Tests>");
        }

        /// <summary>The sub-agent works in its own process: its waits take no thread of the plug-in's pool.</summary>
        private static Task OnOwnThread(Action work) => Task.Factory.StartNew(work, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

        private void Raise(RequestDetails requestDetails, int progress, object responseData) =>
            OnProgressChanged?.Invoke(this, new MessageResponse { ResponseData = responseData, Progress = progress, RequestDetails = new List<RequestDetails> { requestDetails } });

        private void RaiseError(RequestDetails requestDetails, int code, string description) =>
            OnProgressChanged?.Invoke(this, new MessageResponse
            {
                Progress = 100,
                ErrorDetails = new ErrorDetails { Code = code, Description = description },
                RequestDetails = new List<RequestDetails> { requestDetails }
            });
    }
}
