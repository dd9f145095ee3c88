/*
 * Searches group chats and private chats by keyword. The constructor URL-encodes the keyword into
 * the query string of the search endpoint and sets IsWithHeader. ProcessData reads the "halls" and
 * "rooms" arrays into Halls and Rooms.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Web;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 查询群聊和私聊
    /// </summary>
    public class NetQueryBoth : NetBase
    {
        #region 公开属性
        public List<IMHall> Halls { get; set; }
        public List<IMRoom> Rooms { get; set; }
        #endregion
        #region construction
        /// <summary>
        /// 查询群聊和私聊构造函数
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="keyword">关键字</param>
        public NetQueryBoth(TokenInfo token,string keyword)
        {
            IsWithHeader = true;
            var tupleList = new List<briredor.Extension.Tuple<string, string>>();
            // The keyword is encoded before the pairs are joined, so "a b" is stored as "a+b", and
            // characters such as & or ? cannot split the query string.
            tupleList.Add(briredor.Extension.Tuple.Create("keyword", HttpUtility.UrlEncode(keyword)));
            string nextPath = tupleList.JointString();
            Path = "/im/query/both";
            if (!string.IsNullOrEmpty(nextPath))
            {
                Path += "?" + nextPath;
            }
            Token = token;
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
                        // Empty lists are the fallbacks here. Both properties still stay null when
                        // the code is not Ok or the JSON token is null.
                        Halls = token.GetJSONValue<List<IMHall>>("halls", new List<IMHall>());
                        Rooms = token.GetJSONValue<List<IMRoom>>("rooms", new List<IMRoom>());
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
