using System.Collections.Generic;

namespace briredor.BLL.Mode
{
    /// <summary>
    /// A game catalogue: the games of each category, keyed by category name.
    /// </summary>
    public class GameList
    {
        public Dictionary<string, List<GameInfo>> Dic { get; set; } = new Dictionary<string, List<GameInfo>>();
    }
}
