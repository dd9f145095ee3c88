using System.Collections.Generic;

namespace norlelio.LocalModel
{
    /// <summary>
    /// 加速策略
    /// </summary>
    public class AccStrategy
    {
        /// <summary>
        /// 转发DNS
        /// </summary>
        public bool BypassDns { get; set; }
        /// <summary>
        /// 打开ICMP
        /// </summary>
        public bool Open_ICMP { get; set; }
        /// <summary>
        /// ICMP过滤地址
        /// </summary>
        public string ICMP_Adress { get; set; }
        /// <summary>
        /// DNS服务器
        /// </summary>
        public string DNS_Server { get; set; }
        /// <summary>
        /// 限制上行速度
        /// </summary>
        public int Limit_Speed { get; set; }
        /// <summary>
        /// 限制加速进程
        /// </summary>
        public List<string> Limit_Processes { get; set; }
        /// <summary>
        /// 加速进程
        /// </summary>
        public List<string> Processes { get; set; }
    }
}
