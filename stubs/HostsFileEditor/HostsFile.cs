// Stand-in for the HostsFileEditor library (not served by any registry here): only the members this client calls.
// It reads and writes the hosts-file format itself: "address host [host ...] [# comment]" per line;
// comment and blank lines are kept as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HostsFileEditor
{
    public class HostsFile
    {
        private static readonly Lazy<HostsFile> instance = new Lazy<HostsFile>(() =>
            new HostsFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts")));

        /// <summary>
        /// The system's hosts file, read on first use.
        /// </summary>
        public static HostsFile Instance => instance.Value;

        /// <summary>
        /// Reads the hosts file at path; a file that does not exist yet gives no entries.
        /// </summary>
        public HostsFile(string path)
        {
            FilePath = path;
            if (File.Exists(path))
            {
                Entries.AddRange(File.ReadAllLines(path).Select(HostsEntry.Parse));
            }
        }

        public string FilePath { get; }

        /// <summary>
        /// Every line of the file in order; comment and blank lines are entries without an address.
        /// </summary>
        public List<HostsEntry> Entries { get; } = new List<HostsEntry>();

        /// <summary>
        /// Replaces all entries with those of a fresh hosts file, which maps nothing: localhost is
        /// left to the system's own name resolution.
        /// </summary>
        public void RestoreDefault()
        {
            Entries.Clear();
            Entries.AddRange(new[]
            {
                "# Hosts file: each line maps an IP address to one or more host names,",
                "# separated by spaces or tabs. Text after '#' is a comment.",
                "#",
                "# localhost is resolved by the system itself:",
                "#\t127.0.0.1       localhost",
                "#\t::1             localhost",
            }.Select(HostsEntry.Parse));
        }

        public void Save()
        {
            File.WriteAllLines(FilePath, Entries.Select(e => e.ToString()), new UTF8Encoding(false));
        }
    }
}
