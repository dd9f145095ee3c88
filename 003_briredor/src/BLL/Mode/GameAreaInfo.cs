using Newtonsoft.Json;

namespace briredor.BLL.Mode
{
    /// <summary>
    /// An area (server) of a game that has several: its nodes are asked for by ServerID and SrcID.
    /// </summary>
    public class GameAreaInfo
    {
        [JsonProperty(PropertyName = "server_id")]
        public string ServerID { get; set; }

        [JsonProperty(PropertyName = "server_name")]
        public string ServerName { get; set; }

        [JsonProperty(PropertyName = "src_id")]
        public string SrcID { get; set; } = "0";

        public override string ToString()
        {
            return ServerName;
        }
    }
}
