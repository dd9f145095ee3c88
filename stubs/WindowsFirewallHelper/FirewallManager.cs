// Stand-in for the WindowsFirewallHelper library (not served by any registry here): only the members this client calls.
// It changes no real firewall: the rules added to Instance.Rules are kept in memory for the life of
// the process, and lookups answer from them.
using System.Collections.Generic;
using WindowsFirewallHelper.FirewallRules;

namespace WindowsFirewallHelper
{
    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        public ICollection<FirewallWASRule> Rules { get; } = new List<FirewallWASRule>();

        /// <summary>
        /// A new inbound rule that lets the program at filename through; it is not added to Rules.
        /// </summary>
        public FirewallWASRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename)
        {
            return new FirewallWASRule(name, action, FirewallDirection.Inbound, profiles) { ApplicationName = filename };
        }
    }
}
