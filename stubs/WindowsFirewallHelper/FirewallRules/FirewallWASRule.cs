// Stand-in for the WindowsFirewallHelper library (not served by any registry here): only the members this client calls.
namespace WindowsFirewallHelper.FirewallRules
{
    /// <summary>
    /// One rule: its name, action, direction, profiles, protocol and, for a program rule, the program's path.
    /// A rule that is in the firewall and is given another program gets it there too.
    /// </summary>
    public class FirewallWASRule
    {
        private string applicationName;

        /// <summary>
        /// Set for a rule that is in the firewall: read from it, or added through Rules.
        /// </summary>
        private bool inFirewall;

        public FirewallWASRule(string name, FirewallAction action, FirewallDirection direction, FirewallProfiles profiles)
        {
            Name = name;
            Action = action;
            Direction = direction;
            Profiles = profiles;
        }

        /// <summary>
        /// A rule read from the firewall: only its name, direction and program are read.
        /// </summary>
        internal FirewallWASRule(string name, FirewallDirection direction, string program)
        {
            Name = name;
            Direction = direction;
            applicationName = program;
            inFirewall = true;
        }

        public string Name { get; set; }

        public FirewallAction Action { get; set; }

        public FirewallDirection Direction { get; set; }

        public FirewallProfiles Profiles { get; set; }

        public FirewallProtocol Protocol { get; set; }

        public string ApplicationName
        {
            get { return applicationName; }
            set
            {
                applicationName = value;
                if (inFirewall)
                    FirewallManager.Netsh($"set rule name=\"{Name}\" dir={Dir(Direction)} new program=\"{value}\"");
            }
        }

        internal static string Dir(FirewallDirection direction)
        {
            return direction == FirewallDirection.Inbound ? "in" : "out";
        }

        internal void AddToFirewall()
        {
            FirewallManager.Netsh($"add rule name=\"{Name}\" dir={Dir(Direction)} action={Action.ToString().ToLower()} profile={Profiles.ToString().Replace(" ", "").ToLower()} protocol={Protocol.ToString().ToLower()}"
                + (applicationName == null ? "" : $" program=\"{applicationName}\""));
            inFirewall = true;
        }
    }
}
