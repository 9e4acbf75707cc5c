using Torritix.SupportAssist.Client.Plugin.Esupport.Helper;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    /// <summary>
    /// Links a reply object to the command key that produced it; Response is untyped, so readers
    /// must cast it.
    /// </summary>
    public class EsupportResponseParam
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string key { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        public object Response { get; set; }

        /// <summary>
        /// Gets or sets the command key.
        /// </summary>
        /// <value>
        /// The command key.
        /// </value>
        public ESupportKeys CommandKey { get; set; }
    }
}
