using System;
using System.Collections.Generic;
using System.IO;
using TelroLia.Managers;

namespace TelroLia.Utils
{
    /// <summary>
    /// Reads and writes one ini file of "[Section]" headers and "key=value" lines. Section and
    /// key names are matched ignoring case.
    /// </summary>
    public class IniControl
    {
        private static readonly string TAG = GlobalVariable.TAG + nameof(IniControl);
        private readonly string _path;

        public IniControl(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns defaultValue when the file, the section or the key is missing.
        /// </summary>
        public string IniReadStringValue(string section, string key, string defaultValue)
        {
            try
            {
                if (File.Exists(_path))
                {
                    string[] lines = File.ReadAllLines(_path);
                    int index = FindKey(lines, section, key, out _);
                    if (index >= 0)
                    {
                        return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return defaultValue;
        }

        /// <summary>
        /// Replaces the key's line, or adds the key (and its section). The folder and the file are
        /// created on the first write.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            try
            {
                List<string> lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
                string line = key + "=" + value;
                int index = FindKey(lines, section, key, out int sectionEnd);
                if (index >= 0)
                {
                    lines[index] = line;
                }
                else if (sectionEnd >= 0)
                {
                    lines.Insert(sectionEnd, line);
                }
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(line);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                File.WriteAllLines(_path, lines);
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns the index of the key's line in the section, or -1. sectionEnd is the index just
        /// after the section's last entry, or -1 when the section is absent.
        /// </summary>
        private static int FindKey(IList<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                    {
                        break;
                    }
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (inSection && line.Length > 0)
                {
                    int equalsAt = line.IndexOf('=');
                    if (equalsAt > 0 && string.Equals(line.Substring(0, equalsAt).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
