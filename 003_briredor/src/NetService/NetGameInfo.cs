/*
 * Requests details for one game by its id and turns the reply into a GameInfo. The constructor
 * stores the token and a timeout of 10000, and builds a path that carries the id as a query
 * string. ProcessData then reads the "info" object of the reply. GameInfo stays unset unless Code
 * is Ok, the token is non-null and parsing succeeds, and any failure is reported as a warning
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using briredor.BLL.Mode;
using briredor.BLL.NetService;
using briredor.Extension;
using Newtonsoft.Json.Linq;

namespace briredor.NetService
{
    /// <summary>
    /// 取得遊戲資訊
    /// </summary>
    public class NetGameInfo : NetBase
    {
        /// <summary>
        /// Gets or sets the game info.
        /// </summary>
        /// <value>The game info.</value>
        public GameInfo GameInfo { get; set; }

        /// <summary>
        /// 處理資料
        /// </summary>
        /// <param name="token"></param>
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                    if (token != null)
                    {
                        // Re-parses the token's text as a JObject, which throws if the reply is
                        // not a JSON object; the catch blocks below turn that into a warning.
                        var json = JObject.Parse(token.ToString());

                        // A reply without "info" makes json["info"] null, so ToObject throws and
                        // lands in the general catch.
                        GameInfo = json["info"].ToObject<GameInfo>();
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException je)
            {
                briredor.Tools.ErrorHelper.ErrorPutting(je, je.TargetSite?.Name, Tools.GlobalErrorType.warning, true);
            }
            catch (Exception e)
            {
                briredor.Tools.ErrorHelper.ErrorPutting(e, e.TargetSite?.Name, Tools.GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="GameID">The game identifier.</param>
        public NetGameInfo(TokenInfo token, string GameID)
        {
            this.Token = token;
            this.Path = "/jsAPI/games/info";
            var Params = new List<briredor.Extension.Tuple<string, string>>();

            this.RequestTimeOut = 10 * 1000;

            Params.Add(briredor.Extension.Tuple.Create<string, string>("id", GameID));

            var paramString = Params.JointString(true, "&", "=");

            // Keeps a lone "?" off the path when the joined parameter string is empty.
            if (!string.IsNullOrEmpty(paramString))
            {
                this.Path += "?" + paramString;
            }
        }

    }
}
