// Stand-in for the agent's scheduler plug-in (not here): keeps its entries in memory; an entry
// with a client start-up trigger raises its event once, when the event first gets a handler,
// before the registration returns. See README.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class Scheduler : IScheduler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(Scheduler));
        private readonly Agent agent;
        private readonly HashSet<string> startupRaised = new HashSet<string>();

        public Scheduler(Agent agent)
        {
            this.agent = agent;
        }

        public Dictionary<string, SchedulerConfiguration> Entries { get; } = new Dictionary<string, SchedulerConfiguration>();

        public Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string eventName, int delayInMinutes, bool runNow)
        {
            lock (Entries)
            {
                Entries[eventName] = configuration;
            }
            Logger.Info($"Scheduled {eventName}: {configuration.PrimaryTriggerCondition}, every {configuration.TimeIntervalInMinutes} min");
            return Task.FromResult(true);
        }

        public Task<bool> IsScheduledCriteriaAvailableAsync(string eventName)
        {
            lock (Entries)
            {
                return Task.FromResult(Entries.ContainsKey(eventName));
            }
        }

        /// <summary>Drops the entry; its event is no longer raised.</summary>
        public Task<bool> UnRegisterAsync(string eventName)
        {
            bool removed;
            lock (Entries)
            {
                removed = Entries.Remove(eventName);
            }
            agent.UnregisterEvent(eventName);
            Logger.Info($"Unscheduled {eventName}");
            return Task.FromResult(removed);
        }

        /// <summary>Raises a client start-up entry's event once, on its first handler, on the registering thread.</summary>
        internal void OnEventRegistered(string eventName)
        {
            lock (Entries)
            {
                if (!Entries.TryGetValue(eventName, out var configuration)
                    || configuration.SecondaryTriggerConditions?.Contains(SecondaryTriggerCondition.ClientStartup) != true
                    || !startupRaised.Add(eventName))
                {
                    return;
                }
            }
            agent.RaiseEvent(eventName);
        }
    }
}
