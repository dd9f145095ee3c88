using System;
using System.IO;

namespace briredor.Tools
{
    /// <summary>
    /// Reads values of an INI file (such as an internet shortcut's [InternetShortcut] URL=...).
    /// </summary>
    public class InIConfingHelper
    {
        public string FilePath { get; private set; }

        public InIConfingHelper(string filepath)
        {
            FilePath = filepath;
        }

        /// <summary>
        /// The value of key in section (names compared without case); empty when the file, the
        /// section or the key is missing.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            if (!File.Exists(FilePath))
                return string.Empty;
            bool insection = false;
            foreach (var raw in File.ReadAllLines(FilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    insection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (insection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return string.Empty;
        }
    }
}
