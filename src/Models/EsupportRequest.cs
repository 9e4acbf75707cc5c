/*
 * Carries a request payload, its key and command, and an AutoResetEvent that a waiting thread can
 * block on; each Set releases one waiter and then resets.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using System.Threading;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportRequest
    {
        public string key { get; set; }
        public AutoResetEvent WaitHandler { get; set; }
        public object Request { get; set; }
        public ESupportKeys CommandKey { get; set; }
    }
}
