/*
 * Requests live streams for a set of game IDs and groups the result by game. The constructor joins
 * the IDs into one "ids" query parameter. ProcessData then looks up each ID from Games under the
 * response's "lives" object and stores every list it finds in Lives. Games is the same list object
 * the caller passed in, so changing that list before the response is processed changes which keys
 * are read.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// 获取直播源
    /// </summary>
    public class NetLives : NetBase
    {
        #region 公开属性
        public Dictionary<string, List<LiveInfo>> Lives = new Dictionary<string, List<LiveInfo>>();
        public List<string> Games = new List<string>();
        #endregion
        #region construction
        /// <summary>
        /// 获取直播源构造函数
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="games">游戏ID列表</param>
        public NetLives(TokenInfo token, List<string> games)
        {
            Token = token;
            Games = games;
            Path = "/jsAPI/games/lives";
            RequestTimeOut = 10000;
            // Each ID is followed by a comma, so ["12","34"] gives "12,34," and an empty list
            // gives an empty value. A null list throws here, since this loop is not inside any
            // try.
            var tupleList = new List<briredor.Extension.Tuple<string, string>>();
            var _idsBuilder = new StringBuilder();
            foreach (string id in games)
            {
                _idsBuilder.Append(id + ",");
            }
            tupleList.Add(briredor.Extension.Tuple.Create("ids", _idsBuilder.ToString()));
            string nextPath = tupleList.JointString();


            if (!string.IsNullOrEmpty(nextPath))
            {
                Path += "?" + nextPath;
            }
        }
        #endregion
        #region 公开方法
        /// <summary>
        /// 处理网络数据
        /// </summary>
        /// <param name="token">json token</param>
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                    if (token != null)
                    {
                        JToken liveToken = token["lives"];
                        // Any() skips an empty "lives" object. A game with no matching key gets
                        // the null fallback and is simply absent from Lives.
                        if (liveToken != null && liveToken.Any())
                        {
                            foreach (string game_id in Games)
                            {
                                List<LiveInfo> lives = liveToken.GetJSONValue<List<LiveInfo>>(game_id, null);
                                if (lives != null)
                                {
                                    // Add throws on a repeated game ID. The general catch then
                                    // logs it, and the entries added before it are kept.
                                    Lives.Add(game_id, lives);
                                }
                            }
                        }
                    }
                }
            }
            catch (JsonReaderException ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
        }
        #endregion
    }
}
