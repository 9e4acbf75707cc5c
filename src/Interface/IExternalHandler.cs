namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Processed events irrespective of user requests.
    /// </summary>
    public interface IExternalHandler
    {
        /// <summary>
        /// Registered the events required for the service.
        /// </summary>
        void ResgisterForEvents();
    }
}
