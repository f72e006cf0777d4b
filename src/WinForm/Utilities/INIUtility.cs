using System;
using System.IO;

namespace Brisalin.WinForm.Utilities
{
    /// <summary>
    /// Reads settings from an INI file.
    /// </summary>
    public static class INIUtility
    {
        /// <summary>
        /// The value of key in [section] of the file at iniPath, or an empty string when the
        /// file, the section or the key is missing.
        /// </summary>
        public static string Read(string section, string key, string iniPath)
        {
            if (!File.Exists(iniPath))
            {
                return string.Empty;
            }
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("=") && !line.StartsWith(";"))
                {
                    int eq = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return string.Empty;
        }
    }
}
