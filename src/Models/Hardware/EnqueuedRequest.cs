using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    /// <summary>
    /// Pairs a queued job id and type with the request and locale that created it, so the job can
    /// run later with the caller's context.
    /// </summary>
    public class EnqueuedRequest
    {
        /// <summary>
        /// Gets or sets the job identifier.
        /// </summary>
        /// <value>
        /// The job identifier.
        /// </value>
        public string JobId { get; set; }

        /// <summary>
        /// Gets or sets the type of the job.
        /// </summary>
        /// <value>
        /// The type of the job.
        /// </value>
        public ESupportJobType JobType { get; set; }

        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        /// <value>
        /// The request.
        /// </value>
        public EsupportRequest Request { get; set; }

        /// <summary>
        /// Gets the client locale.
        /// </summary>
        /// <value>
        /// The client locale.
        /// </value>
        public string Locale { get; set; }
    }
}
