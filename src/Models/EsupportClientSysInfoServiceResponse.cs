/*
 * The base esupport response plus the time of the last diagnostics scan, as text.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportClientSysInfoServiceResponse: ESupportServiceResponse
    {
        public string LastDiagScanRunTime { get; set; }       
    }
}
