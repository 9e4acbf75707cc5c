/*
 * Stage numbers for e-support jobs and diagnostic scans; ESupportJobStage skips 2, so its
 * Enumeration, Diagnostics and Result (3, 4, 5) differ from DiagnosticScanStage's (2, 3, 4).
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    public enum ESupportJobStage{
        Download,
        Install,
        Enumeration = 3,
        Diagnostics,
        Result
    }

    public enum DiagnosticScanStage
    {
        Downloading = 0,
        Installing,
        Enumeration,
        Diagnostic = 3,
        Result = 4
    }

}
