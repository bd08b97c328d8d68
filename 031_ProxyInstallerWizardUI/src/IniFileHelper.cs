using System;
using System.IO;

namespace ReadWriteIniFile
{
    public static class IniFileHelper
    {
        /// <summary>
        /// The value of Key in [Section] of the ini file (names compared without case), or
        /// DefaultValue when the file, section or key is missing.
        /// </summary>
        public static string ReadValue(string Section, string Key, string FilePath, string DefaultValue)
        {
            if (!File.Exists(FilePath))
            {
                return DefaultValue;
            }
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(FilePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("=") &&
                         string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return DefaultValue;
        }
    }
}
