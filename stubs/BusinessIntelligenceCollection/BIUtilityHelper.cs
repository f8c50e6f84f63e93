// Stand-in for the maker's BI client: the device facts the installer passes to Init.
using System;
using System.Management;

namespace BusinessIntelligenceCollection
{
    public class BIUtilityHelper
    {
        /// <summary>The BIOS serial number from WMI; empty when it cannot be read.</summary>
        public string QueryBIOSSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        if (mo["SerialNumber"] is string serialNumber)
                        {
                            return serialNumber.Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // WMI is absent off Windows, or refused: the serial number stays unknown.
            }
            return string.Empty;
        }

        public string GetWinVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }
    }
}
