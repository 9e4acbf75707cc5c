// Stand-in for the agent's driver manager plug-in (not here): a scan finds the machine data
// file's driver catalogue (less the installed drivers), an install marks the chosen drivers
// installed; both report progress through DriverProgressChangedEvent, each message a step after
// the last, as from the agent's own process. See README.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class DriverManager : IDriverManager
    {
        private const int Steps = 5;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriverManager));
        private readonly CentralDataStore dataStore;
        private readonly MachineData data;
        private readonly object sync = new object();
        private DriverUpdateProgressResponse current;
        private CancellationTokenSource cancellation;

        public DriverManager(MachineData data, CentralDataStore dataStore)
        {
            this.data = data;
            this.dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> DriverProgressChangedEvent;

        public Task<List<string>> GetInstalledComponentListAsync(RequestDetails requestDetails) => Task.FromResult(dataStore.InstalledDriverIds());

        /// <summary>The progress of the operation running now, or null.</summary>
        public Task<DriverUpdateProgressResponse> GetCurrentDriverProgressAsync()
        {
            lock (sync)
            {
                return Task.FromResult(current);
            }
        }

        public Task ScanAsync(RequestDetails requestDetails, string sessionId, string domain, bool isSilent, string catalogPath)
        {
            if (!TryBegin(requestDetails, EDriverOperationCategory.Scan, out CancellationToken token))
            {
                return Task.CompletedTask;
            }
            return Task.Run(() =>
            {
                for (int step = 0; step < Steps && !token.IsCancellationRequested; step++)
                {
                    Pause(token);
                    Report(requestDetails, Progress(EDriverOperationCategory.Scan, EDriverStage.Scan, step * 100 / Steps, null));
                }
                var final = Progress(EDriverOperationCategory.Scan, EDriverStage.Completed, 100, null);
                if (token.IsCancellationRequested)
                {
                    final.IsCancelled = true;
                }
                else
                {
                    List<string> installed = dataStore.InstalledDriverIds();
                    List<DriverScanDetails> found = data.DriverCatalog.Where(d => !installed.Contains(d.DriverId)).ToList();
                    dataStore.SaveDriverScan(new DriverScan { ModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ScanType = requestDetails.ScanSource }, found);
                    Logger.Info($"Scan found {found.Count} update(s)");
                }
                End(requestDetails, final);
            });
        }

        /// <summary>Cancels the running operation; it ends with a final, cancelled message.</summary>
        public Task CancelAsync(RequestDetails requestDetails, string sessionId)
        {
            lock (sync)
            {
                Logger.Info($"Cancel requested for {requestDetails.RequestId}");
                cancellation?.Cancel();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Downloads and installs the drivers one after the other; a cancel stops before the next
        /// stage, and the drivers not installed by then end cancelled.
        /// </summary>
        public Task DownloadInstallAsync(RequestDetails requestDetails, string sessionId, List<DriverScanDetails> drivers, string downloadPath, string locale)
        {
            if (!TryBegin(requestDetails, EDriverOperationCategory.DriverDownloadAndInstall, out CancellationToken token))
            {
                return Task.CompletedTask;
            }
            return Task.Run(() =>
            {
                var files = drivers.Select(d => new FileProgress { DriverId = d.DriverId, FileUniqueId = d.FileUniqueId, FileName = d.FileName, Status = EDriverInstallationStatus.Pending }).ToList();
                string totalSize = drivers.Sum(d => d.DriverSize ?? 0).ToString();
                int stagesDone = 0;
                for (int i = 0; i < drivers.Count && !token.IsCancellationRequested; i++)
                {
                    foreach (var stage in new[] { EDriverStage.Download, EDriverStage.Install })
                    {
                        Pause(token);
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        files[i].Status = stage == EDriverStage.Download ? EDriverInstallationStatus.Downloading : EDriverInstallationStatus.Installing;
                        files[i].Progress = 50;
                        Report(requestDetails, Progress(EDriverOperationCategory.DriverDownloadAndInstall, stage, ++stagesDone * 100 / (drivers.Count * 2), InstallInfo(files, drivers[i], i + 1, totalSize)));
                    }
                    if (!token.IsCancellationRequested)
                    {
                        files[i].Status = EDriverInstallationStatus.Success;
                        files[i].Progress = 100;
                        dataStore.AddInstalledDrivers(new[] { drivers[i].DriverId });
                    }
                }
                files.Where(f => f.Status != EDriverInstallationStatus.Success).ToList().ForEach(f => f.Status = EDriverInstallationStatus.Cancelled);
                var final = Progress(EDriverOperationCategory.DriverDownloadAndInstall, EDriverStage.Completed, 100,
                    InstallInfo(files, drivers.LastOrDefault(), drivers.Count, totalSize));
                final.IsCancelled = token.IsCancellationRequested;
                End(requestDetails, final);
            });
        }

        /// <summary>
        /// Starts an operation when none runs; otherwise answers, a step later as the other
        /// messages come, with a final message whose error tells which operation is running.
        /// </summary>
        private bool TryBegin(RequestDetails requestDetails, EDriverOperationCategory category, out CancellationToken token)
        {
            lock (sync)
            {
                if (current != null)
                {
                    token = default;
                    var busy = Progress(category, EDriverStage.None, 0, null);
                    busy.IsFinalResponse = true;
                    var message = new MessageResponse
                    {
                        MessageId = requestDetails.RequestId,
                        ResponseData = busy,
                        ErrorDetails = new ErrorDetails
                        {
                            ErrorNumber = (current.OperationCategory == EDriverOperationCategory.Scan ? EDriverUpdateErrorCode.SCAN_IN_PROGRESS : EDriverUpdateErrorCode.IMPORTANT_OPERATION_IN_PROGRESS).ToString(),
                            Description = $"A driver {current.OperationCategory} is in progress"
                        },
                        RequestDetails = new List<RequestDetails> { requestDetails }
                    };
                    Task.Run(() =>
                    {
                        Pause(CancellationToken.None);
                        Raise(message);
                    });
                    return false;
                }
                cancellation = new CancellationTokenSource();
                token = cancellation.Token;
                current = Progress(category, EDriverStage.None, 0, null);
                return true;
            }
        }

        private void Pause(CancellationToken token) => token.WaitHandle.WaitOne(TimeSpan.FromSeconds(data.DriverOperationSeconds / Steps));

        private DriverUpdateProgressResponse Progress(EDriverOperationCategory category, EDriverStage stage, int percent, DriverInstallInfo installInfo) => new DriverUpdateProgressResponse
        {
            PercentageCompleted = percent,
            Stage = stage,
            OperationCategory = category,
            BDBScanErrorCode = new List<string>(),
            DriverInstallInfo = installInfo,
            DriverOperationInfo = new DriverOperationInfo { OperationName = category.ToString(), OperationId = Guid.NewGuid().ToString(), Owner = EScanSource.User.ToString() }
        };

        private static DriverInstallInfo InstallInfo(List<FileProgress> files, DriverScanDetails driver, int itemNumber, string totalSize)
        {
            FileProgress item = files.ElementAtOrDefault(itemNumber - 1);
            return new DriverInstallInfo
            {
                AllDriversProgress = files.Select(f => new FileProgress { DriverId = f.DriverId, FileUniqueId = f.FileUniqueId, FileName = f.FileName, Progress = f.Progress, Status = f.Status }).ToList(),
                CurrentItemNumber = itemNumber,
                TotalItemNumber = files.Count,
                CurrentStage = item?.Status == EDriverInstallationStatus.Downloading ? EDriverStage.Download : EDriverStage.Install,
                ProgressItemName = driver?.DriverTitle,
                PercentCompleted = files.Count == 0 ? 100 : files.Sum(f => f.Progress) / (double)files.Count,
                CurrentItemSize = driver?.DriverSize?.ToString(),
                TotalItemSize = totalSize,
                OverallErrorStatus = files.Any(f => f.Status == EDriverInstallationStatus.Failed)
            };
        }

        private void Report(RequestDetails requestDetails, DriverUpdateProgressResponse progress)
        {
            lock (sync)
            {
                current = progress;
            }
            Raise(new MessageResponse { MessageId = requestDetails.RequestId, ResponseData = progress, Progress = progress.PercentageCompleted, RequestDetails = new List<RequestDetails> { requestDetails } });
        }

        private void End(RequestDetails requestDetails, DriverUpdateProgressResponse final)
        {
            final.IsFinalResponse = true;
            lock (sync)
            {
                current = null;
                cancellation = null;
            }
            Raise(new MessageResponse { MessageId = requestDetails.RequestId, ResponseData = final, Progress = 100, RequestDetails = new List<RequestDetails> { requestDetails } });
        }

        private void Raise(MessageResponse message)
        {
            try
            {
                DriverProgressChangedEvent?.Invoke(this, message);
            }
            catch (Exception ex)
            {
                Logger.Error("Progress handler failed: " + ex.Message);
            }
        }
    }
}
