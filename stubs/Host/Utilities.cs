// Stand-in for the agent host's Utilities library (not here): helpers, paths, the process
// launcher, the registry and the message tracker, with only the members the plug-in uses.
// See README.
using System.Diagnostics;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.StandIn;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    public interface IRegistryUtility
    {
        string GetPropertyValue(string propertyName);
    }

    public interface ILaunchProcessArguments
    {
        string ExePath { get; set; }
        string Arguments { get; set; }
        bool WaitForExit { get; set; }
    }

    public interface IServiceWindowLauncher
    {
        WindowsIdentity GetImpersonatedIdentity(bool throwOnFail);
        bool CheckAdminPrivilegesForCurrentUser();
        bool StartProcess(string fileName, string arguments, bool hideWindow, string workingDirectory, string userName);
        bool LaunchProcessAndReadStdOutput(ILaunchProcessArguments arguments, string output);
    }

    public interface IMessageTracker
    {
        void Register(EMessageTrackerkey key, Action onTimeOut, int timeOutInSeconds);
        void ResetProgress(EMessageTrackerkey key);
        void UnRegister(EMessageTrackerkey key);
    }
}

namespace Torritix.SupportAssist.Client.Utilities
{
    public enum EMessageTrackerkey { SupportAssistProgress }

    public static class AsyncExtensions
    {
        public static T GetAsyncResult<T>(this Task<T> task, bool continueOnCapturedContext = false) =>
            task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().GetResult();
    }

    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static bool EqualsAny(this string value, params string[] others) => others.Contains(value);

        public static bool StrContains(this string value, string part, StringComparison comparison) => value != null && value.Contains(part, comparison);
    }

    public static class Extension
    {
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long unixTimeStamp) =>
            DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;

        public static long ToUnixTimeStamp(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeSeconds();
    }

    public static class ExtensionUtility
    {
        /// <summary>"true" or "false" in any case; anything else gives the default.</summary>
        public static bool GetBoolValueFromString(string value, bool defaultValue = false) =>
            bool.TryParse(value?.Trim(), out bool result) ? result : defaultValue;
    }

    public static class CommonUtility
    {
        public static DebugLogsRequest GetDebugLogInfo(EDebugLogType logType) => new DebugLogsRequest { LogType = logType };
    }

    public static class JsonSerializerOptionsUtility
    {
        public static JsonSerializerOptions JsonSerializeConverterOptions() => new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
    }

    /// <summary>A driver job in progress: the request id given to the driver manager and its kind.</summary>
    public class JobDetails
    {
        public string RequestId { get; set; }
        public EApiMessageId MessageId { get; set; }
    }

    /// <summary>Keeps the driver jobs in progress.</summary>
    public static class HandlerUtilities
    {
        private static readonly List<JobDetails> Jobs = new List<JobDetails>();

        public static void AddJobDetails(string requestId, EApiMessageId messageId)
        {
            lock (Jobs)
            {
                Jobs.RemoveAll(j => j.MessageId == messageId);
                Jobs.Add(new JobDetails { RequestId = requestId, MessageId = messageId });
            }
        }

        public static List<JobDetails> GetJobDetailsInProgress()
        {
            lock (Jobs)
            {
                return Jobs.ToList();
            }
        }

        public static string GetRequestIdFromJobDetails(EApiMessageId messageId)
        {
            lock (Jobs)
            {
                return Jobs.FirstOrDefault(j => j.MessageId == messageId)?.RequestId;
            }
        }

        /// <summary>The kind of the latest job in progress whose name holds the text, or Unknown.</summary>
        public static EApiMessageId GetMessageIdFromJobDetailsInProgress(string messageName)
        {
            lock (Jobs)
            {
                return Jobs.LastOrDefault(j => j.MessageId.ToString().Contains(messageName))?.MessageId ?? EApiMessageId.Unknown;
            }
        }

        public static void RemoveJobDetailsOnCompletion(MessageResponse response, EApiMessageId? messageId)
        {
            lock (Jobs)
            {
                Jobs.RemoveAll(j => j.MessageId == messageId || (response?.RequestDetails?.Any(r => r.RequestId == j.RequestId) ?? false));
            }
        }
    }

    /// <summary>Registry values, read from the machine data file ("registry" section).</summary>
    public class RegistryUtility : IRegistryUtility
    {
        /// <summary>
        /// A name the data file's registry section does not list, or no data loaded yet, gives null
        /// rather than an error.
        /// </summary>
        public string GetPropertyValue(string propertyName) =>
            MachineData.Current?.Registry != null && MachineData.Current.Registry.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class LaunchProcessArguments : ILaunchProcessArguments
    {
        public string ExePath { get; set; }
        public string Arguments { get; set; }
        public bool WaitForExit { get; set; }
    }

    /// <summary>
    /// Runs processes for the service. The impersonated user is the user this process runs as;
    /// administrator means root, unless the data file says otherwise.
    /// </summary>
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceWindowLauncher));

        /// <summary>
        /// throwOnFail is not used; the identity is built from this process's user id, read from
        /// /proc/self/status, so the call only works where that file exists.
        /// </summary>
        public WindowsIdentity GetImpersonatedIdentity(bool throwOnFail) =>
            new WindowsIdentity(Environment.UserName, new SecurityIdentifier("S-1-5-21-" + UserId()));

        /// <summary>The data file's UserIsAdmin when it is set; otherwise whether this process runs as root.</summary>
        public bool CheckAdminPrivilegesForCurrentUser() => MachineData.Current?.UserIsAdmin ?? UserId() == 0;

        /// <summary>Logs the command line it was given and runs nothing: it would act on this machine.</summary>
        public bool StartProcess(string fileName, string arguments, bool hideWindow, string workingDirectory, string userName)
        {
            Logger.Info($"StartProcess (not run here): {fileName} {arguments}");
            return true;
        }

        /// <summary>
        /// The output argument is not used, and standard output is neither redirected nor read.
        /// With WaitForExit the result is whether the exit code is 0; without it the result is true
        /// once the process has started.
        /// </summary>
        public bool LaunchProcessAndReadStdOutput(ILaunchProcessArguments arguments, string output)
        {
            try
            {
                using Process process = Process.Start(new ProcessStartInfo(arguments.ExePath, arguments.Arguments?.Trim() ?? string.Empty) { UseShellExecute = false });
                Logger.Info($"Launched {arguments.ExePath} {arguments.Arguments}");
                if (arguments.WaitForExit)
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Launch of {arguments.ExePath} failed: {ex.Message}");
                return false;
            }
        }

        private static int UserId()
        {
            string uidLine = File.ReadLines("/proc/self/status").First(l => l.StartsWith("Uid:"));
            return int.Parse(uidLine.Split('\t', StringSplitOptions.RemoveEmptyEntries)[1]);
        }
    }

    /// <summary>Calls a key's time-out callback when no progress is reset within its time-out.</summary>
    public class MessageTracker : IMessageTracker
    {
        private readonly Dictionary<EMessageTrackerkey, Tracker> trackers = new();

        public void Register(EMessageTrackerkey key, Action onTimeOut, int timeOutInSeconds)
        {
            lock (trackers)
            {
                UnRegister(key);
                var tracker = new Tracker { OnTimeOut = onTimeOut, Seconds = timeOutInSeconds };
                tracker.Timer = new Timer(_ => Expire(key, tracker), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                trackers[key] = tracker;
                tracker.Timer.Change(TimeSpan.FromSeconds(timeOutInSeconds), Timeout.InfiniteTimeSpan);
            }
        }

        public void ResetProgress(EMessageTrackerkey key)
        {
            lock (trackers)
            {
                if (trackers.TryGetValue(key, out var tracker))
                {
                    tracker.Timer.Change(TimeSpan.FromSeconds(tracker.Seconds), Timeout.InfiniteTimeSpan);
                }
            }
        }

        public void UnRegister(EMessageTrackerkey key)
        {
            lock (trackers)
            {
                if (trackers.Remove(key, out var tracker))
                {
                    tracker.Timer.Dispose();
                }
            }
        }

        /// <summary>
        /// Lets the key's time-out run out now, as its timer does when no progress came in time:
        /// unregisters it and calls its callback. Nothing happens when the key is not registered.
        /// </summary>
        public void TimeOut(EMessageTrackerkey key)
        {
            Tracker tracker;
            lock (trackers)
            {
                trackers.TryGetValue(key, out tracker);
            }
            if (tracker != null)
            {
                Expire(key, tracker);
            }
        }

        private void Expire(EMessageTrackerkey key, Tracker tracker)
        {
            lock (trackers)
            {
                if (!trackers.TryGetValue(key, out var registered) || registered != tracker)
                {
                    return;
                }
                UnRegister(key);
            }
            tracker.OnTimeOut();
        }

        private sealed class Tracker
        {
            public Timer Timer { get; set; }
            public Action OnTimeOut { get; set; }
            public int Seconds { get; set; }
        }
    }
}
