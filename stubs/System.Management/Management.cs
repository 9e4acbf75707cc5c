// Stand-in for System.Management (WMI), which does not exist here. Each
// "SELECT * FROM Win32_X" query answers the instances of class Win32_X listed in the
// machine data file ("wmi" section), loaded through WmiRepository. Only the members the
// plug-in uses are here.
using System.Collections;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>The WMI classes and their instances, as listed in the machine data file.</summary>
    public static class WmiRepository
    {
        private static Dictionary<string, List<Dictionary<string, object>>> classes = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Loads the classes from a JSON object: class name to an array of instances.</summary>
        public static void Load(JsonElement wmi)
        {
            var loaded = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
            if (wmi.ValueKind == JsonValueKind.Object)
            {
                foreach (var wmiClass in wmi.EnumerateObject())
                {
                    loaded[wmiClass.Name] = wmiClass.Value.EnumerateArray()
                        .Select(instance => instance.EnumerateObject().ToDictionary(p => p.Name, p => ToValue(p.Value), StringComparer.OrdinalIgnoreCase))
                        .ToList();
                }
            }
            classes = loaded;
        }

        internal static List<Dictionary<string, object>> Instances(string className) =>
            classes.TryGetValue(className, out var instances) ? instances : new List<Dictionary<string, object>>();

        private static object ToValue(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.Null => null,
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.TryGetInt64(out long number) ? number : value.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Array => value.EnumerateArray().Select(v => v.ToString()).ToArray(),
            _ => value.ToString()
        };
    }

    public enum AuthenticationLevel
    {
        Default,
        None,
        Connect,
        Call,
        Packet,
        PacketIntegrity,
        PacketPrivacy,
        Unchanged = -1
    }

    public class ConnectionOptions
    {
        public TimeSpan Timeout { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public ConnectionOptions Options { get; set; } = new ConnectionOptions();
        public bool IsConnected { get; private set; }

        /// <summary>Only the local CIMV2 namespace is served.</summary>
        public void Connect()
        {
            // Only the end of the path is checked, and the connection options are ignored; the
            // real ManagementScope.Connect opens a WMI connection and fails when the namespace
            // does not exist.
            if (!Path.EndsWith("CIMV2", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid namespace " + Path);
            }
            IsConnected = true;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>A property's value; an unknown property throws, as WMI does.</summary>
        public object this[string propertyName] =>
            properties.TryGetValue(propertyName, out var value) ? value : throw new ManagementException("Not found " + propertyName);
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            this.items = items;
        }

        public int Count => items.Count;

        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only SELECT * FROM a single class matches here; a property list or a WHERE clause
        /// throws, while the real ManagementObjectSearcher accepts them as WQL.
        /// </summary>
        private static readonly Regex SelectAll = new(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);

        public ManagementScope Scope { get; set; }
        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get()
        {
            if (Scope == null || !Scope.IsConnected)
            {
                throw new ManagementException("Not connected");
            }
            Match match = SelectAll.Match(Query?.QueryString ?? string.Empty);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query " + Query?.QueryString);
            }
            // A class missing from the data gives an empty collection here; real WMI reports an
            // unknown class as an invalid-class ManagementException.
            return new ManagementObjectCollection(WmiRepository.Instances(match.Groups[1].Value).Select(p => new ManagementBaseObject(p)).ToList());
        }

        public void Dispose()
        {
        }
    }
}
