using Microsoft.Win32;
using System;
using TelroLia.Managers;

namespace TelroLia.Utils
{
    public static class RegHelpers
    {
        private static readonly string TAG = GlobalVariable.TAG + nameof(RegHelpers);

        /// <summary>
        /// Reads one registry value as a string. False when the key or value is absent or the
        /// registry cannot be read; value is then left as it was.
        /// </summary>
        public static bool GetValue(RegistryKey root, string subKey, string name, ref string value)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKey))
                {
                    object data = key?.GetValue(name);
                    if (data != null)
                    {
                        value = data.ToString();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return false;
        }
    }
}
