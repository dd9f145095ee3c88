/*
 * Keeps one socks proxy session in static state built from a SiteConfig. Shadowsocksstart chooses
 * a site node and splits the site's PAC rule list. It builds the server and socks configurations,
 * initializes a SocksRuntimeDeploy with them and starts it. ChangePort and RecoverCurrent reuse
 * the stored configurations, so they work only after a successful Shadowsocksstart.
 * Shadowsocksstop stops the controller and clears IsOpen. ClosedProxy clears the current user's
 * system proxy settings in the registry and tells WinINet to reload them.
 */
using norlelio.Properties;
using briredor;
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Tools;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace norlelio.BLL.AcceleService
{
    public static class ShadowsockServiceHelper
    {
        /// <summary>
        /// WinINet option codes passed to InternetSetOption in ClosedProxy.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;

        [DllImport("wininet.dll", EntryPoint = "InternetSetOption")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        static bool _settingsReturn, _refreshReturn;

        /// <summary>
        /// Replaced by each Shadowsocksstart and reused by ChangePort and Shadowsocksstop.
        /// </summary>
        static SocksRuntimeDeploy shadowsocksController { get; set; }

        public static string SSserver { get; set; }

        public static string SSname { get; set; }

        public static string Port { get; set; }

        static Server CurrentServerConfig { get; set; }
        static SocksConfig CurrentSocksConfig { get; set; }

        public static bool IsOpen { get; set; } = false;

        /// <summary>
        /// Seeded once from the clock ticks truncated to int, and used to pick a random site node.
        /// </summary>
        public static Random ran = new Random((int)DateTime.Now.Ticks);

        public static void Shadowsocksstart(SiteConfig siteConfig, string siteName = "", bool goback = false, string port = "", string ip = "")
        {
            try
            {
                // A null config or one with no nodes is logged and ignored, leaving any running
                // session unchanged.
                if (siteConfig == null || siteConfig.SiteNodes.Count == 0)
                {
                    LogHepler.WriteLog("not find any side", $@"log\site.log", LogLevel.INFO);
                    return;
                }
                foreach (var site in siteConfig.SiteNodes)
                {
                    LogHepler.WriteLog($"site node {site.Name},name is{site.Domain},port is{site.Tcp_Port}", $@"log\site.log");
                }
                // The upper bound is exclusive, so the index is always a valid node position.
                var ss_index= ran.Next(0, siteConfig.SiteNodes.Count);//随机找一个
                // An ip that matches no node keeps the random one.
                if (!string.IsNullOrWhiteSpace(ip) && siteConfig.SiteNodes.Exists(x => x.IP == ip))
                    ss_index = siteConfig.SiteNodes.FindIndex(x => x.IP == ip);
                // PacFile must be a JSON array of strings. Parse failures are caught below, and
                // the session is then not started.
                List<string> rules = JsonConvert.DeserializeObject<string[]>(siteConfig.PacFile).ToList();
                // Entries starting with "@@@" name domains. Every rule that ContainsEx matches
                // against such a domain, ignoring case, is removed, including the "@@@" entry
                // itself. For example, with substring matching,
                // ["@@@a.com","||a.com","@@b.com","||c.com"] leaves ["@@b.com","||c.com"], and the
                // whitelist becomes ["@@b.com"].
                var proxyDomains = rules?.ToList().FindAll(x => x.StartsWith("@@@"))?.ToList().Select(x => x.Replace("@@@", "")).ToList();
                if (proxyDomains != null)
                    proxyDomains.ForEach(item => rules.RemoveAll(x => x.ContainsEx(item, StringComparison.OrdinalIgnoreCase)));
                // The remaining "@@" rules form the whitelist; they also stay in rules, which is
                // passed whole as the second list.
                var white_site_rules= rules?.FindAll(x => x.StartsWith("@@"));
                
                shadowsocksController = new SocksRuntimeDeploy();
                SSserver = siteConfig.SiteNodes[ss_index].Domain;
                SSname = siteConfig.SiteNodes[ss_index].Name;
                // A non-blank port argument overrides the node's Tcp_Port. int.Parse below throws
                // for a non-numeric value, which the catch logs.
                Port = string.IsNullOrWhiteSpace(port)?siteConfig.SiteNodes[ss_index].Tcp_Port:port;
                // The node's IP is used as the connect address when present. Otherwise its domain
                // is used.
                var address = string.IsNullOrWhiteSpace(siteConfig.SiteNodes[ss_index].IP) ? siteConfig.SiteNodes[ss_index].Domain : siteConfig.SiteNodes[ss_index].IP;
                CurrentServerConfig = new briredor.Tools.Server
                {
                    server = address,
                    method = siteConfig.Method,
                    password = siteConfig.Password,
                    server_port = int.Parse(Port)
                };

               
                CurrentSocksConfig = new SocksConfig
                {
                    config = new SSConfiguration()
                    {
                        tempPath= ConfigHelper.GetConfigPath(),
                        configs = new List<briredor.Tools.Server>() { CurrentServerConfig },
                        enabled = true,
                        global = false,//默认走pac,
                        index = 0,
                        localPort = briredor.Tools.Snippets.GetPort(29727)
                    },
                    pacbuilder=new Pacbuilder(white_site_rules.ToArray(),rules.ToArray(),false,false),
                    islog = EntryPoint.IsDebug,
                    isgoback=goback
                };
                LogHepler.WriteLog($"goback is {CurrentSocksConfig.isgoback}", $@"log\site.log");
                // Initialize must run before TcpRelayChangedRegister and Start. ChangePort repeats
                // the same order on the same controller.
                shadowsocksController.Initialize(CurrentSocksConfig);//调用第一次初始化
               
                LogHepler.WriteLog($"select site node is {SSserver},name is{SSname} ip:{siteConfig.SiteNodes[ss_index].IP.FormatIP()} port:{Port}", $@"log\site.log");
                shadowsocksController.TcpRelayChangedRegister();
                if (EntryPoint.IsDebug)
                    SocksRuntimeDeploy.DomainVisitEvent += SocksRuntimeDeploy_DomainVisitEvent;
                shadowsocksController.Start();
                IsOpen = true;

               
            }
            catch (Exception ex)
            {
                LogHepler.WriteLog($"site start failed", $@"log\site.log");
                ErrorHelper.ErrorPutting(ex, "shadowsocksstart");
            }

        }

        private static void SocksRuntimeDeploy_DomainVisitEvent(string domain)
        {
            try
            {
                LogHepler.WriteLog(domain ?? "", $@"log\domain.log");
            }
            catch
            {

            }
        }

        /// <summary>
        /// 更改端口
        /// </summary>
        /// <param name="port"></param>
        public static void ChangePort(int port)
        {
            try
            {
                // Stopping first also removes the debug domain handler, so the subscription below
                // is not doubled.
                Shadowsocksstop();
                // Changes the stored Server object itself, so RecoverCurrent later reuses this
                // port.
                CurrentServerConfig.server_port = port;
                CurrentSocksConfig.config.configs = new List<briredor.Tools.Server>() { CurrentServerConfig };

                shadowsocksController.Initialize(CurrentSocksConfig);//更改端口直接重新初始化

                LogHepler.WriteLog($"port change {SSserver},name is{SSname} port:{port}", $@"log\site.log");
                shadowsocksController.TcpRelayChangedRegister();
                if (EntryPoint.IsDebug)
                    SocksRuntimeDeploy.DomainVisitEvent += SocksRuntimeDeploy_DomainVisitEvent;
                shadowsocksController.Start();
                IsOpen = true;
            }catch(Exception ex)
            {
                LogHepler.WriteLog($"change port  failed", $@"log\site.log");
                ErrorHelper.ErrorPutting(ex, "changeport");
            }
        }

        /// <summary>
        /// 恢复当前的ss配置
        /// </summary>
        public static void RecoverCurrent()
        {
            // Null before any successful Shadowsocksstart. Otherwise the session restarts with the
            // last port used.
            if (CurrentServerConfig == null)
            {
                LogHepler.WriteLog($"current server config is null", $@"log\site.log", LogLevel.WARN);
                return;
            }
            ChangePort(CurrentServerConfig.server_port);
        }

        public static void Shadowsocksstop()
        {
            shadowsocksController?.Stop();
            SocksRuntimeDeploy.DomainVisitEvent -= SocksRuntimeDeploy_DomainVisitEvent;//清除调试关闭后，中途会取消事件
            IsOpen = false;
        }

        public static void ClosedProxy()
        {
            try
            {
                // OpenSubKey returns null when the key is missing, and the resulting exception is
                // logged. The two InternetSetOption calls afterwards tell WinINet the settings
                // changed and refresh them, so running programs pick up the cleared proxy.
                RegistryKey registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                registry.SetValue("ProxyEnable", 0);
                registry.SetValue("ProxyServer", "");
                registry.SetValue("AutoConfigURL", "");
                _settingsReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                _refreshReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "ClosedProxy");
            }
        }
    }
}
