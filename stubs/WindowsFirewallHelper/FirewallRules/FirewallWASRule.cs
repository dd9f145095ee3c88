// Stand-in for the WindowsFirewallHelper library (not served by any registry here): only the members this client calls.
namespace WindowsFirewallHelper.FirewallRules
{
    /// <summary>
    /// One rule: its name, action, direction, profiles, protocol and, for a program rule, the program's path.
    /// </summary>
    public class FirewallWASRule
    {
        public FirewallWASRule(string name, FirewallAction action, FirewallDirection direction, FirewallProfiles profiles)
        {
            Name = name;
            Action = action;
            Direction = direction;
            Profiles = profiles;
        }

        public string Name { get; set; }

        public FirewallAction Action { get; set; }

        public FirewallDirection Direction { get; set; }

        public FirewallProfiles Profiles { get; set; }

        public FirewallProtocol Protocol { get; set; }

        public string ApplicationName { get; set; }
    }
}
