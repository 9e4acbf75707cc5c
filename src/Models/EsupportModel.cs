/*
 * Pairs an esupport request with its key, its command and the response it eventually gets.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    public class EsupportModel
    {        
        public EsupportRequest Request { get; set; }
        public string Key { get; set; }
        public object Response { get; set; }
        public string Command { get; set; }
        public EsupportModel(EsupportRequest request)
        {
            // Key is copied once here, so later changes to request.key do not reach it, and a null
            // request throws.
            Key = request.key;
            Request = request;
        }
        
    }
}
