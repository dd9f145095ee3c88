using briredor.BLL.Mode;

namespace briredor.BLL.Model
{
    /// <summary>
    /// The game being accelerated, with the node, server and mode chosen for it.
    /// </summary>
    public class LocalGameInfo : GameInfo
    {
        public string IP { get; set; }
        public string NodeName { get; set; }
        public string Port { get; set; }
        public string ServiceID { get; set; }
        public string ServiceName { get; set; }
        public NetModeType ModeType { get; set; }
    }
}
