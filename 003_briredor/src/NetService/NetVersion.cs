/*
 * Checks for a software update for a given branch and tag. The constructor sets the update
 * endpoint, turns off IsWithHeader, IsPutUIMessage and DefaultProcess, sets a RequestTimeOut of
 * 5000, and adds branch and tag to the query string. ProcessData copies the version, installer,
 * checksum and update notes from the response. With no access modifier, the class is internal to
 * its assembly.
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
    /// 获取版本
    /// </summary>
    class NetVersion : NetBase
    {
        #region 公开属性
        public string Version { get; set; }

        public string Installer { get; set; }

        public string Checksum { get; set; }

        public string UpdateNotes { get; set; }
        #endregion
        #region construction
        /// <summary>
        /// 获取版本构造函数
        /// </summary>
        /// <param name="branchkey">分支key</param>
        /// <param name="tagkey">标识key</param>
        public NetVersion(string branchkey, string tagkey)
        {
            Path = "/common/software/update";
            IsWithHeader = false;
            IsPutUIMessage = false;
            RequestTimeOut = 5000;
            var tupleList = new List<briredor.Extension.Tuple<string, string>>();
            DefaultProcess = false;
            // Branch is added before tag, so it comes first in the joined query string.
            tupleList.Add(briredor.Extension.Tuple.Create("branch", branchkey));
            tupleList.Add(briredor.Extension.Tuple.Create("tag", tagkey));
            string nextPath = tupleList.JointString();
            // The "?" is added only when the joined pairs are non-empty.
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
                        // Each string falls back to null, so a partial response leaves its missing
                        // fields null. All four stay null when the code is not Ok or the JSON
                        // token is null.
                        Version = token.GetJSONValue<string>("version", null);
                        Installer = token.GetJSONValue<string>("installer", null);
                        Checksum = token.GetJSONValue<string>("checksum", null);
                        UpdateNotes = token.GetJSONValue<string>("update_notes", null);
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
