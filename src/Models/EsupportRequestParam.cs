/*
 * Names an esupport command and the string key/value parameters sent with it.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportRequestParam
    {
        public ESupportKeys CommandKey { get; set; }
        public Dictionary<string, string> RequestParams { get; set; }
    }
}
