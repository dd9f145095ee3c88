using briredor.BLL.Mode;

namespace norlelio.Config
{
    /// <summary>
    /// A game of the user's own list as kept in games.config: the game (ID and Area), its name
    /// and the launch path the user set.
    /// </summary>
    public class LocalGames
    {
        public string ID { get; set; }

        public NetworkArea Area { get; set; }

        public string Name { get; set; }

        public string LocalPath { get; set; }

        public bool IsConsoleGame { get; set; }
    }
}
