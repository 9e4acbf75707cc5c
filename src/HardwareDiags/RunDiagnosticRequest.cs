/*
 * Data shape of a diagnostic-run request: a category, a list of device strings, and devicescripts
 * entries, each pairing a DeviceId with its Script.
 */
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    public class RunDiagnosticRequest
    {
        public string category { get; set; }
        public List<string> devices { get; set; }
        public List<DynamicComponentDeviceScript> devicescripts { get; set; }
    }

    public class DynamicComponentDeviceScript
    {
        public string DeviceId { get; set; }
        public string Script { get; set; }
    }
}
