// Stand-in for the WindowsFirewallHelper library (not served by any registry here): only the members this client calls.
using System;

namespace WindowsFirewallHelper
{
    public enum FirewallAction
    {
        Allow
    }

    public enum FirewallDirection
    {
        Inbound,
        Outbound
    }

    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    /// <summary>
    /// The traffic a rule covers; Any (a rule that names none) covers every protocol.
    /// </summary>
    public enum FirewallProtocol
    {
        Any,
        ICMPv4
    }
}
