using System;
using System.Collections.Generic;
using briredor.Tools;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// wfp 加速模式
    /// </summary>
    public class Netfilter : IDisposable
    {
        /// <summary>
        /// nf的控制器
        /// </summary>
        public NFController pNFController = new NFController();

        /// <summary>
        /// ss的控制器
        /// </summary>
        public SSController pSSController = new SSController();

        /// <summary>
        /// NF日志
        /// </summary>
        private static string netfilterlog = "log\\kkwfp.log";

        /// <summary>
        /// 构造函数
        /// </summary>
        public Netfilter()
        {
            // Creates BaseDirectory\log up front so the controllers' log files have a folder.
            string logpath = AppDomain.CurrentDomain.BaseDirectory + @"\log\";
            if (!System.IO.Directory.Exists(logpath))
            {
                System.IO.Directory.CreateDirectory(logpath);
            }
        }

        /// <summary>
        /// Runs Stop on both controllers when the object is collected without being disposed.
        /// </summary>
        ~Netfilter()
        {
            this.Dispose();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="processes"></param>
        /// <param name="ssconfig"></param>
        /// <param name="isTcpNodelay"></param>
        /// <returns></returns>
        public bool Start(List<string> processes, SSconfig ssconfig, bool isTcpNodelay, List<string> limit_processes = null, int limit_speed = 0, bool bypassdns = false, string dnsserver = "", string ingress_address = "")
        {
            //获取可用端口
            int proxyport = Snippets.GetPort(19728);
            // This line and the failure messages below log to the absolute path under
            // BaseDirectory.
            LogHepler.WriteLog(string.Format("red set port is {0}", proxyport), AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);

            //启动sscontroller
            bool ss = this.pSSController.Start(ssconfig, isTcpNodelay, true, proxyport);
            // If the proxy fails, the redirector is never launched and nothing is stopped.
            if (ss == false)
            {
                LogHepler.WriteLog("start sscontroller failed", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);
                return false;
            }

            //启动pnfcontroller
            bool ret = this.pNFController.PipStart(processes, "127.0.0.1", proxyport.ToString(), limit_processes, limit_speed, bypassdns, false, dnsserver, ingress_address: ingress_address);
            // This overload always passes false for ICMP. On failure, both controllers are
            // stopped, including the proxy that did start.
            if (ret == false)
            {
                LogHepler.WriteLog("start pnfcontroller failed", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);
                this.Stop();
            }

            return ret;
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="processes"></param>
        /// <param name="localNodeIp"></param>
        /// <param name="localPort"></param>
        /// <returns></returns>
        public bool Start(List<string> processes, string localNodeIp, string localPort, List<string> limit_processes = null, int limit_speed = 0, bool bypassdns = false, string dnsserver = "", string ingress_address = "")
        {
            //启动pnfcontroller
            bool ret = this.pNFController.PipStart(processes, localNodeIp, localPort, limit_processes, limit_speed, bypassdns, false, dnsserver, ingress_address: ingress_address);
            // No proxy is started here, but Stop still calls pSSController.Stop.
            if (ret == false)
            {
                LogHepler.WriteLog("start pnfcontroller failed", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);
                this.Stop();
            }

            return ret;
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="ssconfig"></param>
        /// <param name="strategy"></param>
        /// <param name="isTcpNodelay"></param>
        /// <returns></returns>
        public bool Start(SSconfig ssconfig, LocalModel.AccStrategy strategy, bool isTcpNodelay, string ingress_address = "")
        {
            //获取可用端口
            int proxyport = Snippets.GetPort(19728);
            LogHepler.WriteLog(string.Format("red set port is {0}", proxyport), AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);

            //启动sscontroller
            bool ss = this.pSSController.Start(ssconfig, isTcpNodelay, true, proxyport);
            // In this overload, every redirector setting comes from strategy, including ICMP and
            // its address.
            if (ss == false)
            {
                LogHepler.WriteLog("start sscontroller failed", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);
                return false;
            }

            //启动pnfcontroller
            bool ret = this.pNFController.PipStart(strategy.Processes, "127.0.0.1", proxyport.ToString(), strategy.Limit_Processes, strategy.Limit_Speed, strategy.BypassDns, strategy.Open_ICMP, strategy.DNS_Server, strategy.ICMP_Adress, ingress_address);
            if (ret == false)
            {
                LogHepler.WriteLog("start pnfcontroller failed", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog, LogLevel.INFO);
                this.Stop();
            }

            return ret;
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // The proxy is stopped first, then the redirector process.
            this.pSSController.Stop();
            this.pNFController.Stop();
        }
    }
}
