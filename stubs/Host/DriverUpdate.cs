// Stand-in for the agent host's DomainModel.DriverUpdate library (not here): driver scan and
// install data, with only the members the plug-in uses. See README.
namespace Torritix.SupportAssist.Client.DomainModel.DriverUpdate
{
    public enum EDriverOperationCategory { None, Scan, DriverDownloadAndInstall }

    public enum EDriverInstallationStatus { Pending, Downloading, Installing, Success, Failed, Cancelled, Timeout }

    public enum EDriverStage { None, Scan, Download, Install, Completed }

    public enum EBiosCodeStatus { NONE, DUP_VERIFIED }

    public enum EDriverUpdateErrorCode
    {
        DriverUpdateNoError,
        InvalidOperation,
        BDB_UPDATE_IN_PROGRESS, SA_UPDATE_IN_PROGRESS, INVALID_OPERATION_DURING_SELF_UPDATE, PLUGIN_BUSY,
        REBOOT_REQUIRED_REMAINING_ACTIONS, SERVICE_RESTART, PLUGIN_RESTARTING, PLUGIN_UNAVAILABLE, SERVICE_STOPPING,
        SERVICE_SHUTTING_DOWN, SERVICE_BLOCKED, SERVICE_SHUTDOWN, RESTART_REQUIRED, REBOOT_REQURIED, CHAINED_BLOCKED,
        SERVICE_UNDER_OOBE, SERVICE_UNDER_POST_OOBE, USER_NON_ADMIN, SCAN_IN_PROGRESS, IMPORTANT_OPERATION_IN_PROGRESS,
        PROCESS_TIMEOUT, DELAYED_INSTALL_STALE, SCAN_FAILED, NO_APPLICABLE_UPDATE,
        TORRITIX_DRIVER_CAB_MISSING, TORRITIX_DRIVER_CAB_EXPIRED, TORRITIX_DRIVER_CAB_INVALID, TORRITIX_DRIVER_CAB_INVALID_VERSION,
        TORRITIX_DRIVER_CATALOG_MISSING, TORRITIX_DRIVER_CATALOG_INVALID, VALIDATION_OF_CATALOG_BLOCKED, CATALOG_NOT_FOUND,
        SCAN_RESULT_FAILED, CATALOG_NULL, DOWNLOAD_STATUS_FAILED, PARSING_FAILED_DDL_VALIDITY, CORRUPT_SIGNATURE, CATALOG_URL_INVALID,
        DriverUpdateDriverDetailsNotAvailable, DriverUpdateDriverScanTimeout, DriverUpdateGetInstallationStatusProcessRequestFailure,
        DriverUpdateGetInstalledDriverDetailsProcessRequestFailure, DriverUpdateIsUserAdminCheckFailed,
        DriverUpdateRunDriverScanProcessRequestFailure, DriverUpdateS2DDriverInstallProcessRequestFailure,
        DriverUpdateS2DProcessRequestFailure, SUPPORTASSIST_CLIENT_INFO_COLLECTION_FAILED,
        SUPPORTASSIST_CYBERPROTECT_DETAILS_COLLECTION_FAILED,

        /// <summary>The plug-in's names for the driver manager's operation-in-progress codes.</summary>
        DriverUpdateOperationInProgressDriverInstall = IMPORTANT_OPERATION_IN_PROGRESS,
        DriverUpdateOperationInProgressDriverScan = SCAN_IN_PROGRESS
    }

    /// <summary>One driver update found by a scan.</summary>
    public class DriverScanDetails
    {
        public string DriverId { get; set; }
        public string FileUniqueId { get; set; }
        public string CatalogVersion { get; set; }
        public string InventoryVersion { get; set; }
        public string DriverCategory { get; set; }
        public string DriverCategoryName { get; set; }
        public string DriverTorritixVersion { get; set; }
        public string DriverDescription { get; set; }
        public string DeviceDescription { get; set; }
        public string CatalogPnpId { get; set; }
        public string DriverImportanceLevel { get; set; }
        public string DriverReleaseDate { get; set; }
        public string DriverTitle { get; set; }
        public string DriverType { get; set; }
        public string DriverTypeName { get; set; }
        public bool RebootRequired { get; set; }
        public string ImportantUrl { get; set; }
        public bool IsPowerAdapterRequired { get; set; }
        public EBiosCodeStatus BiosCodeStatus { get; set; }
        public long? DriverSize { get; set; }
        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
    }

    /// <summary>A completed driver scan.</summary>
    public class DriverScan
    {
        public long ModifiedTime { get; set; }
        public EScanSource ScanType { get; set; }
    }

    public class FileProgress
    {
        public string DriverId { get; set; }
        public string FileUniqueId { get; set; }
        public string FileName { get; set; }
        public int Progress { get; set; }
        public EDriverInstallationStatus Status { get; set; }
    }

    public class DriverInstallInfo
    {
        public List<FileProgress> AllDriversProgress { get; set; } = new List<FileProgress>();
        public int CurrentItemNumber { get; set; }
        public int TotalItemNumber { get; set; }
        public EDriverStage CurrentStage { get; set; }
        public string ProgressItemName { get; set; }
        public double PercentCompleted { get; set; }
        public string CurrentItemSize { get; set; }
        public string TotalItemSize { get; set; }
        public bool OverallErrorStatus { get; set; }
    }

    public class DriverOperationInfo
    {
        public string OperationName { get; set; }
        public string OperationId { get; set; }
        public string Owner { get; set; }
    }

    /// <summary>A progress message of the driver manager for a scan or an install.</summary>
    public class DriverUpdateProgressResponse
    {
        public int PercentageCompleted { get; set; }
        public bool IsFinalResponse { get; set; }
        public bool IsCancelled { get; set; }
        public EDriverStage Stage { get; set; }
        public EDriverOperationCategory OperationCategory { get; set; }
        public List<string> BDBScanErrorCode { get; set; }
        public DriverInstallInfo DriverInstallInfo { get; set; }
        public DriverOperationInfo DriverOperationInfo { get; set; }
    }
}
