/*
 * Enumerations for hardware diagnostic categories, client types, e-support job types and installer
 * exit codes. Every member takes its implicit position number, starting at zero.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    public enum EsupportHardwareDiagCategory
    {
        DynamicComponent,
        Full,
        Quick,
        StaticComponent,
        BSODFixes
    }
    public enum ESupportClientType
    {
        SACProManage,
        SAConsumer,
        SAComm
    }

    public enum ESupportJobType
    {
        /// <summary>
        /// None is 0, so an unassigned ESupportJobType field reads as None.
        /// </summary>
        None,
        DeviceList,
        RunDiags,
        DriverScan,
        ScanHistory
    }

    /// <summary>
    /// Values are positional, so inserting or reordering a member shifts every later number; for
    /// example, cancel is currently 7.
    /// </summary>
    public enum ExitCode
    {
        success,
        commercial,
        framework,
        space,
        platform,
        os,
        error,
        cancel,
        SupportAssistAgentHigherVersionNotAvailable,
        instanceRunning,
        privacySettingsNotAccepted,
        frameworkRestart,
        nonetworkavailable,
        cabdownloadFailed,
        cabvalidationfailed,
        msidownloadfailed,
        msivalidationfailed,
        msihashvalidationfailed,
        msiinstallationfailed,
        mspinstallationfailed,
        frameworkdownloadfailed,
        frameworkinstallationfailed,
        directorycreationfailed,
        cabdecompressionfailed,
        uibusy,
        adminaccessnotgranted,
        mspdownloadfailed,
        mspvalidationfailed,
        msphashvalidationfailed,
        frameworkvalidationfailed,
        promanage
    }
}
