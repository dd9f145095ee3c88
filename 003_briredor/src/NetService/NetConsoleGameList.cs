/*
 * Requests the game list from the foreign network area, limited to console platforms.
 */
using briredor.BLL.Mode;
using briredor.BLL.NetService;

namespace briredor.NetService
{
    /// <summary>
    /// 取得Console遊戲List
    /// </summary>
    public class NetConsoleGameList : NetGameList
    {
        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="token"></param>
        public NetConsoleGameList(TokenInfo token)
            : base(token, NetworkArea.Foreign)
        {
            // Appends the console filter as a query string to the path set by the base
            // constructor.
            Path += "?platform_type=console";
        }
    }
}
