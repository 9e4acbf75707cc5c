/*
 * Serializable progress pair whose maximum starts at 100 unless set otherwise.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    [Serializable]
    public class Progress
    {
        public int CurrentValue
        {
            get;set;
        }
        public int MaxValue
        {
            get;set;

        } = 100;
    }
}
