/*
 * Detects the hardware on the machine and turns each device it finds into a diagnostic module.
 * Each scan method gathers a list of DeviceInfo records from the Hardware.Info library, WMI
 * queries, System.Net network interfaces or NAudio endpoints. GetModulesList then wraps each
 * record in a diagnostic of the requested type by passing it to that type's constructor.
 * BuildCoreDiagnosticList and BuildDiagnosticList each run a fixed set of scans in one pass. In
 * background mode, one category runs per call, picked by stepping through a name list whose
 * progress is kept in a JSON file in the save folder.
 */
using Hardware.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text.Json;
using UIResourcesShared;

namespace ModuleDiagnostic
{
    public class HardwareDetection
    {
        public HardwareDetection() { }

        /// <summary>
        /// All HardwareDetection objects share this one static instance. Each scan that reads from
        /// it first calls the matching Refresh method, so the lists it reads come from that call
        /// rather than from construction time.
        /// </summary>
        private static readonly HardwareInfo hardwareInfo = new(true);

        /// <summary>
        /// Without background mode, every call scans all seven core categories in the order below.
        /// With it, the list holds only the modules of the one category that SetupTest picks.
        /// </summary>
        public List<GenericDiagnostic> BuildCoreDiagnosticList(bool backgroundRunMode = false)
        {
            List<GenericDiagnostic> listOfDiagnostics = new();

            if (backgroundRunMode)
            {
                // SetupTest fills the list through the ref parameter and also advances the
                // progress file saved on disk, so two background calls in a row scan different
                // categories.
                SetupTest(ref listOfDiagnostics);
                return listOfDiagnostics;
            }

            listOfDiagnostics.AddRange(GetModulesList<Bluetooth>(BluetoothScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Wired>(WiredScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Wireless>(WirelessScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Storage>(StorageScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<UnifiedMemoryTest>(MemoryScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Cpu>(CpuScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Video>(VideoScanInfo));

            return listOfDiagnostics;
        }

        /// <summary>
        /// Combined with the folder from LogContext to give the path of a JSON array holding the
        /// type names of categories already scanned in background mode.
        /// </summary>
        private const string RanModulesSaveFile = "ran_modules.json";

        // Sub modules that got tested on the memory
        private List<string> RanModules = new();

        /// <summary>
        /// Core models for test
        /// </summary>
        private void SetupTest(ref List<GenericDiagnostic> diagnosticList)
        {
            // Base Diagnostic List with all hardware modules
            List<string> totalDiagnosticList = new List<string> {
                typeof(Bluetooth).Name,
                typeof(Wired).Name,
                typeof(Wireless).Name,
                typeof(Storage).Name,
                typeof(UnifiedMemoryTest).Name,
                typeof(Cpu).Name,
                typeof(Video).Name,
            };

            // Fills RanModules from disk. For example, if the file holds ["Bluetooth","Wired"],
            // both names are removed below and this call scans Wireless.
            LoadRanMemoryModules();

            // Check if all ran
            if (RanModules.Count == totalDiagnosticList.Count)
                RanModules.Clear();

            // check sub modules
            foreach (string subModule in RanModules)
                totalDiagnosticList.Remove(subModule);


            // The first name left in the list decides the category, so the order of
            // totalDiagnosticList above sets the order of the rotation.
            string diagnosticRunName = totalDiagnosticList[0];

            // The case labels use nameof on the same types whose typeof(...).Name filled the list,
            // so each name in the list has a matching case.
            switch (diagnosticRunName)
            {
                case nameof(Bluetooth):
                    diagnosticList.AddRange(GetModulesList<Bluetooth>(BluetoothScanInfo));
                    break;
                case nameof(Wired):
                    diagnosticList.AddRange(GetModulesList<Wired>(WiredScanInfo));
                    break;
                case nameof(Wireless):
                    diagnosticList.AddRange(GetModulesList<Wireless>(WirelessScanInfo));
                    break;
                case nameof(Storage):
                    diagnosticList.AddRange(GetModulesList<Storage>(StorageScanInfo));
                    break;
                case nameof(UnifiedMemoryTest):
                    diagnosticList.AddRange(GetModulesList<UnifiedMemoryTest>(MemoryScanInfo));
                    break;
                case nameof(Cpu):
                    diagnosticList.AddRange(GetModulesList<Cpu>(CpuScanInfo));
                    break;
                case nameof(Video):
                    diagnosticList.AddRange(GetModulesList<Video>(VideoScanInfo));
                    break;
            }

            // Save the current submodule that ran for the memory
            RanModules.Add(diagnosticRunName);
            // Saving after every call is what lets the next background call move on. The file
            // grows by one name per call until the reset above.
            SaveRanModules();
        }

        /// <summary>
        /// Reads the saved category names into RanModules, first creating the file from the current
        /// list if it does not exist yet.
        /// </summary>
        private void LoadRanMemoryModules()
        {
            // The path is rebuilt from LogContext on every load and save, not cached.
            string savePath = InitializeRanModulesSave();

            // ran modules doesnt exist
            if (!File.Exists(savePath))
                SaveRanModules();

            try
            {
                string jsonContent = File.ReadAllText(savePath);
                // Content that parses to JSON null leaves RanModules as it was, and so does a read
                // or parse error, which is only written to the console.
                List<string>? loadedDiagnostics = JsonSerializer.Deserialize<List<string>?>(jsonContent);

                if (loadedDiagnostics != null)
                    RanModules = loadedDiagnostics;
            }
            catch (Exception ex) { Console.WriteLine("Error loading ran memory submodules: " + ex.Message); }
        }

        /// <summary>
        /// Overwrites the file with indented JSON of RanModules. It has no try block, so a write
        /// error reaches the caller.
        /// </summary>
        public void SaveRanModules()
        {
            string savePath = InitializeRanModulesSave();

            var options = new JsonSerializerOptions { WriteIndented = true };
            string jsonString = JsonSerializer.Serialize(RanModules, options);

            File.WriteAllText(savePath, jsonString);
        }

        private string InitializeRanModulesSave()
        {
            string saveFolder = LogContext.Instance.InitializeSaveFolder();
            return Path.Combine(saveFolder, RanModulesSaveFile);
        }

        /// <summary>
        /// Scans a different set than the core list: audio input and output are added, Bluetooth is
        /// left out, and all eight categories run in one pass.
        /// </summary>
        public List<GenericDiagnostic> BuildDiagnosticList()
        {
            List<GenericDiagnostic> listOfDiagnostics = new();

            listOfDiagnostics.AddRange(GetModulesList<AudioIn>(AudioInScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<AudioOut>(AudioOutScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Storage>(StorageScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<UnifiedMemoryTest>(MemoryScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Cpu>(CpuScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Wired>(WiredScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Wireless>(WirelessScanInfo));
            listOfDiagnostics.AddRange(GetModulesList<Video>(VideoScanInfo));

            return listOfDiagnostics;
        }

        /// <summary>
        /// Calls the scan delegate once and builds one T per returned record, in order, passing the
        /// record as the only constructor argument. T needs a public constructor that accepts that
        /// record's type, or Activator.CreateInstance throws MissingMethodException. An empty scan
        /// gives an empty list.
        /// </summary>
        private static List<GenericDiagnostic> GetModulesList<T>(Func<List<DeviceInfo>> scanDeviceInfo) where T : GenericDiagnostic
        {
            List<GenericDiagnostic> detectedModules = new();
            List<DeviceInfo> deviceInfos = scanDeviceInfo();

            foreach (DeviceInfo device in deviceInfos)
            {
                var module = Activator.CreateInstance(typeof(T), device) as T;
                if (module != null)
                {
                    detectedModules.Add(module);
                }
            }

            return detectedModules;
        }

        /// <summary>
        /// Builds one StorageDeviceInfo per drive that does not report a USB PnP ID. Only fixed
        /// volumes are listed, and the volume matching the OS system drive is flagged.
        /// </summary>
        private List<DeviceInfo> StorageScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            // Set memory medias (Ex: disc names, space and etc..)
            hardwareInfo.RefreshDriveList();

            // Get system partition
            string systemPartition = GetSystemPartition();

            foreach (Drive drive in hardwareInfo.DriveList)
            {

                // Runs a full Win32_DiskDrive query for every drive. When nothing matches, the
                // empty result does not start with "USB", so the drive is kept.
                string PnPDeviceID = GetHardDiskPNPDeviceID(drive.Name);

                // Ignores USB devices
                if (PnPDeviceID.StartsWith("USB"))
                    continue;

                StorageDeviceInfo storageDeviceInfo = new()
                {
                    // Disk index, name and win32 name
                    Disk = drive.Index,
                    PhysicalName = drive.Name,
                    DisplayName = drive.Caption,

                    // Disk WMI info
                    InstanceName = OperatingSystem.IsWindows() ? PnPDeviceID : "N/A"
                };

                foreach (Partition partition in drive.PartitionList)
                {
                    foreach (Volume volume in partition.VolumeList)
                    {
                        // A DriveInfo is built from the volume name only to read its DriveType.
                        // Removable, network and optical volumes are dropped here.
                        DriveInfo driveInfo = new(volume.Name.ToString());
                        if (driveInfo.DriveType != DriveType.Fixed)
                            continue;

                        VolumeInfo volumeInfo = new() { VolumeName = volume.Name, TotalFreeSpace = volume.FreeSpace };
                        // The match ignores case, so a volume named "c:" matches a system drive
                        // reported as "C:".
                        if (volume.Name.Equals(systemPartition, StringComparison.OrdinalIgnoreCase))
                        {
                            volumeInfo.IsSystemPartition = true;
                        }

                        storageDeviceInfo.Volumes.Add(volumeInfo);
                    }
                }

                // A drive is added even when none of its volumes passed the filter, leaving its
                // Volumes list empty.
                deviceInfos.Add(storageDeviceInfo);
            }

            return deviceInfos;
        }

        /// <summary>
        /// Returns the SystemDrive value of the first Win32_OperatingSystem instance that has one.
        /// Otherwise, or off Windows, it returns string.Empty.
        /// </summary>
        private static string GetSystemPartition()
        {
            if (OperatingSystem.IsWindows())
            {
                using ManagementObjectSearcher searcher = new("SELECT SystemDrive FROM Win32_OperatingSystem");
                foreach (ManagementObject wmi in searcher.Get().Cast<ManagementObject>())
                {
                    string systemDrive = wmi["SystemDrive"]?.ToString();
                    if (!string.IsNullOrEmpty(systemDrive))
                    {
                        return systemDrive;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies manufacturer, product and serial number into one record per motherboard that
        /// Hardware.Info reports.
        /// </summary>
        private List<DeviceInfo> MotherboardScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();
            hardwareInfo.RefreshMotherboardList();

            foreach (Hardware.Info.Motherboard motherboard in hardwareInfo.MotherboardList)
            {
                MotherboardDeviceInfo motherboardDeviceInfo = new()
                {
                    Manufacturer = motherboard.Manufacturer,
                    Product = motherboard.Product,
                    SerialNumber = motherboard.SerialNumber
                };
                deviceInfos.Add(motherboardDeviceInfo);
            }

            return deviceInfos;
        }

        /// <summary>
        /// Returns at most one record. Totals come from MemoryStatus, which covers the whole
        /// system, and only the first bank's label is used.
        /// </summary>
        private List<DeviceInfo> MemoryScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();
            // Both refreshes are needed: MemoryStatus supplies the totals and MemoryList supplies
            // the bank label.
            hardwareInfo.RefreshMemoryStatus();
            hardwareInfo.RefreshMemoryList();

            foreach (Memory memory in hardwareInfo.MemoryList)
            {
                MemoryDeviceInfo memoryDeviceInfo = new()
                {
                    TotalPhysical = hardwareInfo.MemoryStatus.TotalPhysical,
                    AvailablePhysical = hardwareInfo.MemoryStatus.AvailablePhysical,
                    BankLabel = memory.BankLabel,
                    DisplayName = memory.BankLabel
                };
                deviceInfos.Add(memoryDeviceInfo);
                // Stops after the first module, so a machine with four banks still yields one
                // memory diagnostic, and a machine reporting none yields no record.
                break;
            }

            return deviceInfos;
        }

        private List<DeviceInfo> WiredScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            // Keeps Ethernet-type interfaces whose description does not contain "Bluetooth" or
            // "Virtual". The Contains checks are case-sensitive.
            NetworkInterface[] ethernet = networkInterfaces.Where(ni => (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) && (!ni.Description.Contains("Bluetooth")) && (!ni.Description.Contains("Virtual"))).ToArray();
            foreach (NetworkInterface networkInterface in ethernet)
            {
                // The adapter description doubles as the display name, and the interface name is
                // kept separately.
                NetworkDeviceInfo networkDeviceInfo = new()
                {
                    Name = networkInterface.Name,
                    Description = networkInterface.Description,
                    DisplayName = networkInterface.Description
                };
                deviceInfos.Add(networkDeviceInfo);
            }

            return deviceInfos;
        }

        private List<DeviceInfo> WirelessScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            // Keeps 802.11 interfaces except those whose description contains "Direct Virtual
            // Adapter" (a case-sensitive check).
            NetworkInterface[] wireless = networkInterfaces.Where(ni => (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) && (!ni.Description.Contains("Direct Virtual Adapter"))).ToArray();
            foreach (NetworkInterface networkInterface in wireless)
            {
                NetworkDeviceInfo networkDeviceInfo = new()
                {
                    Name = networkInterface.Name,
                    Description = networkInterface.Description,
                    DisplayName = networkInterface.Description
                };
                deviceInfos.Add(networkDeviceInfo);
            }

            return deviceInfos;
        }

        /// <summary>
        /// Lists Win32_PNPEntity instances served by BTHUSB. When the query finds none, a single
        /// placeholder record is returned instead, so a Bluetooth diagnostic is still built.
        /// </summary>
        private List<DeviceInfo> BluetoothScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            try
            {
                ManagementObjectSearcher searcher = new(@"root\CIMv2", "SELECT * FROM Win32_PNPEntity WHERE Service=\"BTHUSB\"");
                foreach (ManagementObject wmi in searcher.Get().Cast<ManagementObject>())
                {
                    string pnpDeviceId = ReturnBluetoothStatus("PNPDeviceID", wmi);
                    string caption = ReturnBluetoothStatus("Caption", wmi);
                    string description = ReturnBluetoothStatus("Description", wmi);
                    string name = ReturnBluetoothStatus("Name", wmi);
                    string manufacturer = ReturnBluetoothStatus("Manufacturer", wmi);
                    string service = ReturnBluetoothStatus("Service", wmi);
                    // Lowercasing makes the mapping ignore case. For example, "OK" maps to Ok,
                    // while any text other than error, degraded or ok, including an empty
                    // property, maps to Unknown.
                    string status = ReturnBluetoothStatus("Status", wmi).ToLower();

                    BluetoothDeviceInfo.EDeviceStatus statusEnum;
                    statusEnum = status == "error" ? BluetoothDeviceInfo.EDeviceStatus.Error :
                                 status == "degraded" ? BluetoothDeviceInfo.EDeviceStatus.Degraded :
                                 status == "ok" ? BluetoothDeviceInfo.EDeviceStatus.Ok :
                                 BluetoothDeviceInfo.EDeviceStatus.Unknown;

                    deviceInfos.Add(AddBluetoothDevice(pnpDeviceId, caption, description, manufacturer, name, service, statusEnum));
                }
                // Calling Get again runs the WMI query a second time. The placeholder is added
                // only when that second run returns no instances.
                if (searcher.Get().Count == 0)
                {
                    // The placeholder leaves Name unset. All its other text fields are fixed
                    // strings and its status is Unknown.
                    deviceInfos.Add(new BluetoothDeviceInfo()
                    {
                        PNPDeviceID = "Unknown",
                        Caption = "Bluetooth Device",
                        Description = "Bluetooth Device",
                        Manufacturer = "Unknown",
                        Service = "Unknown",
                        Status = BluetoothDeviceInfo.EDeviceStatus.Unknown
                    });
                }

            }
            catch (ManagementException ex)
            {
                // Only ManagementException is caught. The records gathered before the failure are
                // still returned, and other exceptions reach the caller.
                Console.WriteLine("An error occurred while querying for WMI data: " + ex.Message);
            }
            return deviceInfos;
        }

        /// <summary>
        /// Copies its arguments into a new BluetoothDeviceInfo without changing any of them.
        /// </summary>
        private BluetoothDeviceInfo AddBluetoothDevice(string pnpDeviceId, string caption, string description, string manufacturer, string name, string service, BluetoothDeviceInfo.EDeviceStatus status)
        {
            BluetoothDeviceInfo deviceInfo = new()
            {
                PNPDeviceID = pnpDeviceId,
                Caption = caption,
                Description = description,
                Manufacturer = manufacturer,
                Name = name,
                Service = service,
                Status = status
            };
            return deviceInfo;
        }

        /// <summary>
        /// Reads the WMI property by name and returns its text, or an empty string when the value
        /// is null.
        /// </summary>
        private string ReturnBluetoothStatus(string property, ManagementObject queryObj)
        {
            string result = "";
            if ((queryObj)[property] != null)
                result = (queryObj)[property].ToString() ?? "";
            return result;
        }

        /// <summary>
        /// Builds one record per CPU entry. MaxClockSpeed is stored as the base clock speed, and
        /// the name fills both the display name and the brand string.
        /// </summary>
        private List<DeviceInfo> CpuScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            // Update CPU Info
            hardwareInfo.RefreshCPUList(true);

            foreach (CPU cpu in hardwareInfo.CpuList)
            {
                CpuDeviceInfo cpuDeviceInfo = new()
                {
                    DisplayName = cpu.Name,
                    CpuBrandString = cpu.Name,
                    Manufacturer = cpu.Manufacturer,

                    NumOfCores = cpu.NumberOfCores,
                    NumOfLogProcs = cpu.NumberOfLogicalProcessors,
                    BaseClockSpeed = cpu.MaxClockSpeed,
                    CurrentClockSpeed = cpu.CurrentClockSpeed,
                    L1InstCacheSize = cpu.L1InstructionCacheSize,
                    L1DataCacheSize = cpu.L1DataCacheSize,
                    L2CacheSize = cpu.L2CacheSize,
                    L3CacheSize = cpu.L3CacheSize
                };
                deviceInfos.Add(cpuDeviceInfo);
            }
            return deviceInfos;
        }

        private List<DeviceInfo> VideoScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            // Update Video Controller Info
            hardwareInfo.RefreshVideoControllerList();

            // Only controllers reporting nonzero adapter RAM, bits per pixel, both resolutions and
            // refresh rate are kept. This drops adapters that report no active display mode.
            foreach (VideoController video in hardwareInfo.VideoControllerList.Where(video => video.AdapterRAM > 0 && video.CurrentBitsPerPixel > 0 && video.CurrentHorizontalResolution > 0 && video.CurrentVerticalResolution > 0 && video.CurrentRefreshRate != 0))
            {
                VideoDeviceInfo videoControllerDeviceInfo = new()
                {
                    VideoCardName = video.Name,
                    DisplayName = video.Description,
                    VideoMemory = video.AdapterRAM,
                    CurrentHorizontalResolution = video.CurrentHorizontalResolution,
                    CurrentVerticalResolution = video.CurrentVerticalResolution,
                    CurrentRefreshRate = video.CurrentRefreshRate,
                };
                deviceInfos.Add(videoControllerDeviceInfo);
            }

            // When no controller passed the filter, the first PCI controller found through WMI is
            // used. Only this path fills VideoControllerInstanceName.
            if (deviceInfos.Count == 0)
            {
                // If WMI finds no PCI controller or the query fails, this is a new
                // VideoControllerDeviceInfo with its default values, and a record is still added.
                // So the method always returns at least one record.
                VideoControllerDeviceInfo video = GetVideoControllerList();
                VideoDeviceInfo videoControllerDeviceInfo = new()
                {
                    VideoCardName = video.Name,
                    DisplayName = video.Description,
                    VideoMemory = video.AdapterRAM,
                    CurrentHorizontalResolution = video.CurrentHorizontalResolution,
                    CurrentVerticalResolution = video.CurrentVerticalResolution,
                    CurrentRefreshRate = video.CurrentRefreshRate,
                    VideoControllerInstanceName = video.PNPDeviceID
                };
                deviceInfos.Add(videoControllerDeviceInfo);
            }

            return deviceInfos;
        }

        /// <summary>
        /// Reads Win32_Fan instances into records numbered from 1 in query order. When there are
        /// none, one placeholder fan numbered 1 is returned instead.
        /// </summary>
        private List<DeviceInfo> FanScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

            try
            {
                ManagementObjectSearcher searcher = new(@"root\CIMV2", "SELECT * FROM Win32_Fan");
                uint fanID = 0x01;

                // Get runs the query here and again for the loop. With zero instances, the loop
                // below adds nothing, so the placeholder is the only record.
                if (searcher.Get().Count == 0)
                {
                    deviceInfos.Add(AddFanDevice(fanID, false, FanDeviceInfo.FanAvailabilityCode.Unknown, "Ventilador ", "Unknown - Status do ventilador não encontrado."));
                }

                foreach (ManagementObject wmi in searcher.Get().Cast<ManagementObject>())
                {
                    string activeCooling = ReturnFanStatus("ActiveCooling", wmi);
                    string availability = ReturnFanStatus("Availability", wmi);
                    string name = ReturnFanStatus("Name", wmi);
                    string status = ReturnFanStatus("Status", wmi);

                    // An empty Availability is treated as 2. A non-numeric value makes int.Parse
                    // throw FormatException, which the ManagementException handler does not catch.
                    FanDeviceInfo.FanAvailabilityCode availabilityValue = (FanDeviceInfo.FanAvailabilityCode)(!string.IsNullOrEmpty(availability) ? int.Parse(availability) : 2);


                    // ActiveCooling text comes from a WMI boolean's ToString, such as "True",
                    // which bool.Parse accepts. A missing value becomes false.
                    deviceInfos.Add(AddFanDevice(fanID, !string.IsNullOrEmpty(activeCooling) ? bool.Parse(activeCooling) : false, availabilityValue, name, status));
                    // Incremented only after a fan is added, so three fans get IDs 1, 2 and 3.
                    ++fanID;
                }

            }
            catch (ManagementException ex)
            {
                Console.WriteLine("An error occurred while querying for WMI data: " + ex.Message);
            }
            return deviceInfos;
        }

        /// <summary>
        /// Null name or status becomes an empty string. The name fills both DisplayName and
        /// FanName, and InstanceName and PhysicalName are always empty.
        /// </summary>
        private FanDeviceInfo AddFanDevice(uint fanID, bool activeCooling, FanDeviceInfo.FanAvailabilityCode availability, string name, string status)
        {
            FanDeviceInfo deviceInfo = new()
            {
                Fan = fanID,
                ActiveCooling = activeCooling,
                Availability = availability,
                DisplayName = name != null ? name : string.Empty,
                FanName = name != null ? name : string.Empty,
                InstanceName = string.Empty,
                PhysicalName = string.Empty,
                Status = status != null ? status : string.Empty,
            };
            return deviceInfo;
        }

        /// <summary>
        /// Returns the property's text, or an empty string when the WMI value is null.
        /// </summary>
        private string ReturnFanStatus(string property, ManagementObject queryObj)
        {
            string result = "";
            if ((queryObj)[property] != null)
                result = (queryObj)[property].ToString();
            return result;
        }

        /// <summary>
        /// Returns one AudioDeviceInfo holding every active capture endpoint with a non-blank name.
        /// The record is added even when it holds no devices.
        /// </summary>
        private List<DeviceInfo> AudioInScanInfo()
        {
            List<DeviceInfo> deviceInfos = new ();
            AudioDeviceInfo audioDeviceInfo = new();

            // Get audio in info
            NAudio.CoreAudioApi.MMDeviceEnumerator enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            // The enumeration runs outside the try block below, so an error here reaches the
            // caller.
            NAudio.CoreAudioApi.MMDeviceCollection collection = enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active);
            NAudio.CoreAudioApi.MMDevice? defaultDevice = null;

            // An error while looking up the default capture device is swallowed. defaultDevice
            // then stays null, and no device is marked default.
            try
            {
                if (enumerator.HasDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.Role.Multimedia))
                {
                    defaultDevice = enumerator.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.Role.Multimedia);
                }
            }
            catch (Exception) { }

            foreach (NAudio.CoreAudioApi.MMDevice device in collection)
            {
                // Endpoints with blank friendly names are skipped, so they never appear in
                // InputDevices.
                if (string.IsNullOrWhiteSpace(device.FriendlyName)) continue;

                // IsDefault compares friendly names, so two endpoints that share the default's
                // name are both marked default.
                audioDeviceInfo.InputDevices.Add(new AudioDeviceInfo.DeviceProperties()
                {
                    DeviceName = device.FriendlyName,
                    Volume = device.AudioEndpointVolume.MasterVolumeLevelScalar,
                    IsMuted = device.AudioEndpointVolume.Mute,
                    Channels = device.AudioClient.MixFormat.Channels,
                    State = device.State,
                    IsDefault = device.FriendlyName.Equals(defaultDevice?.FriendlyName)
                });

            }

            deviceInfos.Add(audioDeviceInfo);

            return deviceInfos;
        }

        /// <summary>
        /// Same as AudioInScanInfo for active render endpoints, except that the whole enumeration
        /// sits inside the try block.
        /// </summary>
        private List<DeviceInfo> AudioOutScanInfo()
        {
            List<DeviceInfo> deviceInfos = new ();
            AudioDeviceInfo audioDeviceInfo = new();

            // Get audio out info
            NAudio.CoreAudioApi.MMDeviceEnumerator enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();

            try
            {
                NAudio.CoreAudioApi.MMDeviceCollection collection = enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);

                NAudio.CoreAudioApi.MMDevice? defaultDevice = null;

                if (enumerator.HasDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia))
                {
                    defaultDevice = enumerator.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);
                }

                foreach (NAudio.CoreAudioApi.MMDevice device in collection)
                {
                    if (string.IsNullOrWhiteSpace(device.FriendlyName))
                        continue;

                    audioDeviceInfo.OutputDevices.Add(new AudioDeviceInfo.DeviceProperties()
                    {
                        DeviceName = device.FriendlyName,
                        Volume = device.AudioEndpointVolume.MasterVolumeLevelScalar,
                        IsMuted = device.AudioEndpointVolume.Mute,
                        Channels = device.AudioClient.MixFormat.Channels,
                        State = device.State,
                        IsDefault = device.FriendlyName.Equals(defaultDevice?.FriendlyName)
                    });
                }

            }
            catch { }

            deviceInfos.Add(audioDeviceInfo);

            return deviceInfos;
        }

        /// <summary>
        /// Returns a single BatteryDeviceInfo.
        /// </summary>
        private List<DeviceInfo> BatteryScanInfo()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();
            BatteryDeviceInfo batteryDeviceInfo = new();

            // The record is assigned to BatteryDataShare.BatteryInfo before ScanBatteryInfo runs,
            // and that same reference is returned as the only entry.
            BatteryDataShare.BatteryInfo = batteryDeviceInfo;
            BatteryDataShare.ScanBatteryInfo();

            deviceInfos.Add(batteryDeviceInfo);

            return deviceInfos;
        }

        #region HELPERS

        /// <summary>
        /// Finds the Win32_DiskDrive whose trimmed DeviceID equals PhysicalName exactly, with case
        /// counting (for example "\\.\PHYSICALDRIVE0"). It returns that disk's trimmed PNPDeviceID,
        /// or an empty string when no disk matches or the query throws ManagementException.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static string GetHardDiskPNPDeviceID(string PhysicalName)
        {
            string pnpDeviceID = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject wmi in searcher.Get().OfType<ManagementObject>())
                {
                    if (wmi?.Properties["DeviceID"]?.Value?.ToString()?.Trim().Equals(PhysicalName) == true)
                    {
                        pnpDeviceID = wmi.Properties["PNPDeviceID"]?.Value?.ToString()?.Trim() ?? string.Empty;
                        // Stops at the first matching disk. If two share a DeviceID, the first one
                        // returned by WMI wins.
                        break;
                    }
                }
            }
            catch (ManagementException) { }

            return pnpDeviceID;
        }

        /// <summary>
        /// Used only as the video fallback. Returns details of the first PCI controller in
        /// Win32_VideoController, or a default-constructed object when none is found or the query
        /// fails.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static VideoControllerDeviceInfo GetVideoControllerList()
        {
            VideoControllerDeviceInfo videoControllerDeviceInfo = new();

            try
            {
                ManagementObjectSearcher searcher = new("root\\CIMV2", "SELECT * FROM Win32_VideoController");
                foreach (ManagementObject wmi in searcher.Get().OfType<ManagementObject>())
                {
                    // The first controller whose PNPDeviceID starts with "PCI" wins.
                    // Convert.ToUInt64 and Convert.ToUInt32 turn a missing AdapterRAM, resolution
                    // or refresh rate into 0.
                    if (wmi?.Properties["PNPDeviceID"]?.Value?.ToString()?.Trim().StartsWith("PCI") == true)
                    {
                        // Name and description are trimmed, and a missing value becomes an empty
                        // string.
                        videoControllerDeviceInfo.Name = wmi.Properties["Name"]?.Value?.ToString()?.Trim() ?? string.Empty;
                        videoControllerDeviceInfo.Description = wmi.Properties["Description"]?.Value?.ToString()?.Trim() ?? string.Empty;
                        videoControllerDeviceInfo.AdapterRAM = Convert.ToUInt64(wmi.Properties["AdapterRAM"]?.Value?.ToString()?.Trim());
                        videoControllerDeviceInfo.CurrentHorizontalResolution = Convert.ToUInt32(wmi.Properties["CurrentHorizontalResolution"].Value);
                        videoControllerDeviceInfo.CurrentVerticalResolution = Convert.ToUInt32(wmi.Properties["CurrentVerticalResolution"].Value);
                        videoControllerDeviceInfo.CurrentRefreshRate = Convert.ToUInt32(wmi.Properties["CurrentRefreshRate"].Value);
                        videoControllerDeviceInfo.PNPDeviceID = wmi.Properties["PNPDeviceID"]?.Value?.ToString()?.Trim() ?? string.Empty;
                        break;
                    }
                }
            }
            catch (ManagementException)
            { }

            return videoControllerDeviceInfo;
        }

        #endregion
    }
}
