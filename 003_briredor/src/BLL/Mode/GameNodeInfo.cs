using Newtonsoft.Json;

namespace briredor.BLL.Mode
{
    /// <summary>
    /// A node of a game detail. Is_Real is "real" for a node that is pinged itself; any other
    /// node shares the address of a real one.
    /// </summary>
    public class GameNodeInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "ip")]
        public string IP { get; set; }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "is_real")]
        public string Is_Real { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "user_connected")]
        public int User_Connected { get; set; }

        [JsonProperty(PropertyName = "is_last_conn")]
        public bool Is_Last_Conn { get; set; }

        [JsonProperty(PropertyName = "udp_port")]
        public string Udp_Port { get; set; }

        [JsonProperty(PropertyName = "tcp_port")]
        public string Tcp_Port { get; set; }
    }
}
