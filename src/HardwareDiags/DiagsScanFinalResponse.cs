/*
 * Serializable final scan result that adds system details plus string-held devices, tests, signed
 * tests and timestamp to the base status response.
 */
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using System;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    [Serializable]
    public class DiagsScanFinalResponse : StatusServiceResponse
    {
        public SystemDetails SystemDetails { get; set; }
        public string Devices { get; set; }
        public string Tests { get; set; }
        public string SignedTests { get; set; }
        public string TimeStamp { get; set; }
    }
}
