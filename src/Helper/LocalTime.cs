/*
 * Returns the current UTC time as whole seconds since the Unix epoch, cast to int.
 */
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    [SupportedOSPlatform("windows")]
    static class LocalTime
    {
        public static int GetEpochTime()
        {
           return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
