/*
 * Maps a NetModeType to the lowercase mode text an interface expects and serializes the object
 * with Newtonsoft.Json, so GetJson yields an object whose only property is Mode.
 */
using System;
using briredor.BLL;
using briredor.BLL.Model;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// 通讯模式
    /// </summary>
    [Serializable]
    public class AccelerationPattern
    {
        /// <summary>
        /// 模式
        /// </summary>
        public string Mode { get; set; }

        public AccelerationPattern() { }

        /// <summary>
        /// Returns the same instance so the call can be chained.
        /// </summary>
        public AccelerationPattern SetMode(string accmode)
        {
            this.Mode = accmode;
            return this;
        }

        /// <summary>
        /// 转换模式类型为接口可用
        /// </summary>
        /// <param name="accmode"></param>
        public AccelerationPattern(NetModeType accmode)
        {
            // An enum value with no case here leaves Mode null, which the default Newtonsoft.Json
            // settings write as "Mode":null. WFPNoLocal maps to "wfp2".
            switch (accmode)
            {
                case NetModeType.WFP:
                    this.SetMode(accmode: "wfp");
                    break;
                case NetModeType.KKWFP:
                    this.SetMode(accmode: "kkwfp");
                    break;
                case NetModeType.TAP:
                    this.SetMode(accmode: "tap");
                    break;
                case NetModeType.WFPNoLocal:
                    this.SetMode(accmode: "wfp2");
                    break;
            }
        }

        /// <summary>
        /// 保存给接口的对象
        /// </summary>
        /// <returns></returns>
        public string GetJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
