namespace Torritix.SupportAssist.Client.Plugin.Esupport.HardwareDiags
{
    /// <summary>
    /// Unloads the hardware diagnostics agents when the web page stops asking for diagnostics.
    /// </summary>
    public interface IHardwareAgentTermineHandler
    {
    }
}
