namespace Torritix.SupportAssist.Client.Plugin.Esupport.Interface
{
    /// <summary>
    /// Starts and stops the local HTTP service that the support web page calls.
    /// </summary>
    public interface IEsupportInitialization
    {
        /// <summary>
        /// Starts the listener when consent allows it; true when it runs.
        /// </summary>
        bool StartHttpListner();

        /// <summary>
        /// Stops the listener.
        /// </summary>
        bool StopHttpListner();

        /// <summary>
        /// Whether the listener is running.
        /// </summary>
        bool GetHttpListerRunningStatus();

        /// <summary>
        /// Starts or restarts the listener for the logged-in user.
        /// </summary>
        bool HandleSessionChange();
    }
}
