using Torritix.SupportAssist.Client.WebServiceLayer.Utility;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    /// <summary>
    /// Start diags response model
    /// </summary>
    /// <seealso cref="BaseServiceResponse" />
    public class StartDiagsResponse : BaseServiceResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether [start diags] started successfully.
        /// </summary>
        /// <value>
        /// <c>true</c> if [start diags]; otherwise, <c>false</c>.
        /// </value>
        public bool StartDiags { get; set; }
    }
}
