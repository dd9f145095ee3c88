// Stand-in for the WindowsFirewallHelper library (not served by any registry here): only the members this client calls.
// It works on the Windows firewall through the system's own "netsh advfirewall firewall": Rules
// lists the firewall's rules and adds to it, and a listed rule given another program changes there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using WindowsFirewallHelper.FirewallRules;

namespace WindowsFirewallHelper
{
    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        public FirewallRulesCollection Rules { get; } = new FirewallRulesCollection();

        /// <summary>
        /// A new inbound rule that lets the program at filename through; it is not added to Rules.
        /// </summary>
        public FirewallWASRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename)
        {
            return new FirewallWASRule(name, action, FirewallDirection.Inbound, profiles) { ApplicationName = filename };
        }

        /// <summary>
        /// Runs "netsh advfirewall firewall" with arguments and returns what it printed; with check,
        /// a failure throws with netsh's message.
        /// </summary>
        internal static string Netsh(string arguments, bool check = true)
        {
            ProcessStartInfo start = new ProcessStartInfo("netsh", "advfirewall firewall " + arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
            using (Process netsh = Process.Start(start))
            {
                string output = netsh.StandardOutput.ReadToEnd();
                netsh.WaitForExit();
                if (check && netsh.ExitCode != 0)
                    throw new InvalidOperationException(output.Trim());
                return output;
            }
        }
    }

    /// <summary>
    /// The firewall's rules: each enumeration reads them from netsh, and Add adds one there.
    /// </summary>
    public class FirewallRulesCollection : IEnumerable<FirewallWASRule>
    {
        public void Add(FirewallWASRule rule)
        {
            rule.AddToFirewall();
        }

        /// <summary>
        /// netsh prints one block per rule, the rule's name on the line above a line of dashes. Its
        /// labels are in the system's language, so the name is read by its place and the program
        /// as the block's value that is a full path.
        /// </summary>
        public IEnumerator<FirewallWASRule> GetEnumerator()
        {
            foreach (FirewallDirection direction in new[] { FirewallDirection.Inbound, FirewallDirection.Outbound })
            {
                string[] lines = FirewallManager.Netsh($"show rule name=all dir={FirewallWASRule.Dir(direction)} verbose", false).Split('\n');
                int[] heads = Enumerable.Range(1, lines.Length - 1).Where(i => lines[i].Trim().StartsWith("---")).ToArray();
                for (int k = 0; k < heads.Length; k++)
                {
                    int end = k + 1 < heads.Length ? heads[k + 1] - 1 : lines.Length;
                    string program = lines.Skip(heads[k] + 1).Take(end - heads[k] - 1).Select(Value).FirstOrDefault(v => Regex.IsMatch(v, @"^[A-Za-z]:\\"));
                    yield return new FirewallWASRule(Value(lines[heads[k] - 1]), direction, program);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The value of a "label:   value" line.
        /// </summary>
        private static string Value(string line)
        {
            return line.Substring(line.IndexOfAny(new[] { ':', '：' }) + 1).Trim();
        }
    }
}
