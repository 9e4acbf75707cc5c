using Torritix.SupportAssist.Client.DomainModel;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    /// <summary>
    /// Incoming message argument for hardware diags processing
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HardwareDiagsResponseArguments : IArguments
    {
        /// <summary>
        /// Carries the hardware plugin message whose request details and response data the progress
        /// API inspects.
        /// </summary>
        public MessageResponse ProgressResponse { get; set; }
    }
}
