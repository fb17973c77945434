using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace JSD60Lib
{
    /// <summary>
    /// Reads an .ini file: [Section] lines, then Key=Value lines; ';' and '#' start a comment line.
    /// Section and key names are matched without regard to case.
    /// </summary>
    public class IniParser
    {
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniParser(string iniPath)
        {
            string section = "";
            foreach (string rawLine in File.ReadAllLines(iniPath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        _settings[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Returns the value of the key in the section; throws KeyNotFoundException when the file
        /// has none.
        /// </summary>
        public string GetSetting(string section, string key)
        {
            string value;
            if (!_settings.TryGetValue(section + "\n" + key, out value))
                throw new KeyNotFoundException(string.Format("[{0}] {1}", section, key));
            return value;
        }

        public int GetIntSetting(string section, string key)
        {
            return int.Parse(GetSetting(section, key), CultureInfo.InvariantCulture);
        }

        public double GetDoubleSetting(string section, string key)
        {
            return double.Parse(GetSetting(section, key), CultureInfo.InvariantCulture);
        }
    }
}
