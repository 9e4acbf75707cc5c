using System;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    /// <summary>
    /// OSCode defaults to WT64A unless it is set.
    /// </summary>
    public class ProductDeviceUpdates
    {
        public bool ProductScanEnabled { get; set; }
        public string ProductCode { get; set; }
        public string ServiceTag { get; set; }
        public string OSCode { get; set; } = "WT64A";
        public string OSLocale { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Holds a full Exception object, so how it serializes depends on the serializer and its
        /// settings.
        /// </summary>
        public Exception Error { get; set; }
        public string Message { get; set; }
        public bool UpdatesFound { get; set; }
        /// <summary>
        /// Updates and InstalledUpdates start null, so code must not assume an empty list when
        /// nothing was found.
        /// </summary>
        public List<ProductDevice> Updates { get; set; }
        public TorritixUpdate TorritixUpdate { get; set; }
        public List<ProductDevice> InstalledUpdates { get; set; }
    }

    public class TorritixUpdate
    {
        public bool HasTorritixUpdate { get; set; }
        public string Version { get; set; }
    }

    public class ProductDevice
    {
        /// <summary>
        /// Gets or sets importance of driverFile to Users
        /// </summary>
        public string DriverImportanceLevel { get; set; }
        /// <summary>
        /// Gets or sets reboot required flag for the driver file 
        /// </summary>
        public bool RebootRequired { get; set; }

        /// <summary>
        /// Gets or sets Catalog version from PC catalog
        /// </summary>
        public string CatalogVersion { get; set; }

        /// <summary>
        /// Gets or sets scanver from Driverfiles or PNP ID
        /// </summary>
        public string ScanVersion { get; set; }

        /// <summary>
        /// Gets or sets driver type of driver file
        /// </summary>
        public string DriverType { get; set; }

        /// <summary>
        /// Gets or sets driver category of driver file
        /// </summary>
        public string DriverCategory { get; set; }

        /// <summary>
        /// Gets or sets driver certified level
        /// </summary>
        public bool DriverIsCertified { get; set; }

        /// <summary>
        /// Gets or sets List of driver files
        /// </summary>
        public List<DriverFile> DriverFiles { get; set; }

        /// <summary>
        /// Gets or sets driver description from DCAT
        /// </summary>
        public string DriverDescription { get; set; }

        /// <summary>
        /// Gets or sets driver release date for UI display
        /// </summary>
        public string DriverReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets driver title shown in UI
        /// </summary>
        public string DriverTitle { get; set; }

        /// <summary>
        /// Gets or sets Torritix Driver Identification from InfraDriverPack
        /// </summary>
        public string DriverId { get; set; }

        /// <summary>
        /// Gets or sets introduction of the driver 
        /// </summary>
        public string DeviceDescription { get; set; }

        /// <summary>
        /// Gets or sets Driver version from DIS + InfraDriverpack
        /// </summary>
        public string DriverTorritixVersion { get; set; }

        /// <summary>
        /// Gets or sets Pnp ID from Catalog
        /// </summary>
        public string CatalogPnpId { get; set; }

        /// <summary>
        /// Gets or sets Pnp ID from Scan response
        /// </summary>
        public string ScanPnpId { get; set; }

        /// <summary>
        /// Gets or sets driver Last Update date
        /// </summary>
        public string DriverLastUpdateDate { get; set; }

        /// <summary>
        /// Gets or sets driver dependency details
        /// </summary>
        public DriverDependency DriverDependency { get; set; }

        /// <summary>
        /// Gets or sets Driver TypeName
        /// </summary>
        public string DriverTypeName { get; set; }
        
        /// <summary>
        /// Gets or sets Driver CategoryName
        /// </summary>
        public string DriverCategoryName { get; set; }

        /// <summary>
        /// Gets or sets Important Info URL
        /// </summary>
        public string ImportantUrl { get; set; }

        /// <summary>
        /// Gets or sets flag which has information on driver dependency
        /// </summary>
        public bool IsDependency { get; set; }

        /// <summary>
        /// Gets or sets flag which has information on driver dependency
        /// </summary>
        public bool HasDependency { get; set; }

        /// <summary>
        /// Gets or sets flag to identify whether driver required power adapter connected or not.
        /// </summary>
        public bool IsPowerAdapterRequired { get; set; }

        /// <summary>
        /// Gets or sets flag to identify whether the driver contains BIOS code setting or not.
        /// </summary>
        public bool IsBiosCodeSet { get; set; }
    }

    public class DriverFile
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Size { get; set; }
        public string Format { get; set; }
        public string FileName { get; set; } //This is the name of the file.
        /// <summary>
        /// Stored as plain text and not checked here.
        /// </summary>
        public string DownloadUrl { get; set; }
        public bool IsMup { get; set; }
    }

    /// <summary>
    /// Requires, RequiredBy and Roots hold driver ids and start null; nothing here keeps the two
    /// directions consistent.
    /// </summary>
    public class DriverDependency
    {
        public List<string> Requires { get; set; }
        public List<string> RequiredBy { get; set; }
        public List<string> Roots { get; set; }
    }
}
