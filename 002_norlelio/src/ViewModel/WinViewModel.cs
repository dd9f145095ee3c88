/*
 * Window-level view model. It exposes OS and mode flags, makes sure Windows Firewall allow rules
 * exist for the app and its helper executables, and handles app-wide shutdown. The constructor
 * sets IsWin10 from the OS version, runs FireWallRulesAdd on a pool thread and registers a
 * "ProcessCleanup" handler. That handler hides the windows passed in the message, then on a
 * background task logs the quit, stops the log server, stops acceleration and disposes the
 * IM/audio view model. A continuation then disposes the windows, unregisters and exits with code
 * 0. FireWallRulesAdd looks up each rule by name and direction, adds it when absent, and otherwise
 * repoints a program rule whose path differs.
 */
using norlelio.BLL.AcceleService;
using briredor.KKLog;
using briredor.Tools;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WindowsFirewallHelper;
using WindowsFirewallHelper.FirewallRules;

namespace norlelio.ViewModel
{
    public class WinViewModel : ViewModelBase
    {
        #region 属性
        private bool _WB_MODE;
        public bool WB_MODE
        {
            get { return _WB_MODE; }
            set { Set(() => WB_MODE, ref _WB_MODE, value); }
        }
        private bool _KKVoiceEnble;
        /// <summary>
        /// 语音设置是否可用
        /// </summary>
        public bool KKVoiceEnble
        {
            get { return _KKVoiceEnble; }
            set { Set(() => KKVoiceEnble, ref _KKVoiceEnble, value); }
        }
        /// <summary>
        /// True when the reported OS version is 10.0 or later.
        /// </summary>
        private bool _IsWin10;
        public bool IsWin10
        {
            get { return _IsWin10; }
            set { Set(() => IsWin10, ref _IsWin10, value); }
        }
        /// <summary>
        /// Default window caption until a binding or caller changes it.
        /// </summary>
        private string _WinTitle = "KK加速器";
        public string WinTitle
        {
            get { return _WinTitle; }
            set { Set(() => WinTitle, ref _WinTitle, value); }
        }

        #endregion 属性

        #region Function
        public WinViewModel()
        {
            // The Value part must be a dotted version string for Version.Parse below.
            var winVersion = Snippets.GetOSVersionAndCaption( ).Value;
            // An empty version is logged and IsWin10 stays false.
            if( string.IsNullOrEmpty(winVersion) ) {
                ErrorHelper.ErrorPutting(new Exception("win version is null"), "init", GlobalErrorType.Error, true);
            }
            else if( Version.Parse("10.0").CompareTo(Version.Parse(winVersion)) <= 0 ) {
                // For example, "10.0.19045" is greater than "10.0" (build 19045 against none), so
                // CompareTo gives a negative value and this runs. "6.1.7601" gives a positive
                // value and leaves the flag false.
                IsWin10 = true;
            }
            // Firewall setup runs off the UI thread so the constructor does not wait for the
            // firewall API; its errors are logged inside the method.
            Task.Factory?.StartNew(
                ( ) => {
                    FireWallRulesAdd( );
                }
            );
            //注册进程清理消息
            Messenger.Default.Register<object>(this, "ProcessCleanup", (o) =>
            {
                // The message payload is passed both here and to the final Dispose, so windows
                // disappear at once while the slower cleanup runs in the background.
                WindowManagementHelper.HideAll(o);
                Task.Factory?.StartNew(
                    ( ) => {
                        // The quit action is posted with the user's UID when someone is logged in,
                        // otherwise with null.
                        KKLogServer.Instance.LogPost(new KKAppAction() { Status = AppStatus.Quit }, ViewModelLocator.UserLogInfo?.UserInfo?.UID);
                        KKLogServer.Instance.Stop();
                        // A bounded wait after Stop gives the quit record a chance to go out
                        // before acceleration stops and the process ends.
                        KKLogServer.Instance.Wait(3000);
                        //停止加速
                        AccelerateHeleper.AccelerateStop(true);
                        // The IM and voice SDKs are left (only if the voice tab began a session).
                        if (GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.ContainsCreated<TIMAudioViewModel>())
                            ViewModelLocator.IMAudio.Dispose();
                    }
                ).ContinueWith(
                    ( res ) => {
                        //销毁窗体
                        WindowManagementHelper.Dispose(o);
                        // A plain ContinueWith runs whether the cleanup task finished or faulted,
                        // so window disposal and exit still happen when a cleanup step throws.
                        Messenger.Default.Unregister<object>(this, "ProcessCleanup");
                        // Exit code 0 ends the whole process here, so nothing after this handler
                        // runs.
                        Environment.Exit(0);
                    }
                );
            }, true);
        }

        /// <summary>
        /// Checks ten rules: "kkicmp", "kk", "kkredirector", "kklocal" and "kkgwhost", each inbound
        /// and outbound, all allowing traffic on the Domain, Private and Public profiles. ICMP
        /// rules are only added when missing. Each program rule is added when missing, left alone
        /// when its path matches, or repointed when the path differs. Everything sits in one try,
        /// so the first exception skips all later rules and is logged.
        /// </summary>
        private void FireWallRulesAdd( )
        {
            try {
                // Full path of the running executable, used for the "kk" rules and as the base
                // folder for the helper paths.
                var moduleName = Process.GetCurrentProcess().MainModule.FileName;
                var mainDirectory = Path.GetDirectoryName(moduleName);
                // The folder follows OS bitness, not process bitness. On 64-bit Windows this gives
                // <exe dir>\wfp\runtime\x64\kkproxy.exe. proxyPath (kkproxy) feeds the "kklocal"
                // rules, and redirectorPath (kkredirector) feeds the "kkredirector" rules.
                var proxyPath = mainDirectory + @"\wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86") + @"\kkproxy.exe";
                var redirectorPath = mainDirectory + @"\wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86") + @"\kkredirector.exe";
                // gwhost.exe is expected next to the main executable and feeds the "kkgwhost"
                // rules.
                var hostPath = mainDirectory + @"\gwhost.exe";
                // Only the first rule with this name and direction is considered; any further
                // duplicates are not inspected.
                var allowInIcmpRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kkicmp" && (r.Direction == FirewallDirection.Inbound));
                if( allowInIcmpRule == null ) {
                    // ICMP rules are built as FirewallWASRule with protocol ICMPv4 and no program
                    // path, so they apply to ICMPv4 from any program.
                    var icmpRule = new FirewallWASRule("kkicmp", FirewallAction.Allow, FirewallDirection.Inbound, FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public) {
                        Direction = FirewallDirection.Inbound,
                        Protocol = FirewallProtocol.ICMPv4
                    };
                    FirewallManager.Instance.Rules.Add(icmpRule);
                    LogHepler.WriteLog("add firewall in_icmp_rule", "log\\firewall.log");
                }
                else {
                    // An existing inbound ICMP rule is kept unchanged; only a log line is written.
                    LogHepler.WriteLog("firewall in_icmp_rule path changed", "log\\firewall.log");
                }
                var allowOutIcmpRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kkicmp" && (r.Direction == FirewallDirection.Outbound));
                if( allowOutIcmpRule == null ) {
                    var icmpRule = new FirewallWASRule("kkicmp", FirewallAction.Allow, FirewallDirection.Outbound, FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public) {
                        Direction = FirewallDirection.Outbound,
                        Protocol = FirewallProtocol.ICMPv4
                    };
                    FirewallManager.Instance.Rules.Add(icmpRule);
                    LogHepler.WriteLog("add firewall out_icmp_rule", "log\\firewall.log");
                }
                else {
                    LogHepler.WriteLog("firewall kk out_icmp_rule exist", "log\\firewall.log");
                }


                // The "kk" pair covers the running executable itself.
                var rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kk" && (r.Direction == FirewallDirection.Inbound));
                if( rule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var appRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kk", FirewallAction.Allow, moduleName);
                    appRule.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                    LogHepler.WriteLog("add firewall in_rule", "log\\firewall.log");
                }
                else if( rule.ApplicationName.Equals(moduleName) ) {
                    // string.Equals is ordinal and case-sensitive, so a stored "C:\App\kk.exe"
                    // against a current "c:\app\kk.exe" counts as different and is rewritten.
                    LogHepler.WriteLog("firewall kk in_rule exist", "log\\firewall.log");
                }
                else {
                    // Repoints the existing rule in place instead of adding a second "kk" rule
                    // with the same name and direction.
                    rule.ApplicationName = moduleName;
                    LogHepler.WriteLog("firewall kk in_rule path changed", "log\\firewall.log");
                }
                var outrule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kk" && (r.Direction == FirewallDirection.Outbound));
                if( outrule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var appRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kk", FirewallAction.Allow, moduleName);
                    appRule.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                    LogHepler.WriteLog("add firewall out_rule", "log\\firewall.log");
                }
                else if( outrule.ApplicationName.Equals(moduleName) ) {
                    LogHepler.WriteLog("firewall kk out_rule exist", "log\\firewall.log");
                }
                else {
                    outrule.ApplicationName = moduleName;
                    LogHepler.WriteLog("firewall kk out_rule path changed", "log\\firewall.log");
                }
                // The "kkredirector" pair follows the same add, keep or repoint pattern, using the
                // OS-bitness redirector path.
                var allowRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kkredirector" && (r.Direction == FirewallDirection.Inbound));
                if( allowRule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var appRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kkredirector", FirewallAction.Allow, redirectorPath);
                    appRule.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                    LogHepler.WriteLog("add firewall int_redirector_rule", "log\\firewall.log");
                }
                else if( allowRule.ApplicationName.Equals(redirectorPath) ) {
                    LogHepler.WriteLog("firewall kk int_redirector_rule exist", "log\\firewall.log");
                }
                else {
                    allowRule.ApplicationName = redirectorPath;
                    LogHepler.WriteLog("firewall kk int_redirector_rule path changed", "log\\firewall.log");
                }
                var outallowRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kkredirector" && (r.Direction == FirewallDirection.Outbound));
                if( outallowRule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var appRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kkredirector", FirewallAction.Allow, redirectorPath);
                    appRule.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                    LogHepler.WriteLog("add firewall out_redirector_rule", "log\\firewall.log");
                }
                else if( outallowRule.ApplicationName.Equals(redirectorPath) ) {
                    LogHepler.WriteLog("firewall kk out_redirector_rule exist", "log\\firewall.log");
                }
                else {
                    outallowRule.ApplicationName = redirectorPath;
                    LogHepler.WriteLog("firewall kk out_redirector_rule path changed", "log\\firewall.log");
                }
                // The "kklocal" pair points at the proxy executable chosen by OS bitness.
                var localTunRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kklocal" && (r.Direction == FirewallDirection.Inbound));
                if( localTunRule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var appRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kklocal", FirewallAction.Allow, proxyPath);
                    appRule.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                    LogHepler.WriteLog("add firewall in_local_rule", "log\\firewall.log");
                }
                else if( localTunRule.ApplicationName.Equals(proxyPath) ) {
                    LogHepler.WriteLog("firewall kk in_local_rule exist", "log\\firewall.log");
                }
                else {
                    localTunRule.ApplicationName = proxyPath;
                    LogHepler.WriteLog("firewall kk in_local_rule path changed", "log\\firewall.log");
                }
                var outlocalTunRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kklocal" && (r.Direction == FirewallDirection.Outbound));
                if( outlocalTunRule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var appRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kklocal", FirewallAction.Allow, proxyPath);
                    appRule.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                    LogHepler.WriteLog("add firewall out_local_rule", "log\\firewall.log");
                }
                else if( outlocalTunRule.ApplicationName.Equals(proxyPath) ) {
                    LogHepler.WriteLog("firewall kk out_local_rule exist", "log\\firewall.log");
                }
                else {
                    outlocalTunRule.ApplicationName = proxyPath;
                    LogHepler.WriteLog("firewall kk out_local_rule path changed", "log\\firewall.log");
                }
                // The "kkgwhost" pair points at gwhost.exe in the main folder.
                var ghostRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kkgwhost" && (r.Direction == FirewallDirection.Inbound));
                if( ghostRule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var hostRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kkgwhost", FirewallAction.Allow, hostPath);
                    hostRule.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(hostRule);
                    LogHepler.WriteLog("add firewall in_host_rule", "log\\firewall.log");
                }
                else if( ghostRule.ApplicationName.Equals(hostPath) ) {
                    LogHepler.WriteLog("firewall kk gwhost_rule_in exist", "log\\firewall.log");
                }
                else {
                    ghostRule.ApplicationName = hostPath;
                    LogHepler.WriteLog("firewall kk gwhost_rule_in path changed", "log\\firewall.log");
                }
                var outghostRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "kkgwhost" && (r.Direction == FirewallDirection.Outbound));
                if( outghostRule == null ) {
                    //安全原因，必须先指定配置文件，才能设置方向，再指定规则类型，然后是协议， 最后才能添加端口
                    var hostRule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "kkgwhost", FirewallAction.Allow, hostPath);
                    hostRule.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(hostRule);
                    LogHepler.WriteLog("add firewall out_gwhost_rule", "log\\firewall.log");
                }
                else if( outghostRule.ApplicationName.Equals(hostPath) ) {
                    LogHepler.WriteLog("firewall kk out_gwhost_rule exist", "log\\firewall.log");
                }
                else {
                    outghostRule.ApplicationName = hostPath;
                    LogHepler.WriteLog("firewall kk out_gwhost_rule path changed", "log\\firewall.log");
                }
            }
            catch( Exception exp ) {
                // For example, if adding the first missing rule throws, none of the later rules
                // are checked on this run; the next constructor call tries again.
                ErrorHelper.ErrorPutting(exp, "firewall rules add", GlobalErrorType.Error, true);
            }
        }
        #endregion Function

    }
}
