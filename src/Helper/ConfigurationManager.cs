/*
 * Gathers a hardware and software inventory of the local Windows machine through WMI queries on
 * root\CIMV2 and copies selected properties into CurrentSystemConfiguration model objects. Every
 * getter shares one static ManagementObjectSearcher. When that field is null, the getter connects
 * it first, then sets its own WQL query and reads the results. GetCurrentConfiguration connects
 * once, runs all the getters in a fixed sequence over that single connection and disposes it at
 * the end. Each getter logs and swallows its own exceptions, so callers receive partly filled or
 * empty results rather than exceptions.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;

namespace Torritix.SupportAssist.Client.Plugin.Esupport.Helper
{
    /// <summary>
    /// Coverage tools skip the whole class; every public member queries WMI on the running machine.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class ConfigurationManager
    {
        #region Private Members
        /// <summary>
        /// The one connection used by every query in the class. Null means no searcher is open.
        /// InitializeWMIConnection creates it and DisposeWMiConnection resets it to null. Each
        /// getter overwrites Query before calling Get, so a result always belongs to the query
        /// assigned just before it. Nothing in the class synchronizes access, so concurrent callers
        /// would share and overwrite this single instance.
        /// </summary>
        static ManagementObjectSearcher searcher;
        /// <summary>
        /// Resolved once for the type. Every catch block in the class writes only the exception
        /// message through it, not the stack trace.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConfigurationManager), null);

        /// <summary>
        /// Holds the object built by the latest GetCurrentConfiguration call. It is replaced at the
        /// start of each call and read only as that call's return value.
        /// </summary>
        private static CurrentSystemConfiguration systemConfiguration { get; set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a fresh searcher bound to the local root\CIMV2 namespace and connects it eagerly,
        /// so a connection failure is thrown from here rather than from the first Get call.
        /// GetCurrentConfiguration calls it unconditionally; each getter calls it only when the
        /// field is null.
        /// </summary>
        private static void InitializeWMIConnection()
        {
            // A searcher left open by a standalone getter is released first. The searcher is
            // assigned before Connect(). If Connect() throws, the field is already non-null, so
            // the finally block in GetCurrentConfiguration still disposes it.
            searcher?.Dispose();
            searcher = new ManagementObjectSearcher();
            // The path names no machine, so the scope targets the local computer.
            ManagementScope scope = new ManagementScope(@"root\CIMV2");
            // The timeout is 20 seconds. Authentication stays at the current level, and no extra
            // privileges are enabled for the WMI calls.
            ConnectionOptions connection = new ConnectionOptions
            {
                Timeout = new TimeSpan(0, 0, 20),
                Authentication = AuthenticationLevel.Unchanged,
                EnablePrivileges = false
            };
            scope.Options = connection;
            searcher.Scope = scope;
            searcher.Scope.Connect();
        }
        /// <summary>
        /// Releases the shared searcher. It dereferences the field without a null check, so the
        /// caller must confirm the field is non-null first, as GetCurrentConfiguration does.
        /// </summary>
        private static void DisposeWMiConnection()
        {
            searcher.Dispose();
            // Clearing the field makes the null checks in the getters open a new connection
            // instead of using the disposed searcher.
            searcher = null;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Builds a complete snapshot by connecting once and then calling each getter in turn over
        /// the shared searcher. Each getter catches its own exceptions, so one failing WMI class
        /// leaves only its member empty while the others still fill in. In practice the outer catch
        /// sees a failure to connect; no getter runs then, and the returned object holds only its
        /// constructed defaults.
        /// </summary>
        public static CurrentSystemConfiguration GetCurrentConfiguration()
        {
            // A new object on every call, so values from an earlier call are never mixed in. A
            // reference a caller kept from a previous call still points to its own, separate
            // object.
            systemConfiguration = new CurrentSystemConfiguration();
            try
            {
                // Connects unconditionally, replacing any searcher left from an earlier standalone
                // call. Every getter below therefore finds the field set and skips its own
                // connect.
                InitializeWMIConnection();
                // The getters pass no data to one another. Each one only replaces the query on the
                // shared searcher, so their sequence matters only for the shared connection and
                // not for the results.
                systemConfiguration.computerSystem = GetComputerSystem();
                systemConfiguration.bios = GetBios();
                systemConfiguration.operatingSystem = GetOperatingSystem();
                systemConfiguration.processor = GetProcessor();
                systemConfiguration.physicalMemory = GetPhysicalMemory();
                systemConfiguration.physicalMemoryArray = GetPhysicalMemoryArray();
                systemConfiguration.ideControllers = GetIdeControllers();
                systemConfiguration.scsiControllers = GetScsiControllers();
                systemConfiguration.videoControllers = GetVideoControllers();
                systemConfiguration.soundDevices = GetSoundDevices();
                systemConfiguration.diskDrives = GetDiskDrives();
                systemConfiguration.cdRomDrives = GetCdRomDrives();
                systemConfiguration.tapeDrives = GetTapeDrives();
                systemConfiguration.potsModems = GetModems();
                systemConfiguration.desktopMonitors = GetMonitors();
                systemConfiguration.keyboard = GetKeyboard();
                systemConfiguration.pointingDevices = GetPointingDevices();
                systemConfiguration.printers = GetPrinters();
                systemConfiguration.networkAdapterConfigurations = GetNetworkAdapters();
                systemConfiguration.usbControllers = GetUsbControllers();
                systemConfiguration._1394Controllers = Get1394Controllers();
                systemConfiguration.logicalDisks = GetLogicalDisks();

            }
            catch (Exception ex)
            {
                // Logged and swallowed; the caller still receives systemConfiguration, filled as
                // far as the getters got before the failure.
                Logger.Error($"An exception occurred while executing runasAdmin : {ex.Message}");
            }
            finally
            {
                // DisposeWMiConnection does not check for null itself. The guard skips it when the
                // field was never assigned.
                if (searcher != null)
                {
                    DisposeWMiConnection();
                }
            }
            // Returned even after an exception. Members whose getter never ran keep whatever
            // default the model type gives them.
            return systemConfiguration;
        }
        /// <summary>
        /// Fills one ComputerSystem from two WMI classes: manufacturer and model from
        /// Win32_ComputerSystem, serial number from Win32_SystemEnclosure. It can be called on its
        /// own, and getSystemInformation also calls it.
        /// </summary>
        public static CurrentSystemConfiguration.ComputerSystem GetComputerSystem()
        {
            var computerSystem = new CurrentSystemConfiguration.ComputerSystem();
            try
            {
                // Connect only when no searcher exists, that is, when called standalone or after
                // GetCurrentConfiguration has disposed it. Inside GetCurrentConfiguration the
                // field is already set and this is skipped. Every getter below uses the same
                // check.
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                // SELECT * retrieves every property of the class, though only two are read here.
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                // If several instances come back, each pass overwrites the same fields, so the
                // last one enumerated wins. With no instances the fields stay unset.
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // A null WMI property becomes an empty string, never null. Every property read
                    // in this class follows the same pattern.
                    computerSystem.manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty;
                    computerSystem.model = queryObj["Model"] != null ? queryObj["Model"].ToString() : string.Empty;
                }
                // Reassigning Query reuses the already connected searcher for the second class.
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_SystemEnclosure");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // With several enclosures, only the serial number of the last one enumerated
                    // is kept.
                    computerSystem.serialNumber = queryObj["SerialNumber"] != null ? queryObj["SerialNumber"].ToString() : string.Empty;
                }
            }
            catch (Exception ex)
            {
                // If the enclosure query fails, the manufacturer and model already read from the
                // first query are kept in the returned object.
                Logger.Error($"An exception occurred while executing HasAdminPrivilege : {ex.Message}");
            }
            // After any failure, the object comes back with whatever fields were set before it.
            return computerSystem;
        }
        /// <summary>
        /// Reads the SMBIOS version string, manufacturer and release date. System.Management
        /// returns ReleaseDate as CIM datetime text, and it is stored as that raw string with no
        /// DateTime conversion.
        /// </summary>
        public static CurrentSystemConfiguration.Bios GetBios()
        {
            var bios = new CurrentSystemConfiguration.Bios();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_BIOS");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // As in GetComputerSystem, the last instance wins if more than one is
                    // returned.
                    bios.biosVersion = queryObj["SMBIOSBIOSVersion"] != null ? queryObj["SMBIOSBIOSVersion"].ToString() : string.Empty;
                    bios.manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty;
                    bios.releaseDate = queryObj["ReleaseDate"] != null ? queryObj["ReleaseDate"].ToString() : string.Empty;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"An exception occurred while getting BIOS : {e.Message}");
            }
            return bios;
        }
        /// <summary>
        /// Maps each Win32_OperatingSystem instance through GetOperatingSystemlist. Each result
        /// replaces the previous one, so only the last is returned. With no instances, or an error
        /// before the first mapping, the freshly constructed object comes back.
        /// </summary>
        public static CurrentSystemConfiguration.OperatingSystem GetOperatingSystem()
        {
            var operatingSystem = new CurrentSystemConfiguration.OperatingSystem();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // The whole object is replaced rather than its fields set one by one. If
                    // mapping throws partway, the assignment never happens and the previous value
                    // stays intact.
                    operatingSystem = GetOperatingSystemlist(queryObj);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"An exception occurred while getting OperatingSystem : {e.Message}");
            }
            return operatingSystem;
        }
        /// <summary>
        /// Maps one Win32_OperatingSystem instance to the model. The memory and paging figures are
        /// kept as the numeric text WMI returns, which is in kilobytes for these properties.
        /// InstallDate stays as CIM datetime text.
        /// </summary>
        private static CurrentSystemConfiguration.OperatingSystem GetOperatingSystemlist(ManagementBaseObject queryObj)
        {
            return new CurrentSystemConfiguration.OperatingSystem
            {
                caption = queryObj["Caption"] != null ? queryObj["Caption"].ToString() : string.Empty,
                version = queryObj["Version"] != null ? queryObj["Version"].ToString() : string.Empty,
                csdVersion = queryObj["CSDVersion"] != null ? queryObj["CSDVersion"].ToString() : string.Empty,
                installDate = queryObj["InstallDate"] != null ? queryObj["InstallDate"].ToString() : string.Empty,
                freePhysicalMemory = queryObj["FreePhysicalMemory"] != null ? queryObj["FreePhysicalMemory"].ToString() : string.Empty,
                freeSpaceInPagingFiles = queryObj["FreeSpaceInPagingFiles"] != null ? queryObj["FreeSpaceInPagingFiles"].ToString() : string.Empty,
                freeVirtualMemory = queryObj["FreeVirtualMemory"] != null ? queryObj["FreeVirtualMemory"].ToString() : string.Empty,
                totalSwapSpaceSize = queryObj["TotalSwapSpaceSize"] != null ? queryObj["TotalSwapSpaceSize"].ToString() : string.Empty,
                totalVirtualMemorySize = queryObj["TotalVirtualMemorySize"] != null ? queryObj["TotalVirtualMemorySize"].ToString() : string.Empty,
                totalVisibleMemorySize = queryObj["TotalVisibleMemorySize"] != null ? queryObj["TotalVisibleMemorySize"].ToString() : string.Empty,
                sizeStoredInPagingFile = queryObj["SizeStoredInPagingFiles"] != null ? queryObj["SizeStoredInPagingFiles"].ToString() : string.Empty
            };
        }
        /// <summary>
        /// Reads the name, clock speeds and L2 cache size. Clock speeds are in megahertz and
        /// L2CacheSize in kilobytes, both kept as numeric text. WMI returns one instance per
        /// processor socket, and the loop overwrites a single object, so only the last socket
        /// enumerated survives.
        /// </summary>
        public static CurrentSystemConfiguration.Processor GetProcessor()
        {
            var processor = new CurrentSystemConfiguration.Processor();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_Processor");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    processor.name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty;
                    processor.currentClockSpeed = queryObj["CurrentClockSpeed"] != null ? queryObj["CurrentClockSpeed"].ToString() : string.Empty;
                    processor.l2CacheSize = queryObj["L2CacheSize"] != null ? queryObj["L2CacheSize"].ToString() : string.Empty;
                    processor.maxClockSpeed = queryObj["MaxClockSpeed"] != null ? queryObj["MaxClockSpeed"].ToString() : string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetProcessor : {ex.Message}");
            }
            return processor;
        }
        /// <summary>
        /// Returns one entry per memory module, in enumeration order. An empty list means no
        /// instances, or an error before the first one. If a later instance throws, the modules
        /// already added are still returned. The other list-returning getters behave the same way.
        /// </summary>
        public static List<CurrentSystemConfiguration.PhysicalMemory> GetPhysicalMemory()
        {
            List<CurrentSystemConfiguration.PhysicalMemory> physicalMemory = new List<CurrentSystemConfiguration.PhysicalMemory>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // TrimEnd strips trailing whitespace, and this is the only getter that applies
                    // it. Capacity is the byte count as text. MemoryType and TypeDetail stay as
                    // raw numeric values and are not translated here.
                    physicalMemory.Add(new CurrentSystemConfiguration.PhysicalMemory
                    {
                        capacity = queryObj["Capacity"] != null ? queryObj["Capacity"].ToString().TrimEnd() : string.Empty,
                        memoryType = queryObj["MemoryType"] != null ? queryObj["MemoryType"].ToString().TrimEnd() : string.Empty,
                        typeDetail = queryObj["TypeDetail"] != null ? queryObj["TypeDetail"].ToString().TrimEnd() : string.Empty,
                        deviceLocator = queryObj["DeviceLocator"] != null ? queryObj["DeviceLocator"].ToString().TrimEnd() : string.Empty
                    });
                }

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetPhysicalMemory : {ex.Message}");
            }
            return physicalMemory;
        }
        /// <summary>
        /// Reports the MemoryDevices count as text. With several arrays, the last one enumerated
        /// overwrites the earlier counts instead of being added to them.
        /// </summary>
        public static CurrentSystemConfiguration.PhysicalMemoryArray GetPhysicalMemoryArray()
        {
            CurrentSystemConfiguration.PhysicalMemoryArray physicalMemoryArray = new CurrentSystemConfiguration.PhysicalMemoryArray();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_PhysicalMemoryArray");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // ToString turns the numeric count into text, such as "4" for four slots.
                    physicalMemoryArray.memoryDevices = queryObj["MemoryDevices"] != null ? queryObj["MemoryDevices"].ToString() : string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetPhysicalMemoryArray : {ex.Message}");
            }
            return physicalMemoryArray;
        }
        /// <summary>
        /// One entry per IDE controller, with the name, DeviceID and PNPDeviceID copied unchanged.
        /// </summary>
        public static List<CurrentSystemConfiguration.IdeController> GetIdeControllers()
        {
            List<CurrentSystemConfiguration.IdeController> ideControllers = new List<CurrentSystemConfiguration.IdeController>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_IDEController");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    ideControllers.Add(new CurrentSystemConfiguration.IdeController
                    {
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetIdeControllers : {ex.Message}");
            }
            return ideControllers;
        }
        /// <summary>
        /// Same shape as GetIdeControllers, applied to Win32_SCSIController instances.
        /// </summary>
        public static List<CurrentSystemConfiguration.ScsiController> GetScsiControllers()
        {
            List<CurrentSystemConfiguration.ScsiController> scsiControllers = new List<CurrentSystemConfiguration.ScsiController>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_SCSIController");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    scsiControllers.Add(new CurrentSystemConfiguration.ScsiController
                    {
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetScsiControllers : {ex.Message}");
            }
            return scsiControllers;
        }
        /// <summary>
        /// One entry per video controller. AdapterRAM is kept as the byte count in text form, and
        /// the driver properties are copied as WMI reports them.
        /// </summary>
        public static List<CurrentSystemConfiguration.VideoController> GetVideoControllers()
        {
            List<CurrentSystemConfiguration.VideoController> videoControllers = new List<CurrentSystemConfiguration.VideoController>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_VideoController");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    videoControllers.Add(new CurrentSystemConfiguration.VideoController
                    {
                        caption = queryObj["Caption"] != null ? queryObj["Caption"].ToString() : string.Empty,
                        adapterRam = queryObj["AdapterRAM"] != null ? queryObj["AdapterRAM"].ToString() : string.Empty,
                        installedDisplayDriver = queryObj["InstalledDisplayDrivers"] != null ? queryObj["InstalledDisplayDrivers"].ToString() : string.Empty,
                        driverVersion = queryObj["DriverVersion"] != null ? queryObj["DriverVersion"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetVideoControllers : {ex.Message}");
            }
            return videoControllers;
        }
        /// <summary>
        /// One entry per sound device, with both the name and the product name kept as separate
        /// strings.
        /// </summary>
        public static List<CurrentSystemConfiguration.SoundDevice> GetSoundDevices()
        {
            List<CurrentSystemConfiguration.SoundDevice> soundDevices = new List<CurrentSystemConfiguration.SoundDevice>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_SoundDevice");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    soundDevices.Add(new CurrentSystemConfiguration.SoundDevice
                    {
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        productName = queryObj["ProductName"] != null ? queryObj["ProductName"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetSoundDevices : {ex.Message}");
            }
            return soundDevices;
        }
        /// <summary>
        /// One entry per physical disk. Size is the byte count as text.
        /// </summary>
        public static List<CurrentSystemConfiguration.DiskDrive> GetDiskDrives()
        {
            List<CurrentSystemConfiguration.DiskDrive> diskDrives = new List<CurrentSystemConfiguration.DiskDrive>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // GetDiskDriveslist wraps each instance in a one-element list, so AddRange
                    // adds exactly one entry per drive.
                    diskDrives.AddRange(GetDiskDriveslist(queryObj));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetDiskDrives : {ex.Message}");
            }
            return diskDrives;
        }
        /// <summary>
        /// Builds a one-element list from a single instance. If any property read throws, no entry
        /// is added for that drive, and the exception ends the loop in GetDiskDrives, where it is
        /// caught.
        /// </summary>
        private static List<CurrentSystemConfiguration.DiskDrive> GetDiskDriveslist(ManagementBaseObject queryObj)
        {
            return new List<CurrentSystemConfiguration.DiskDrive>
                    {
                        new CurrentSystemConfiguration.DiskDrive
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            interfaceType = queryObj["InterfaceType"] != null ? queryObj["InterfaceType"].ToString() : string.Empty,
                            size = queryObj["Size"] != null ? queryObj["Size"].ToString() : string.Empty,
                            model = queryObj["Model"] != null ? queryObj["Model"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                        }

                    };
        }
        /// <summary>
        /// One entry per optical drive. MediaType is stored as the text WMI returns.
        /// </summary>
        public static List<CurrentSystemConfiguration.CDRomDrive> GetCdRomDrives()
        {
            List<CurrentSystemConfiguration.CDRomDrive> cdRomDrives = new List<CurrentSystemConfiguration.CDRomDrive>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_CDROMDrive");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    cdRomDrives.Add(new CurrentSystemConfiguration.CDRomDrive
                    {
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                        mediaType = queryObj["MediaType"] != null ? queryObj["MediaType"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetCdRomDrives : {ex.Message}");
            }
            return cdRomDrives;
        }
        /// <summary>
        /// Follows the same pattern as GetDiskDrives: each Win32_TapeDrive instance passes through
        /// TapeDrivelist.
        /// </summary>
        public static List<CurrentSystemConfiguration.TapeDrive> GetTapeDrives()
        {
            List<CurrentSystemConfiguration.TapeDrive> tapeDrives = new List<CurrentSystemConfiguration.TapeDrive>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_TapeDrive");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // TapeDrivelist returns exactly one element, so each tape drive adds one
                    // entry.
                    tapeDrives.AddRange(TapeDrivelist(queryObj));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetTapeDrives : {ex.Message}");
            }
            return tapeDrives;
        }
        /// <summary>
        /// Applies the same null-to-empty mapping as GetDiskDriveslist to a single Win32_TapeDrive
        /// instance.
        /// </summary>
        private static List<CurrentSystemConfiguration.TapeDrive> TapeDrivelist(ManagementBaseObject queryObj)
        {
            return new List<CurrentSystemConfiguration.TapeDrive>
                    {
                        new CurrentSystemConfiguration.TapeDrive
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            interfaceType = queryObj["InterfaceType"] != null ? queryObj["InterfaceType"].ToString() : string.Empty,
                            size = queryObj["Size"] != null ? queryObj["Size"].ToString() : string.Empty,
                            model = queryObj["Model"] != null ? queryObj["Model"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                        }

                    };
        }
        /// <summary>
        /// One entry per Win32_POTSModem instance. A machine with no such modems gets an empty
        /// list.
        /// </summary>
        public static List<CurrentSystemConfiguration.PotsModem> GetModems()
        {
            List<CurrentSystemConfiguration.PotsModem> potsModems = new List<CurrentSystemConfiguration.PotsModem>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_POTSModem");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    potsModems.Add(new CurrentSystemConfiguration.PotsModem
                    {
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetModems : {ex.Message}");
            }
            return potsModems;
        }
        /// <summary>
        /// One entry per Win32_DesktopMonitor instance. SystemName is the name of the computer the
        /// monitor belongs to.
        /// </summary>
        public static List<CurrentSystemConfiguration.DesktopMonitor> GetMonitors()
        {
            List<CurrentSystemConfiguration.DesktopMonitor> desktopMonitors = new List<CurrentSystemConfiguration.DesktopMonitor>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_DesktopMonitor");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    desktopMonitors.Add(new CurrentSystemConfiguration.DesktopMonitor
                    {
                        monitorManufacturer = queryObj["MonitorManufacturer"] != null ? queryObj["MonitorManufacturer"].ToString() : string.Empty,
                        monitorType = queryObj["MonitorType"] != null ? queryObj["MonitorType"].ToString() : string.Empty,
                        systemName = queryObj["SystemName"] != null ? queryObj["SystemName"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetMonitors : {ex.Message}");
            }
            return desktopMonitors;
        }
        /// <summary>
        /// Returns a single keyboard. With several keyboards, each instance replaces the previous
        /// object, so only the last one enumerated is kept. With none, the default object comes
        /// back.
        /// </summary>
        public static CurrentSystemConfiguration.Keyboard GetKeyboard()
        {
            CurrentSystemConfiguration.Keyboard keyboard = new CurrentSystemConfiguration.Keyboard();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_Keyboard");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // Assigning a new object, rather than setting fields, means a failed read
                    // keeps the previous instance's object.
                    keyboard = new CurrentSystemConfiguration.Keyboard
                    {
                        description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetKeyboard : {ex.Message}");
            }
            return keyboard;
        }
        /// <summary>
        /// One entry per pointing device; unlike GetKeyboard, every device is kept.
        /// </summary>
        public static List<CurrentSystemConfiguration.PointingDevice> GetPointingDevices()
        {
            List<CurrentSystemConfiguration.PointingDevice> pointingDevices = new List<CurrentSystemConfiguration.PointingDevice>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_PointingDevice");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    pointingDevices.Add(new CurrentSystemConfiguration.PointingDevice
                    {
                        description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetPointingDevices : {ex.Message}");
            }
            return pointingDevices;
        }
        /// <summary>
        /// One entry per printer WMI lists, keeping the driver name and both device identifiers.
        /// </summary>
        public static List<CurrentSystemConfiguration.Printer> GetPrinters()
        {
            List<CurrentSystemConfiguration.Printer> printers = new List<CurrentSystemConfiguration.Printer>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_Printer");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    printers.Add(new CurrentSystemConfiguration.Printer
                    {
                        driverName = queryObj["DriverName"] != null ? queryObj["DriverName"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetPrinters : {ex.Message}");
            }
            return printers;
        }
        /// <summary>
        /// One entry per adapter configuration, including configurations with no MAC address; those
        /// end up with an empty macAddress.
        /// </summary>
        public static List<CurrentSystemConfiguration.NetworkAdapterConfiguration> GetNetworkAdapters()
        {
            List<CurrentSystemConfiguration.NetworkAdapterConfiguration> networkAdapters = new List<CurrentSystemConfiguration.NetworkAdapterConfiguration>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    networkAdapters.Add(new CurrentSystemConfiguration.NetworkAdapterConfiguration
                    {
                        description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                        macAddress = queryObj["MACAddress"] != null ? queryObj["MACAddress"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetNetworkAdapters : {ex.Message}");
            }
            return networkAdapters;
        }
        /// <summary>
        /// One entry per USB controller, with the manufacturer and name alongside both identifiers.
        /// </summary>
        public static List<CurrentSystemConfiguration.UsbController> GetUsbControllers()
        {
            List<CurrentSystemConfiguration.UsbController> usbControllers = new List<CurrentSystemConfiguration.UsbController>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_USBController");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    usbControllers.Add(new CurrentSystemConfiguration.UsbController
                    {
                        manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty,
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetUsbControllers : {ex.Message}");
            }
            return usbControllers;
        }
        /// <summary>
        /// Same shape as GetUsbControllers, applied to Win32_1394Controller instances.
        /// </summary>
        public static List<CurrentSystemConfiguration.Controllers1394> Get1394Controllers()
        {
            List<CurrentSystemConfiguration.Controllers1394> controllers1394 = new List<CurrentSystemConfiguration.Controllers1394>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_1394Controller");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    controllers1394.Add(new CurrentSystemConfiguration.Controllers1394
                    {
                        manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty,
                        name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing Get1394Controllers : {ex.Message}");
            }
            return controllers1394;
        }
        /// <summary>
        /// One entry per logical disk. Size and FreeSpace are byte counts as text, and DriveType is
        /// the numeric WMI value as text. A drive without media reports null sizes, which become
        /// empty strings here.
        /// </summary>
        public static List<CurrentSystemConfiguration.LogicalDisk> GetLogicalDisks()
        {
            List<CurrentSystemConfiguration.LogicalDisk> logiclDisk = new List<CurrentSystemConfiguration.LogicalDisk>();
            try
            {
                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_LogicalDisk");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // logicaldisklist always returns exactly one element per instance.
                    logiclDisk.AddRange(logicaldisklist(queryObj));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred while executing GetLogicalDisks : {ex.Message}");
            }
            return logiclDisk;
        }
        /// <summary>
        /// Maps one Win32_LogicalDisk instance with the same null-to-empty rule used throughout the
        /// class.
        /// </summary>
        private static List<CurrentSystemConfiguration.LogicalDisk> logicaldisklist(ManagementBaseObject queryObj)
        {
            return new List<CurrentSystemConfiguration.LogicalDisk>
                    {
                        new CurrentSystemConfiguration.LogicalDisk
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            size = queryObj["Size"] != null ? queryObj["Size"].ToString() : string.Empty,
                            freeSpace = queryObj["FreeSpace"] != null ? queryObj["FreeSpace"].ToString() : string.Empty,
                            fileSystem = queryObj["FileSystem"] != null ? queryObj["FileSystem"].ToString() : string.Empty,
                            driveType = queryObj["DriveType"] != null ? queryObj["DriveType"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty
                        }

                    };
        }
        /// <summary>
        /// Builds a summary: space on the system drive, taken from DriveInfo, free physical memory,
        /// taken from WMI, and the computer identity from GetComputerSystem. It uses the shared
        /// searcher and connects it if the field is null.
        /// </summary>
        public static Models.SystemInformation getSystemInformation()
        {
            Models.SystemInformation systemInformation = new Models.SystemInformation();
            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                // %SystemDrive% normally expands to something like "C:". If the variable is
                // undefined, the text comes back unchanged, its first character is "%", no drive
                // matches, and the three space fields stay unset.
                var localDrive = Environment.ExpandEnvironmentVariables("%SystemDrive%");
                foreach (DriveInfo dinfo in allDrives)
                {
                    // Compares the drive letter, the first character of the drive name ("C" for
                    // "C:\"). The comparison is ordinal and case-sensitive.
                    if (dinfo.Name.StartsWith(localDrive.Substring(0, 1), StringComparison.Ordinal))
                    {
                        // 1073741824 is 2^30, so bytes become binary gigabytes rounded to two
                        // places. For example, a TotalSize of 536870912000 bytes gives 500,
                        // formatted as "500GB". ToString uses the current culture, so the decimal
                        // separator can be a comma.
                        systemInformation.totalSpace = Math.Round((double)dinfo.TotalSize / 1073741824, 2).ToString() + "GB";
                        systemInformation.freeSpace = Math.Round((double)dinfo.TotalFreeSpace / 1073741824, 2).ToString() + "GB";
                        // Used space is the difference of the two already rounded figures, not a
                        // rounding of the raw byte difference, and the result is not rounded again
                        // before formatting.
                        systemInformation.usedSpace = (Math.Round((double)dinfo.TotalSize / 1073741824, 2) - Math.Round((double)dinfo.TotalFreeSpace / 1073741824, 2)).ToString() + "GB";
                        // Stops at the first drive whose name starts with the system drive letter.
                        break;
                    }
                }

                if (searcher == null)
                {
                    InitializeWMIConnection();
                }
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    string freephysicalmemory = queryObj["FreePhysicalMemory"] != null ? queryObj["FreePhysicalMemory"].ToString() : string.Empty;
                    // FreePhysicalMemory is in kilobytes, and 1048576 is 2^20, so the quotient is
                    // in binary gigabytes. For example, 8388608 KB gives 8 and "8GB". A null
                    // property becomes an empty string, which makes double.Parse throw; control
                    // then jumps to the catch, and computerSystem is left unfilled.
                    systemInformation.freeMemory = Math.Round((double.Parse(freephysicalmemory) / 1048576), 2).ToString() + "GB";
                }
                // Runs last, so it is skipped whenever a drive or memory step throws. It reuses
                // the searcher connected above.
                systemInformation.computerSystem = GetComputerSystem();
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their values, and the rest stay at the
                // model's defaults.
                Logger.Error($"An exception occurred while executing getSystemInformation : {ex.Message}");
            }

            return systemInformation;
        }
        #endregion

    }
}
