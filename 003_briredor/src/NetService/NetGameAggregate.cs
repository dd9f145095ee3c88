/*
 * Requests aggregate data for one game. The constructor appends game_id to the path as a query
 * string and sets a request timeout of 10000. ProcessData then replaces Game_Aggregates with the
 * aggregate list from the response.
 */
using briredor.BLL.NetService;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    using briredor.Extension;

    public class NetGameAggregate : NetBase
    {
        /// <summary>
        /// Starts as an empty list so it is non-null before any response is processed. ProcessData
        /// passes a new empty list as the fallback when aggregate is missing.
        /// </summary>
        public List<Game_Aggregate> Game_Aggregates = new List<Game_Aggregate>();
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                    Game_Aggregates = token.GetJSONValue<List<Game_Aggregate>>("aggregate", new List<Game_Aggregate>());
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        public NetGameAggregate(TokenInfo token,string game_id)
            : base()
        {
            //返回游戏聚合数据列表
            Token = token;
            Path = "/jsAPI/games/aggregate";
            List<Tuple<string, string>> joint = new List<Tuple<string, string>>();
            RequestTimeOut = 10000;
            // game_id is joined as passed, without the HttpUtility.UrlEncode step that
            // NetIMHallInfo applies to its id.
            joint.Add(Tuple.Create("game_id", game_id));
            string param = joint.JointString(true, "&", "=");
            if (!string.IsNullOrEmpty(param))
                Path += "?" + param;
        }
    }
}
