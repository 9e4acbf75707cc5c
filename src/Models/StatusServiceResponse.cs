/*
 * Extends the base service response with current stage and task names and a nested Progress
 * object, which stays null until assigned.
 */
using Torritix.SupportAssist.Client.WebServiceLayer.Utility;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    [Serializable]
    public  class StatusServiceResponse : BaseServiceResponse
    {
        public string CurrentStage
        {
            get; set;
        }

        public Progress Progress
        {
            get;set;
        }

        public string CurrentTask
        {
            get;set;
        }
    }
}
