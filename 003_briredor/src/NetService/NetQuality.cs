/*
 * Reports a quality rating for a game as a POST to the quality log endpoint. The constructor
 * stores the game ID, the rating and the extra data in private properties. GetParameterData turns
 * them into the request parameters. ProcessData parses nothing, so this object exposes nothing
 * from the response.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 标记质量问题
    /// </summary>
    public class NetQuality : NetBase
    {
        #region 私有属性
        private string Game_ID { get; set; }

        private int Response { get; set; }

        private string Extra_Data { get; set; }
        #endregion
        #region construction
        /// <summary>
        /// 标记质量问题
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="game_id">游戏ID</param>
        /// <param name="response">评价标签,1为差，2为一般，3为满意</param>
        /// <param name="extra_data">额外数据，以及问题标签，多个以逗号分割</param>
        public NetQuality(TokenInfo token, string game_id, int response,string extra_data)
        {
            Token = token;
            Game_ID = game_id;
            Response = response;
            Extra_Data = extra_data;
            Path = "/common/log/quality";
            Method = "POST";
        }
        #endregion
        #region 公开方法
        /// <summary>
        /// Builds three pairs in a fixed order, with the values passed as given. For example, game
        /// ID "g1", rating 2 and extra data "a,b" give (game_id,"g1"), (response,"2") and
        /// (extra_data,"a,b").
        /// </summary>
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<briredor.Extension.Tuple<string, string>> tupleList = new List<briredor.Extension.Tuple<string, string>>();
                tupleList.Add(briredor.Extension.Tuple.Create("game_id", Game_ID));
                tupleList.Add(briredor.Extension.Tuple.Create("response", Response.ToString()));
                tupleList.Add(briredor.Extension.Tuple.Create("extra_data", Extra_Data));
                string parameter = tupleList.JointString();
                return parameter;
            }
            catch (JsonReaderException)
            {
            }
            catch (Exception)
            {
            }
            // This line is reached only when building the pairs throws. The exception is swallowed
            // without logging, and an empty parameter string is returned.
            return string.Empty;
        }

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
