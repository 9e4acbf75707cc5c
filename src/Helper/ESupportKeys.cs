namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    /// <summary>
    /// Members are numbered by position, so adding or reordering entries changes the numeric value
    /// of every later key.
    /// </summary>
    public enum ESupportKeys
    {
        ClientSystemInfo, //retreives all the device drivers installed in the system, CategoryID and their display names and Overall System Health info
        Devicedrivers,//get the list of device drivers along with many details- CategoryId, id, name, version, availableVersion, release date, URL, Severity
        DownloadAndInstallDriver, // Url through which the driver can be downloaded and category id to be passed on to find the driver and driver name.
        DLLCommand, //Launch Support Assist
        Restart, //Restart system to complete Installation
        CancelDiagsScan,//Stoping all running AND NEWLY COMING Diagonostic Requestes
        UpgradeClient, // trtrieves the client install file for the agent,
        GetDiagsDeviceList,
        GetDiagsDeviceListStatus,
        GetDiagScanHistory,
        RunDiags,
        GetDiagsStatus,
        CancelDriverScan,
        RunDriverScan,
        GetDriverScanStatus,
        GetCyberProtectDetails,
        InstalledDriverDetails
    }

    public enum ESupportMetaDataJson
    {
        ServiceTag, //Service tag
        SessionId,
        OperationName,
        EndTime,
        StartTime,
        ErrorCode,
        SessionDetails
    }
    /// <summary>
    /// The member names are spelled exactly as argument keys, including lowercase names and both
    /// result and Result, so renaming one changes the key it matches.
    /// </summary>
    public enum RequestArguments
    {
        runscan,
        source,
        domain,
        includeServiceTag,
        includeHealthInfo,
        includeCurrentsystemConfig,
        localPort,
        issue,
        args,
        action,
        key,
        sessionId,
        RunScanParams,
        Period,
        force,
        JobId,
        timestamp,
        result,
        Category,
        Devices,
        DeviceScripts,
        ResponseRequired,
        Result,
        locale,
        ServiceTag,
        fn,
    }
    /// <summary>
    /// Values match the Enumeration, Diagnostic and Result values of DiagnosticScanStage.
    /// </summary>
    public enum ESupportScanStage
    {
        Enumeration = 1,
        RunTestProgress = 3,
        Result = 4
    }

    /// <summary>
    /// Codes fall into bands: 10xx for request and diagnostics errors, 20xx for installation and
    /// download errors, and 50xx for iDiag errors; Idiag_GenericTimeOut (1016) and
    /// UnhandledException (1053) sit outside their group's band.
    /// </summary>
    public enum EsupportErrorCode
    {
        Error_Enumeration = 1012,
        Error_EnumerationProgress = 1013,
        EnumerationRequestProcessing = 1015,
        NonAdmin = 1017,
        Error_CancelDiagnostics = 1023,
        Error_RunDiagnostics = 1025,
        Error_RunDiagnosticsProgress = 1027,
        InvalidRequest = 1031,
        RequestProcessingError = 1032,
        Error_StaticComponent = 1033,
        Error_DynamicComponent = 1034,
        /// <summary>
        /// ScanCancelFailed is 1041, listed after NoScanToCancel's 1042, so the numbers here are
        /// not in order.
        /// </summary>
        NoScanToCancel = 1042,
        ScanCancelFailed = 1041,
        InvalidCancelRequest = 1043,
        WebScanInProgress = 1052,
        UserScanInProgress = 1054,
        InvalidJobID = 1055,
        Error_ScanHistory = 1063,
        WebsocketError = 1071,

        InstallationError = 2001,
        ApplicationDownloadError = 2002,
        CabDownloadError = 2003,
        ApplicationValidationError = 2004,
        CabValidationError = 2005,
        ApplicationHashValidationError = 2006,
        CabDecompressionError = 2007,
        NetworkNotAvaialbleError = 2008,
        SpaceNotAvailableError = 2009,
        SupportAssistAgentHigherVersionNotAvailable = 2010,
        UnknownInstallationError = 2011,
        ApplicationDownloadCanceled = 2012,
        InstallerLaunchError = 2013,

        Idiag_DataCollectionException =5001,
        Idiag_MultipleRequest = 5002,
        Idiag_IntializeShimException = 5003,
        Idiag_CategorizationConversionException = 5004,
        Idiag_DeRegistration = 5005,
        Idiag_UnknownShimException = 5006,
        Idiag_GenericTimeOut = 1016,
        Idiag_InitializeTimeOut =5007,
        Idiag_RegisterTimeOut = 5008,
        Idiag_SystemInformationTimeOut = 5009,
        Idiag_DiagsInformationTimeOut = 5010,
        Idiag_SendResponseTimeOut = 5011,
        Idiag_RunDiagnosticsTimeOut = 5012,
        FailedToLoadHWPlugin = 5013,
        UnhandledException = 1053,
        DiagRequestProcessingFailed = 5014,
        DiagProgressProcessingFailed = 5015,
        EnumerationInvocationFailed = 5016,
        Idiag_DiagnosticPluginLoadaFailure = 5017,
        Idiag_InstrPluginLoadaFailure = 5018,
        InvalidScriptConfiguration = 5019,
        InvalidScriptFileName = 5020,
        InvalidScriptStructure = 5021,
        InvalidOrNoScripts = 5022
    }
}
