/*
 * Claims the reward of one task by POSTing its ID to the task reward endpoint. The ID is the only
 * parameter, and nothing is read from the response.
 */
using briredor.BLL.NetService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 获取任务奖励
    /// </summary>
    public class NetTaskReward : NetBase
    {
        #region public 
        public string ID { get; set; }
        #endregion
        #region public methods
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<briredor.Extension.Tuple<string, string>> list = new List<briredor.Extension.Tuple<string, string>>();
                // ID is read when the parameters are built, not in the constructor, so a later
                // change to the public ID property is what gets used.
                list.Add(briredor.Extension.Tuple.Create("id", ID));
                string parameter = briredor.Extension.ExtensionFunction.JointString(list);
                return parameter;
            }
            catch (JsonReaderException)
            {
            }
            catch (Exception)
            {
            }
            // Any exception while building the pair is swallowed without logging, and an empty
            // string is returned.
            return string.Empty;
        }
        #endregion
        #region construction
        /// <summary>
        /// 获取任务奖励构造函数
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="id">任务奖励ID</param>
        public NetTaskReward(TokenInfo token, string id)
        {
            Path = "/jsAPI/task/reward";
            Token = token;
            Method = "POST";
            ID = id;
        }
        #endregion
    }
}
