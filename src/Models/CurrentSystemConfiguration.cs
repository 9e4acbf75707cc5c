/*
 * Holds a snapshot of a machine's hardware and software inventory as nested data classes, one per
 * device kind. A kind that can have several devices gets a list, and the rest get a single object.
 * The constructor gives every top-level property a non-null empty object or empty list except
 * ideControllers, which stays null until assigned. ClientSystemInformation carries one instance,
 * and SystemInformation reuses the nested ComputerSystem type. All leaf values are strings, so
 * sizes, speeds and dates arrive unparsed.
 */
namespace Torritix.SupportAssist.Client.Plugin.Esupport.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Coverage tools that honor this attribute leave this type out of their results.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CurrentSystemConfiguration
    {
        /// <summary>
        /// Because the properties are created up front, code filling the snapshot can add to the
        /// lists or set fields on the single objects without creating them first.
        /// </summary>
        public CurrentSystemConfiguration()
        {
            computerSystem = new ComputerSystem();
            bios = new Bios();
            // Inside this class the name OperatingSystem binds to the nested class below, not to
            // System.OperatingSystem, even though System is imported.
            operatingSystem = new OperatingSystem();
            processor = new Processor();
            physicalMemory = new List<PhysicalMemory>();
            physicalMemoryArray = new PhysicalMemoryArray();
            floppyDrives = new List<FloppyDrive>();
            scsiControllers = new List<ScsiController>();
            videoControllers = new List<VideoController>();
            soundDevices = new List<SoundDevice>();
            diskDrives = new List<DiskDrive>();
            cdRomDrives = new List<CDRomDrive>();
            tapeDrives = new List<TapeDrive>();
            potsModems = new List<PotsModem>();
            desktopMonitors = new List<DesktopMonitor>();
            keyboard = new Keyboard();
            pointingDevices = new List<PointingDevice>();
            printers = new List<Printer>();
            networkAdapterConfigurations = new List<NetworkAdapterConfiguration>();
            usbControllers = new List<UsbController>();
            // The underscore is needed because a C# identifier cannot start with a digit.
            _1394Controllers = new List<Controllers1394>();
            logicalDisks = new List<LogicalDisk>();
        }

        #nullable enable
        /// <summary>
        /// The nullable context marks these properties as able to hold null; the nested classes
        /// below are back in the disabled context, so their strings carry no annotation.
        /// </summary>
        public ComputerSystem? computerSystem { get; set; }
        public Bios? bios { get; set; }
        public OperatingSystem? operatingSystem { get; set; }
        public Processor? processor { get; set; }
        public List<PhysicalMemory>? physicalMemory { get; set; }
        public PhysicalMemoryArray? physicalMemoryArray { get; set; }
        public List<FloppyDrive>? floppyDrives { get; set; }
        /// <summary>
        /// The constructor does not create this list, so code reading it must handle null on a
        /// fresh instance.
        /// </summary>
        public List<IdeController>? ideControllers { get; set; }
        public List<ScsiController>? scsiControllers { get; set; }
        public List<VideoController>? videoControllers { get; set; }
        public List<SoundDevice>? soundDevices { get; set; }
        public List<DiskDrive>? diskDrives { get; set; }
        public List<CDRomDrive>? cdRomDrives { get; set; }
        public List<TapeDrive>? tapeDrives { get; set; }
        public List<PotsModem>? potsModems { get; set; }
        public List<DesktopMonitor>? desktopMonitors { get; set; }
        public Keyboard? keyboard { get; set; }
        public List<PointingDevice>? pointingDevices { get; set; }
        public List<Printer>? printers { get; set; }
        public List<NetworkAdapterConfiguration>? networkAdapterConfigurations { get; set; }
        public List<UsbController>? usbControllers { get; set; }
        public List<Controllers1394>? _1394Controllers { get; set; }
        public List<LogicalDisk>? logicalDisks { get; set; }
        #nullable disable
        #region public classes

        /// <summary>
        /// SystemInformation.computerSystem also uses this type, so changing its members changes
        /// both payloads.
        /// </summary>
        public class ComputerSystem
        {
            public string model { get; set; }
            public string manufacturer { get; set; }
            public string serialNumber { get; set; }
        }

        public class Bios
        {
            public string biosVersion { get; set; }
            public string manufacturer { get; set; }
            public string releaseDate { get; set; }
        }

        public class OperatingSystem
        {
            public string caption { get; set; }
            public string version { get; set; }
            public string csdVersion { get; set; }
            public string installDate { get; set; }
            /// <summary>
            /// Memory and paging figures are kept as text, so any arithmetic on them needs parsing
            /// first and must handle empty or non-numeric values.
            /// </summary>
            public string freePhysicalMemory { get; set; }
            public string freeSpaceInPagingFiles { get; set; }
            public string freeVirtualMemory { get; set; }
            public string totalSwapSpaceSize { get; set; }
            public string totalVirtualMemorySize { get; set; }
            public string totalVisibleMemorySize { get; set; }
            public string sizeStoredInPagingFile { get; set; }
        }

        public class Processor
        {
            public string name { get; set; }
            public string currentClockSpeed { get; set; }
            public string l2CacheSize { get; set; }
            public string maxClockSpeed { get; set; }
        }

        public class PhysicalMemory
        {
            /// <summary>
            /// One entry per memory module in the physicalMemory list, and capacity is text rather
            /// than a number.
            /// </summary>
            public string capacity { get; set; }
            public string memoryType { get; set; }
            public string typeDetail { get; set; }
            public string deviceLocator { get; set; }
        }

        public class PhysicalMemoryArray
        {
            /// <summary>
            /// A single text value on one object, not a collection, unlike physicalMemory.
            /// </summary>
            public string memoryDevices { get; set; }
        }

        /// <summary>
        /// FloppyDrive, IdeController and ScsiController have identical members but are distinct
        /// types, so an instance of one cannot be stored in another's list.
        /// </summary>
        public class FloppyDrive
        {
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class IdeController
        {
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class ScsiController
        {
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class VideoController
        {
            public string caption { get; set; }
            public string adapterRam { get; set; }
            public string installedDisplayDriver { get; set; }
            public string driverVersion { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class SoundDevice
        {
            public string name { get; set; }
            public string productName { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class DiskDrive
        {
            public string name { get; set; }
            public string description { get; set; }
            public string interfaceType { get; set; }
            public string size { get; set; }
            public string model { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class CDRomDrive
        {
            public string name { get; set; }
            public string description { get; set; }
            public string mediaType { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        /// <summary>
        /// Has the same members as DiskDrive but is a separate type, so disk and tape entries stay
        /// in their own lists.
        /// </summary>
        public class TapeDrive
        {
            public string name { get; set; }
            public string description { get; set; }
            public string interfaceType { get; set; }
            public string size { get; set; }
            public string model { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class PotsModem
        {
            public string name { get; set; }
            public string description { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        /// <summary>
        /// Unlike the other device classes, this one carries systemName alongside its identifiers.
        /// </summary>
        public class DesktopMonitor
        {
            public string monitorManufacturer { get; set; }
            public string monitorType { get; set; }
            public string systemName { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        /// <summary>
        /// A single object rather than a list, so a snapshot holds only one keyboard.
        /// </summary>
        public class Keyboard
        {
            public string description { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class PointingDevice
        {
            public string description { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class Printer
        {
            public string driverName { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        /// <summary>
        /// Has no deviceId or pnpDeviceId, so adapters can be told apart only by their description
        /// and MAC address text.
        /// </summary>
        public class NetworkAdapterConfiguration
        {
            public string description { get; set; }
            public string macAddress { get; set; }
        }

        public class UsbController
        {
            public string manufacturer { get; set; }
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        /// <summary>
        /// Its members match UsbController, and the digits sit at the end of the type name because
        /// a type name cannot begin with one either.
        /// </summary>
        public class Controllers1394
        {
            public string manufacturer { get; set; }
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        /// <summary>
        /// Logical volumes are listed separately from the physical diskDrives entries; size and
        /// freeSpace are text.
        /// </summary>
        public class LogicalDisk
        {
            public string name { get; set; }
            public string size { get; set; }
            public string freeSpace { get; set; }
            public string fileSystem { get; set; }
            public string driveType { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        #endregion
    }
}
