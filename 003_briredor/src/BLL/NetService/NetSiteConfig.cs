/*
 * Plain Newtonsoft.Json data shapes for a site configuration and its list of nodes. Each property
 * is bound to a snake_case JSON key by its attribute rather than by its C# name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using briredor.Extension;

namespace briredor.BLL.NetService
{
    public class SiteNode
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Domain is filled from the hostname key, and the two ports below stay strings as
        /// received.
        /// </summary>
        [JsonProperty(PropertyName = "hostname")]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "ip")]
        public string IP { get; set; }

        [JsonProperty(PropertyName = "tcp_port")]
        public string Tcp_Port { get; set; }

        [JsonProperty(PropertyName = "udp_port")]
        public string Udp_Port { get; set; }
    }

    public class SiteConfig
    {
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "method")]
        public string Method { get; set; }

        [JsonProperty(PropertyName = "pac_type")]
        public string PacType { get; set; }

        [JsonProperty(PropertyName = "pac_url")]
        public string PacUrl { get; set; }

        [JsonProperty(PropertyName = "pac_file")]
        public string PacFile { get; set; }

        [JsonProperty(PropertyName = "site_nodes")]
        public List<SiteNode> SiteNodes { get; set; } = new List<SiteNode>();
    }
}
