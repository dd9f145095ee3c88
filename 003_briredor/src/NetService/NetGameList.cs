using briredor.BLL.Mode;
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    /// <summary>
    /// 取得遊戲List. The data object holds one array of games per category name; every game gets
    /// the area of the list.
    /// </summary>
    public class NetGameList : NetBase
    {
        /// <summary>
        /// Null until a reply with code Ok is read.
        /// </summary>
        public GameList GameList { get; set; }

        protected NetworkArea Area { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    Dictionary<string, List<GameInfo>> dic = token.ToObject<Dictionary<string, List<GameInfo>>>();
                    foreach (List<GameInfo> games in dic.Values)
                    {
                        games?.ForEach(g => g.Area = Area);
                    }
                    GameList = new GameList { Dic = dic };
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// A null token takes the client's access token. The path carries no query string, so a
        /// subclass may add one.
        /// </summary>
        public NetGameList(TokenInfo token, NetworkArea area)
            : base()
        {
            Token = token;
            Area = area;
            Path = area == NetworkArea.Inland ? "/jsAPI/games/domestic" : "/jsAPI/games/overseas";
            RequestTimeOut = 10000;
        }
    }
}
