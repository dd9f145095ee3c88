using System.Collections.Generic;
using Newtonsoft.Json;
using norlelio.LocalModel;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// The relay a game is accelerated through, read from the ss_conf of its detail: the relay
    /// server and port the local proxy (kkproxy) connects to, and the processes to redirect.
    /// </summary>
    public class SSconfig
    {
        [JsonProperty(PropertyName = "server")]
        public string Proxy { get; set; }

        [JsonProperty(PropertyName = "server_port")]
        public int Port { get; set; }

        /// <summary>
        /// Processes to accelerate or limit, DNS and ICMP choices; none when the detail names none.
        /// </summary>
        [JsonProperty(PropertyName = "strategy")]
        public AccStrategy Strategy { get; set; }

        /// <summary>
        /// The processes of the strategy, an empty list when there are none.
        /// </summary>
        [JsonIgnore]
        public List<string> Processes => Strategy?.Processes ?? new List<string>();
    }
}
