/*
 * Static checks that read WMI, the registry and a kernel32 memory call to decide whether this
 * machine meets the hardware requirements: brand, region, CPU family, RAM, RTX adapter, VRAM and
 * driver version. Every bool check catches its own exceptions and returns false. Most checks add
 * what they read to the shared static DeviceDescription through AddDescription, which skips items
 * already present, so the string grows over successive and repeated checks. The GPU, VRAM and
 * driver checks each run their own WMI adapter query through FindRtxAdapter, and CheckVram then
 * matches that adapter's name against the registry display-class entries. IsBRIVERIAManufacturer
 * is only meaningful after IsBRIVERIADevice has run.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using TelroLia.Managers;
using TelroLia.Utils;

namespace TelroLia.Manager
{
    /// <summary>
    /// The checks that decide whether this machine can run MuseTree. Each check logs its own
    /// exceptions and then fails.
    /// </summary>
    public static class HardwareCheck
    {
        /// <summary>
        /// Log tag: the shared GlobalVariable.TAG prefix followed by this class's name, passed to
        /// each LogManager.Log call here.
        /// </summary>
        private static readonly string TAG = GlobalVariable.TAG + nameof(HardwareCheck);

        /// <summary>
        /// IsBrand matches this as a case-insensitive substring, so any manufacturer string that
        /// contains it counts.
        /// </summary>
        private const string BRAND = "BRIVERIA";
        private const string REG_PATH_GEO = @"Control Panel\International\Geo";
        private const string REG_PATH_CPU = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        /// <summary>
        /// The numbered subkeys under this key are the adapter entries that CheckVram scans for
        /// DriverDesc and qwMemorySize.
        /// </summary>
        private const string REG_PATH_DISPLAY_CLASS = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
        /// <summary>
        /// 8 × 1024³ = 8,589,934,592 bytes, which CheckVram compares with the size read from the
        /// registry.
        /// </summary>
        private const long MIN_VRAM_BYTES = 8L * 1024 * 1024 * 1024;
        /// <summary>NVIDIA driver 560.00, as the five digits the driver version ends with.</summary>
        private const int MIN_NVIDIA_DRIVER = 56000;

        /// <summary>
        /// The values are explicit, so each member's number stays fixed even if members are
        /// reordered.
        /// </summary>
        public enum HardwareStatus
        {
            Success = 0,
            Brand_Error = 1,
            CN_Error = 2,
            CPU_Error = 3,
            RAM_Error = 4,
            RTX_Error = 5,
            VRAM_Error = 6,
            Others_Error = 7,
            Driver_Error = 8,
            None = 9
        }

        public enum DeviceCategory
        {
            None
        }

        /// <summary>
        /// Each member takes the value of the same-named Architecture member, so the cast in
        /// GetNativeArchitecture keeps its meaning.
        /// </summary>
        public enum MachineArchitecture
        {
            X86 = (int)Architecture.X86,
            X64 = (int)Architecture.X64,
            Arm = (int)Architecture.Arm,
            Arm64 = (int)Architecture.Arm64
        }

        public enum CheckStatus
        {
            MuseTreeExists,
            UserAgreeInstall,
            HardwareNotCompatible,
            Installing,
            InstallComplete
        }

        /// <summary>
        /// What the checks have read, in one line.
        /// </summary>
        public static string DeviceDescription = string.Empty;

        /// <summary>
        /// Set by IsBRIVERIADevice: the system manufacturer is BRIVERIA.
        /// </summary>
        public static bool IsBRIVERIAManufacturer = false;

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes);

        /// <summary>
        /// The operating system's own architecture, not the process's.
        /// </summary>
        public static MachineArchitecture GetNativeArchitecture()
        {
            // An OS architecture outside the four named members still casts, but gives an unnamed
            // enum value.
            return (MachineArchitecture)RuntimeInformation.OSArchitecture;
        }

        public static bool IsBRIVERIADevice()
        {
            try
            {
                // QueryWmi returns an empty string when no instance has a non-empty value, and
                // IsBrand then fails for that side.
                string manufacturer = QueryWmi("Win32_ComputerSystem", "Manufacturer");
                string boardManufacturer = QueryWmi("Win32_BaseBoard", "Manufacturer");
                AddDescription($"Manufacturer: {manufacturer}, Board: {boardManufacturer}");

                // The flag comes from the system manufacturer alone and is set before the board is
                // tested. If a WMI query throws first, the flag keeps its previous value.
                IsBRIVERIAManufacturer = IsBrand(manufacturer);
                // True only when both the system and the baseboard manufacturer contain the brand.
                return IsBRIVERIAManufacturer && IsBrand(boardManufacturer);
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// True when Windows' location is China.
        /// </summary>
        public static bool CheckIsHdiCn()
        {
            try
            {
                string geo = string.Empty;
                // A missing Geo Name makes GetValue return false, so the location test is skipped
                // and the result is false.
                return RegHelpers.GetValue(Registry.CurrentUser, REG_PATH_GEO, "Name", ref geo) && MiscUtils.LocationIsCNForPP(geo);
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return false;
        }

        public static bool IsCPUX2Elite()
        {
            // This is a case-insensitive regex on the processor name, and .* allows any text
            // between the two parts.
            return CpuNameMatches(@"Snapdragon.*X2 Elite");
        }

        public static bool CPUisN1_Series()
        {
            // The \b boundaries accept N1 or N1X only as whole words, so a name such as N10 does
            // not match.
            return CpuNameMatches(@"NVIDIA.*\bN1X?\b");
        }

        public static bool CPUisSTRIXHALO()
        {
            return CpuNameMatches(@"Ryzen AI Max");
        }

        /// <summary>
        /// Installed memory is at least sizeGB GiB.
        /// </summary>
        public static bool CheckRam(double sizeGB)
        {
            try
            {
                if (GetPhysicallyInstalledSystemMemory(out ulong kilobytes))
                {
                    // Kilobytes to GiB: 16,777,216 KB / 1,048,576 = 16.0, which passes
                    // CheckRam(16). When the call fails, no description is added and the result is
                    // false.
                    double installedGB = kilobytes / (1024.0 * 1024.0);
                    // The format 0.# shows at most one decimal place, for example "RAM: 15.7 GB".
                    AddDescription($"RAM: {installedGB:0.#} GB");
                    return installedGB >= sizeGB;
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// A display adapter is an NVIDIA RTX card.
        /// </summary>
        public static bool CheckGpu()
        {
            try
            {
                // On a miss, name holds the joined list of every adapter found, so the description
                // records what was seen either way.
                bool found = FindRtxAdapter(out string name, out _);
                AddDescription($"GPU: {name}");
                return found;
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// The RTX adapter has at least 8 GiB of dedicated memory. WMI's AdapterRAM stops at 4 GiB,
        /// so the driver's 64-bit qwMemorySize is read from the display class key.
        /// </summary>
        public static bool CheckVram()
        {
            try
            {
                // This runs a fresh WMI query, and the adapter name it finds is what each
                // DriverDesc value is compared with.
                if (!FindRtxAdapter(out string name, out _))
                {
                    return false;
                }

                using (RegistryKey classKey = Registry.LocalMachine.OpenSubKey(REG_PATH_DISPLAY_CLASS))
                {
                    // Adapter entries are numbered "0000", "0001", ...; the other subkeys are not
                    // readable.
                    foreach (string entry in classKey.GetSubKeyNames().Where(n => n.All(char.IsDigit)))
                    {
                        string path = REG_PATH_DISPLAY_CLASS + "\\" + entry;
                        string description = string.Empty;
                        string memorySize = string.Empty;
                        // An entry counts only when its DriverDesc equals the adapter name exactly
                        // (case-sensitive) and its size parses as a long. The first such entry
                        // decides the result.
                        if (RegHelpers.GetValue(Registry.LocalMachine, path, "DriverDesc", ref description)
                            && description == name
                            && RegHelpers.GetValue(Registry.LocalMachine, path, "HardwareInformation.qwMemorySize", ref memorySize)
                            && long.TryParse(memorySize, out long bytes))
                        {
                            // bytes / 1,048,576 is shown as MB, so 8,589,934,592 bytes appear as
                            // 8192 MB.
                            AddDescription($"VRAM: {bytes / (1024 * 1024)} MB");
                            return bytes >= MIN_VRAM_BYTES;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            // No RTX adapter, or no entry that qualifies, gives false.
            return false;
        }

        /// <summary>
        /// The RTX adapter's driver is at least NVIDIA 560.00. WMI reports it as e.g. 32.0.15.6094,
        /// whose last two fields end in the NVIDIA version 560.94.
        /// </summary>
        public static bool CheckNvidiaDriver()
        {
            try
            {
                if (!FindRtxAdapter(out _, out string driverVersion))
                {
                    return false;
                }
                AddDescription($"Driver: {driverVersion}");

                // Example: "31.0.15.5599" splits into fields whose last two, "15" and "5599", join
                // to "155599". Its last five digits, 55599, are below 56000, so the check fails.
                string[] fields = driverVersion.Split('.');
                // A version with no dot, or an empty one, has fewer than two fields and gives an
                // empty string, so the result is false.
                string lastDigits = fields.Length < 2 ? string.Empty : fields[fields.Length - 2] + fields[fields.Length - 1];
                return lastDigits.Length >= 5
                    && int.TryParse(lastDigits.Substring(lastDigits.Length - 5), out int nvidiaVersion)
                    && nvidiaVersion >= MIN_NVIDIA_DRIVER;
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// [CallerMemberName] fills check with the calling public method's name (e.g.
        /// IsCPUX2Elite), which goes to the log so a failure shows which check ran.
        /// </summary>
        private static bool CpuNameMatches(string pattern, [CallerMemberName] string check = "")
        {
            try
            {
                string cpuName = string.Empty;
                if (RegHelpers.GetValue(Registry.LocalMachine, REG_PATH_CPU, "ProcessorNameString", ref cpuName))
                {
                    // The description uses the trimmed name while the regex runs on the raw value.
                    // Because AddDescription removes duplicates, the three CPU checks add this
                    // only once.
                    AddDescription($"CPU: {cpuName.Trim()}");
                    return Regex.IsMatch(cpuName, pattern, RegexOptions.IgnoreCase);
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace, check);
            }
            return false;
        }

        /// <summary>
        /// The first display adapter named as an NVIDIA RTX card, with its driver version. When
        /// there is none, name lists the adapters found.
        /// </summary>
        private static bool FindRtxAdapter(out string name, out string driverVersion)
        {
            name = string.Empty;
            driverVersion = string.Empty;
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Name, DriverVersion FROM Win32_VideoController"))
            {
                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    string adapter = mo["Name"] as string ?? string.Empty;
                    // The match is case-insensitive and RTX must be a whole word. The first
                    // matching adapter ends the search, so later adapters are not read.
                    if (Regex.IsMatch(adapter, @"NVIDIA.*\bRTX\b", RegexOptions.IgnoreCase))
                    {
                        name = adapter;
                        driverVersion = mo["DriverVersion"] as string ?? string.Empty;
                        return true;
                    }
                    // Names that do not match build up as "A / B". A later match drops this list
                    // and name becomes that single adapter.
                    name = name.Length == 0 ? adapter : name + " / " + adapter;
                }
            }
            return false;
        }

        /// <summary>
        /// The first non-empty value of a WMI property, or an empty string.
        /// </summary>
        private static string QueryWmi(string className, string property)
        {
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT {property} FROM {className}"))
            {
                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    // Instances whose value is null, not a string or empty are skipped, so the
                    // first usable one is returned.
                    if (mo[property] is string value && value.Length > 0)
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        private static bool IsBrand(string manufacturer)
        {
            // This is a case-insensitive ordinal substring test, so an empty manufacturer never
            // matches.
            return manufacturer.IndexOf(BRAND, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void AddDescription(string item)
        {
            // Contains is a substring test, so an item that is already present, even inside a
            // longer entry, is not added again.
            if (DeviceDescription.Contains(item))
            {
                return;
            }
            // Items are joined with "; ", e.g. "CPU: X; RAM: 16 GB".
            DeviceDescription = DeviceDescription.Length == 0 ? item : DeviceDescription + "; " + item;
        }
    }
}
