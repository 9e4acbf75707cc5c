/*
 * The base esupport response with an added IsAdmin flag.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportIsAliveServiceResponse: ESupportServiceResponse
    {
        public bool IsAdmin { get; set; }
    }
}
