// Stand-in for the support agent (not here): builds its plug-ins from the machine data file,
// hands them to the plug-in that asks for them and raises events by name. See README.
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class Agent : IAgent
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(Agent));
        private readonly Dictionary<string, List<EventHandler<EventManagerArgs>>> events = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<object> internalPlugins;
        private HardwareDiagnostics hardwareDiagnostics;

        public Agent(MachineData data)
        {
            Data = data;
            MachineData.Current = data;
            ApplicationConstants.IsMspServiceReady = data.MspServiceReady;
            System.Management.WmiRepository.Load(data.Wmi);
            DataStore = new CentralDataStore(data);
            Scheduler = new Scheduler(this);
            FileUpload = new FileUpload(data);
            internalPlugins = new List<object> { DataStore, new DriverManager(data, DataStore), Scheduler, FileUpload, new PolicyManager(data), new TpmHelper(data) };
        }

        public static Agent FromFile(string path) => new Agent(MachineData.Load(path));

        public MachineData Data { get; }
        public CentralDataStore DataStore { get; }
        public Scheduler Scheduler { get; }
        public FileUpload FileUpload { get; }

        public object GetInternalPlugin(Type type) => internalPlugins.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>Whether the hardware diagnostics sub-agent is loaded.</summary>
        public bool SubAgentLoaded { get; private set; }

        /// <summary>The hardware diagnostics sub-agent, loaded on first use when the data file allows it.</summary>
        public object GetExternalPlugin(Type type, EServiceType serviceType)
        {
            if (serviceType != EServiceType.HardwareDiags || !Data.Hardware.Loaded)
            {
                return null;
            }
            lock (internalPlugins)
            {
                hardwareDiagnostics ??= new HardwareDiagnostics(Data, DataStore);
                SubAgentLoaded = true;
                return type.IsInstanceOfType(hardwareDiagnostics) ? hardwareDiagnostics : null;
            }
        }

        /// <summary>Stops the sub-agent (a run going on ends); it loads again on next use, behind the same object.</summary>
        public void UnloadSubAgents()
        {
            lock (internalPlugins)
            {
                hardwareDiagnostics?.Unload();
                SubAgentLoaded = false;
            }
            Logger.Info("Sub-agents unloaded");
        }

        public object DynamicValueGet(string key) => Data.DynamicValues.TryGetValue(key, out var value) ? value : null;

        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (events)
            {
                if (!events.TryGetValue(eventName, out var handlers))
                {
                    events[eventName] = handlers = new List<EventHandler<EventManagerArgs>>();
                }
                handlers.Add(handler);
            }
            Logger.Info($"Registered for event {eventName}");
            Scheduler.OnEventRegistered(eventName);
        }

        /// <summary>Calls every handler registered for the event; false when there is none.</summary>
        public bool RaiseEvent(string eventName, object tag = null)
        {
            List<EventHandler<EventManagerArgs>> handlers;
            lock (events)
            {
                handlers = events.TryGetValue(eventName, out var registered) ? registered.ToList() : new List<EventHandler<EventManagerArgs>>();
            }
            Logger.Info($"Raising event {eventName} to {handlers.Count} handler(s)");
            foreach (var handler in handlers)
            {
                handler(this, new EventManagerArgs { EventName = eventName, Tag = tag });
            }
            return handlers.Count > 0;
        }

        /// <summary>Removes a handler list when the scheduler drops its entry.</summary>
        internal void UnregisterEvent(string eventName)
        {
            lock (events)
            {
                events.Remove(eventName);
            }
        }
    }
}
