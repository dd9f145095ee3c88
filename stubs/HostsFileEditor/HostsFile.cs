// Stand-in for the HostsFileEditor library (not served by any registry here): only the members this client calls.
// It reads and writes the system's hosts file itself, line by line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace HostsFileEditor
{
    public class HostsFile
    {
        private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");

        private static readonly Lazy<HostsFile> instance = new Lazy<HostsFile>(() => new HostsFile());

        private readonly List<string> lines = new List<string>();

        /// <summary>
        /// The system's hosts file, read on first use; a file that does not exist yet has no lines.
        /// </summary>
        public static HostsFile Instance => instance.Value;

        private HostsFile()
        {
            if (File.Exists(FilePath))
            {
                lines.AddRange(File.ReadAllLines(FilePath));
            }
        }

        /// <summary>
        /// Replaces all lines with those of a fresh hosts file, which maps nothing: localhost is
        /// left to the system's own name resolution.
        /// </summary>
        public void RestoreDefault()
        {
            lines.Clear();
            lines.AddRange(new[]
            {
                "# Hosts file: each line maps an IP address to one or more host names,",
                "# separated by spaces or tabs. Text after '#' is a comment.",
                "#",
                "# localhost is resolved by the system itself:",
                "#\t127.0.0.1       localhost",
                "#\t::1             localhost",
            });
        }

        public void Save()
        {
            File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
        }
    }
}
