// Stand-in for the agent host's Logger library (not here): writes each line to standard error.
namespace Torritix.SupportAssist.Client.Logger
{
    public interface ILogger
    {
        void Debug(object message);
        void Info(object message);
        void Error(object message);
        void LogESupportMessageInfo(object message);
    }

    public static class LogManager
    {
        private static readonly object Sync = new object();

        public static ILogger GetLogger(Type type, object context = null) => new StandardErrorLogger(type.Name);

        private sealed class StandardErrorLogger : ILogger
        {
            private readonly string name;

            public StandardErrorLogger(string name)
            {
                this.name = name;
            }

            public void Debug(object message) => Write("DEBUG", message);
            public void Info(object message) => Write("INFO", message);
            public void Error(object message) => Write("ERROR", message);
            public void LogESupportMessageInfo(object message) => Write("INFO", message);

            private void Write(string level, object message)
            {
                lock (Sync)
                {
                    Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {name}: {message}");
                }
            }
        }
    }
}
