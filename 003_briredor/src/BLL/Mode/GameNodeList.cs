using System.Collections.Generic;

namespace briredor.BLL.Mode
{
    /// <summary>
    /// The nodes of one list of a game detail; never null, empty when the server gives none.
    /// </summary>
    public class GameNodeList
    {
        public List<GameNodeInfo> List { get; set; } = new List<GameNodeInfo>();
    }
}
