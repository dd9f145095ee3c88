using briredor.BLL.Mode;

namespace norlelio.ViewModel
{
    /// <summary>
    /// A node as the node choice shows it (delay and loss as text), with the game and area it
    /// was fetched for.
    /// </summary>
    public class LocalGameNode
    {
        public string NodeName { get; set; }

        public string Delay { get; set; }

        public string LossRate { get; set; }

        public string IP { get; set; }

        public string Domain { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// The mode's description ("模式一").
        /// </summary>
        public string Mode { get; set; }

        public int User_Connected { get; set; }

        public long Score { get; set; }

        public bool Is_Last_Conn { get; set; }

        /// <summary>
        /// The first node of the list, the one advised.
        /// </summary>
        public bool Recommend { get; set; }

        public GameInfo GameInfo { get; set; }

        public GameAreaInfo SelectGameAreaInfo { get; set; }
    }
}
