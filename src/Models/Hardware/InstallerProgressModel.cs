/*
 * Holds an installer's numeric progress together with its exit code as text.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models.Hardware
{
    public class InstallerProgressModel
    {
        public int Progress { get; set; }
        public string ExitCode { get; set; }
    }
}
