// Stand-in for the agent's file upload plug-in (not here): copies what it uploads into a local
// folder (the data file's uploadFolder) and reports it. See README.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class FileUpload : IFileUpload
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(FileUpload));
        private readonly MachineData data;

        public FileUpload(MachineData data)
        {
            this.data = data;
        }

        private string ProgramDataDir => data.InstallDetails.ProgramDataDir ?? string.Empty;

        /// <summary>Copies each requested log's folder; true when anything was copied.</summary>
        public Task<bool> UploadDebugLogsAsync(List<DebugLogsRequest> requests)
        {
            string target = NewUploadFolder("DebugLogs");
            int copied = requests.Sum(r => CopyFolder(SourceOf(r.LogType), Path.Combine(target, r.LogType.ToString())));
            Logger.Info($"Uploaded debug logs ({string.Join(", ", requests.Select(r => r.LogType))}): {copied} file(s) to {target}");
            // The result is true only when at least one file was copied; a source folder that does
            // not exist gives 0 files and so false, with no error raised.
            return Task.FromResult(copied > 0);
        }

        public Task<bool> UploadClickFeedAsync(EUploadType uploadType)
        {
            string target = NewUploadFolder("ClickFeed");
            int copied = CopyFolder(Path.Combine(ProgramDataDir, "ClickFeed"), target);
            // uploadType is only written to the log here; it does not change what is copied or
            // where.
            Logger.Info($"Uploaded click feed ({uploadType}): {copied} file(s) to {target}");
            return Task.FromResult(copied > 0);
        }

        public Task<FusDetails> UploadCollectionsAsync(EUploadType uploadType)
        {
            string target = NewUploadFolder("Collection");
            int copied = CopyFolder(Path.Combine(ProgramDataDir, "logs"), target);
            Logger.Info($"Uploaded collection ({uploadType}): {copied} file(s) to {target}");
            return Task.FromResult(new FusDetails { Status = copied > 0, UploadType = uploadType, FusId = Path.GetFileName(target), FileName = target });
        }

        private string SourceOf(EDebugLogType logType) => logType switch
        {
            EDebugLogType.ESupport => FolderPath.GetFolderPath(EFeaurePath.EsupportLogPath, ProgramDataDir),
            EDebugLogType.EsupportFiles => FolderPath.GetFolderPath(EFeaurePath.EsupportInstallationLocation, ProgramDataDir),
            EDebugLogType.HwDiagnostics => Path.Combine(ProgramDataDir, "HardwareDiagnostics"),
            _ => Path.Combine(ProgramDataDir, "logs", logType.ToString())
        };

        private string NewUploadFolder(string kind)
        {
            string folder = Path.Combine(data.UploadFolder ?? Path.Combine(ProgramDataDir, "uploads"), $"{kind}_{DateTime.Now:yyyyMMddHHmmssfff}_{Guid.NewGuid().ToString("N")[..8]}");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static int CopyFolder(string source, string target)
        {
            if (!Directory.Exists(source))
            {
                return 0;
            }
            int copied = 0;
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string destination = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination, true);
                copied++;
            }
            return copied;
        }
    }
}
