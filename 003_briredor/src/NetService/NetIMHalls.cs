/*
 * Lists IM chat halls, optionally filtered by game, one page at a time. The constructor encodes
 * the filter and paging into the path's query. ProcessData fills Halls, Has_Next and Using from
 * the response.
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

    public class NetIMHalls : NetBase
    {
        /// <summary>
        /// IM 聊天大厅列表 数据类
        /// </summary>
        public List<IMHall> Halls { get; set; }
        /// <summary>
        /// 当前用户所在聊天大厅
        /// </summary>
        public string Using { get; set; }
        /// <summary>
        /// 是否还有下一页
        /// </summary>
        public bool Has_Next { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    Halls = token.GetJSONValue<List<IMHall>>("halls");
                    Has_Next = token.GetJSONValue<bool>("has_next");
                    Using = token.GetJSONValue<string>("using");
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }
        public NetIMHalls(TokenInfo token, string game_id = "", int page = 0, int limit = 1500)
            : base()
        {
            List<Tuple<string, string>> joint = new List<Tuple<string, string>>();
            // A null, empty or whitespace game_id is left out entirely. With the defaults, the
            // query holds only page and limit: page 0 and limit 1500.
            if (!string.IsNullOrWhiteSpace(game_id))
                joint.Add(Tuple.Create("game_id", game_id));
            // page and limit are always sent. Neither is range-checked, so a negative value goes
            // out unchanged.
            joint.Add(Tuple.Create("page", page.ToString()));
            joint.Add(Tuple.Create("limit", limit.ToString()));
            string param = joint.JointString(true, "&", "=");
            Path = "/im/hall/list";
            if (!string.IsNullOrEmpty(param))
                Path = Path + "?" + param;
            Token = token;
        }
    }
}
