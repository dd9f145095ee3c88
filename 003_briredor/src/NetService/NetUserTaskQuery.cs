/*
 * Queries the user's tasks for one game, page by page. The constructor always puts game_id, page
 * and limit into the query string, even when game_id is empty. ProcessData fills the task list
 * inside TasksQuery, the TaskLabels list and the Has_Next flag from the response.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 获取用户任务信息
    /// </summary>
    public class NetUserTaskQuery : NetBase
    {
        #region 公开属性
        /// <summary>
        /// TasksQuery is created up front, so ProcessData can set TaskInfoList on it without a null
        /// check.
        /// </summary>
        public TaskQueryInfo TasksQuery { get; set; } = new TaskQueryInfo();

        public List<TaskLabel> TaskLabels = new List<TaskLabel>();
        public bool Has_Next { get; set; }
        #endregion
        #region construction
        /// <summary>
        /// 查询用户任务构造函数
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="gameid">游戏ID</param>
        /// <param name="page">页码</param>
        /// <param name="limit">数量</param>
        public NetUserTaskQuery(TokenInfo token,string gameid ="",int page=0,int limit=1000)
        {
            // With the default arguments, the pairs are game_id "", page "0" and limit "1000".
            var tupleList = new List<briredor.Extension.Tuple<string, string>>();
            tupleList.Add(briredor.Extension.Tuple.Create("game_id", gameid));
            tupleList.Add(briredor.Extension.Tuple.Create("page", page.ToString()));
            tupleList.Add(briredor.Extension.Tuple.Create("limit", limit.ToString()));
            string nextPath = tupleList.JointString();
            Path = "/jsAPI/task/query";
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
                        // Tasks and labels fall back to null when missing, and a null labels value
                        // replaces the initial empty TaskLabels list. Has_Next falls back to
                        // false. Callers should null-check both lists before iterating.
                        TasksQuery.TaskInfoList = token.GetJSONValue<List<TaskInfo>>("tasks", null);
                        Has_Next = token.GetJSONValue<bool>("has_next", false);
                        TaskLabels = token.GetJSONValue<List<TaskLabel>>("labels_all", null);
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
