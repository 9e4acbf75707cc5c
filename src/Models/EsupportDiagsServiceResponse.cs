/*
 * A diagnostics response that tags itself with a scan engine name and can be built from a base
 * response.
 */
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportDiagsServiceResponse : ESupportServiceResponse
    {
        public string ScanEngine { get; set; } = "IDiags";
        public EsupportDiagsServiceResponse()
        {

        }
        // Constructor to convert base class to derived class
        public EsupportDiagsServiceResponse(ESupportServiceResponse baseResponse)
        {
            // Copy properties from the base class
            this.isAlive = baseResponse.isAlive;
            // These assignments reach the hiding properties declared below with new, so the
            // base-class copies on this object keep their defaults. Code reading the object as
            // ESupportServiceResponse sees those defaults, for example a fresh empty
            // ServiceException instead of the Exception from baseResponse. OSName and OSVersion
            // are not copied.
            this.clientVersion = baseResponse.clientVersion;
            this.success = baseResponse.success;
            this.data = baseResponse.data;
            this.serviceTag = baseResponse.serviceTag;
            this.localTime = baseResponse.localTime;
            this.Type = baseResponse.Type;
            this.Exception = baseResponse.Exception;
            this.ScanEngine = "IDiags";
        }
        public new bool isAlive { get; set; }
        public new string clientVersion { get; set; }
        public new bool success { get; set; }
        public new object data { get; set; }
        public new string serviceTag { get; set; }
        public new int localTime { get; set; }
        public new string Type { get; set; }
        public new ServiceException Exception { get; set; }
    }
}
