// Stand-in for the HostsFileEditor library (not served by any registry here): only the members this client calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HostsFileEditor
{
    /// <summary>
    /// One line of a hosts file: an address with its host names, and the text after '#' if any.
    /// A comment or blank line has no address.
    /// </summary>
    public class HostsEntry
    {
        public string Address { get; set; }

        public List<string> HostNames { get; } = new List<string>();

        public string Comment { get; set; }

        public static HostsEntry Parse(string line)
        {
            var entry = new HostsEntry();
            var hash = line.IndexOf('#');
            if (hash >= 0)
            {
                entry.Comment = line.Substring(hash + 1);
                line = line.Substring(0, hash);
            }
            var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length > 0)
            {
                entry.Address = fields[0];
                entry.HostNames.AddRange(fields.Skip(1));
            }
            return entry;
        }

        public override string ToString()
        {
            var text = Address == null ? "" : string.Join(" ", new[] { Address }.Concat(HostNames));
            if (Comment != null)
            {
                text += (text.Length > 0 ? " #" : "#") + Comment;
            }
            return text;
        }
    }
}
