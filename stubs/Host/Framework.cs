// Stand-in for the agent host's framework library (not here): the plug-in annotations, the agent
// interface and the plug-in info, with only the members the plug-in uses. See README.
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DescriptorAttribute : Attribute
    {
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public string Support { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}

namespace Torritix.Client.Framework.Common
{
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }
        public Guid PluginGuid { get; set; }
        public string PluginVersion { get; set; }
        public string PluginDescription { get; set; }
        public string PluginApiVersion { get; set; }
        public bool PluginEnabled { get; set; }
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>The agent that hosts the plug-ins.</summary>
    public interface IAgent
    {
        /// <summary>Calls the handler each time the named event is raised.</summary>
        void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);

        /// <summary>A value the agent publishes at run time, or null.</summary>
        object DynamicValueGet(string key);

        /// <summary>The agent's own plug-in that implements the type, or null.</summary>
        object GetInternalPlugin(Type type);

        /// <summary>The loaded external plug-in of the service type that implements the type, or null.</summary>
        object GetExternalPlugin(Type type, EServiceType serviceType);
    }
}
