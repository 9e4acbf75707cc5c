/*
 * Serializable snapshot of a multi-item driver operation: the current item's status, name, version
 * and size, its position among the total, the overall percent and a single error flag.
 */
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    [Serializable]
    public class DriverOverallProgress
    {
        public string CurrentItemStatus
        {
            get;set;
        }
        public string CurrentItemName
        {
            get;set;
        }

        public string CurrentItemVersion
        {
            get;set;
        }

        public int PercentCompleted
        {
            get;set;
        }

        public int CurrentItemNumber
        {
            get;set;
        }
        public int TotalItemNumber
        {
            get;set;
        }

        /// <summary>
        /// Sizes are strings, so any units or formatting travel inside the value itself.
        /// </summary>
        public string CurrentItemSize
        {
            get;set;
        }

        public string TotalItemSize
        {
            get;set;
        }

        public bool OverallErrorStatus
        {
            get; set;
        }
    }
    
}
