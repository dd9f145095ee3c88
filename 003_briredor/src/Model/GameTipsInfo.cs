/*
 * Pairs a game tip title with a URL in two plain settable strings.
 */
namespace briredor.Model
{
    public class GameTipsInfo
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
