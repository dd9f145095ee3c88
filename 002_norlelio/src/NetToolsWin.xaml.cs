/*
 * A window of network repair tools: it installs, removes or re-enables the tap0901 device through
 * a devcon.exe bundled beside the assembly, resets Winsock and flushes DNS, and opens or restores
 * the hosts file. The constructor wires each RelayCommand into the window's CommandBindings and
 * reads the OS major version into osver before InitializeComponent. The install and uninstall
 * handlers use osver to choose a driver subfolder. The three device and network handlers start
 * result codes at -1, run external processes with bounded waits, then log the outcome through
 * KKLogServer and show it in the shared MessageWin view model from a finally block.
 */
using GalaSoft.MvvmLight.Command;
using HostsFileEditor;
using norlelio.UI.Windows;
using norlelio.ViewModel;
using norlelio.Windows;
using briredor.Tools;
using System;
using System.Windows.Input;
using briredor.KKLog;
using briredor.Extension;
using System.Diagnostics;
using System.Reflection;
using norlelio.BLL.AcceleService;

namespace norlelio
{
    /// <summary>
    /// NetToolsWin.xaml 的交互逻辑
    /// </summary>
    public partial class NetToolsWin : WindowBase
    {
        #region 安装tap适配器
        #region 命令
        /// <summary>
        /// OS major version, taken from the text before the first dot of the caption value. Values
        /// of 10 and above select the "_ver" driver folders; lower values, including 0 from a
        /// failed parse, select the plain x64/x86 folders.
        /// </summary>
        public int osver;
        public RelayCommand SetupNetwordCardCommand { get; set; }
        #endregion
        #region 命令方法

        #endregion

        #region 命令
        public RelayCommand UninstallNetwordCardCommand { get; set; }
        #endregion

        #region 命令方法

        #endregion

        #region 命令
        public RelayCommand ResetNetwordCardCommand { get; set; }
        #endregion

        #region 命令方法

        #endregion

        #region 命令
        /// <summary>  
        /// 打开域名劫持文件  
        /// </summary>  
        public RelayCommand OpenLocalHostCommand { get; set; }
        #endregion

        #region 命令
        public RelayCommand ResetHostCommand { get; set; }
        #endregion
        #endregion
        public NetToolsWin()
        {
            //使你创建的命令可以和这个窗口关联（使快捷键可用，一般情况下不用写，只有自己创建的 Command 才写）
            this.CommandBindings.Add(new CommandBinding(SetupNetwordCardCommand = new RelayCommand(SetupNetwordCard)));
            this.CommandBindings.Add(new CommandBinding(UninstallNetwordCardCommand = new RelayCommand(UninstallNetwordCard)));
            this.CommandBindings.Add(new CommandBinding(ResetNetwordCardCommand = new RelayCommand(ResetNetwordCard)));
            this.CommandBindings.Add(new CommandBinding(OpenLocalHostCommand = new RelayCommand(OpenLoaclHost)));
            this.CommandBindings.Add(new CommandBinding(ResetHostCommand = new RelayCommand(ResetHost)));
            var osCaption = Snippets.GetOSVersionAndCaption();
            // A blank version value is logged as a warning with an empty exception, and osver
            // falls back to 10, which selects the "_ver" folders.
            if (string.IsNullOrWhiteSpace(osCaption.Value))
            {
                ErrorHelper.ErrorPutting(new Exception(), "NetToolsWin", GlobalErrorType.Waning, true);
                osver = 10;
            }
            else
            {
                // Example: "6.1.7601" splits to "6", giving osver 6 and the x64/x86 folder;
                // "10.0.19045" gives 10. If the first part is not numeric, TryParse leaves osver
                // at 0.
                int.TryParse(osCaption.Value?.Split('.')[0],out osver);
            }

            InitializeComponent();
        }

        private void ResetHost()
        {
            try
            {
                var result = WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new ViewModel.MessageWinViewModel() { IsCancel = true, Message = "系统Host恢复为初始状态,您自定义的host配置将被清除请谨慎使用。" }) as ViewModel.MessageWinViewModel;
                if (result.Result == ViewModel.MessageBoxResult.Cancel)
                {
                    return;
                }
                // Restore runs before Save, so the saved file holds the default entries; the
                // success message appears only after both calls return, and any exception shows
                // the failure message and is logged instead.
                HostsFile.Instance.RestoreDefault();
                HostsFile.Instance.Save();
                WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new ViewModel.MessageWinViewModel() { Message = "重置host成功。" });
            }
            catch (Exception ex)
            {
                WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new ViewModel.MessageWinViewModel() { Message = "重置host失败,请将日志发送管理员。" });
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.Waning, true);
            }
        }

        private void OpenLoaclHost()
        {
            try
            {
                // The argument is the etc folder, not the hosts file, so the shell opens the
                // folder; failures are only logged, with no message shown.
                Process.Start("c:\\Windows\\System32\\drivers\\etc");
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.Waning, true);
            }
        }
        private void SetupNetwordCard()
        {
            // Builds assembly folder\Driver\<arch>\devcon.exe. CodeBase is a file URI, so
            // Uri.LocalPath turns it into a file path first. Example: a 64-bit OS with osver 6
            // gives ...\Driver\x64\devcon.exe; with osver 10 it gives
            // ...\Driver\x64_ver\devcon.exe.
            string path = Assembly.GetExecutingAssembly().CodeBase;
            path = new Uri(path).LocalPath;
            path = System.IO.Path.GetDirectoryName(path);
            path = System.IO.Path.Combine(path, "Driver");
            path = System.IO.Path.Combine(path, briredor.Tools.Snippets.Is64BitOS() ? osver < 10 ? "x64" : "x64_ver" : osver < 10 ? "x86" : "x86_ver");
            path = System.IO.Path.Combine(path, "devcon.exe");
            // 0 means success for the message and log in finally; any exception leaves -1.
            int result = -1;

            try
            {

                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;//输出参数设定  
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.FileName = path;
                p.StartInfo.Arguments = "status tap0901";
                p.Start();
                // Waits up to 10 s, then reads every remaining output line, concatenated without
                // separators, so the status words are matched anywhere in one string.
                p.WaitForExit(10000);
                string output = string.Empty;
                while (!p.StandardOutput.EndOfStream)
                {
                    output += p.StandardOutput.ReadLine();
                }
                // If the device is already running, the method succeeds without changing anything.
                // The return still runs the finally block, so success is shown and logged.
                if (output.ContainsEx("running", StringComparison.OrdinalIgnoreCase))
                {
                    result = 0;
                    return;
                }
                // If the device is disabled, it is enabled, and the result is set to 0 once the
                // wait ends, without reading p1's exit code.
                if (output.ContainsEx("disabled", StringComparison.OrdinalIgnoreCase))
                {
                    Process p1 = new Process()
                    {
                        StartInfo =
                        {
                            UseShellExecute=false,CreateNoWindow=true,
                            FileName=path,
                            Arguments= "enable tap0901"
                        }
                    }; p1.Start();
                    p1.WaitForExit(10000);
                    result = 0;
                    return;
                }

                // In any other status, an existing device is removed first. The remove exit code
                // is not read, so the install below runs either way.
                Process p2 = new Process()
                {
                    StartInfo =
                        {
                            UseShellExecute=false,CreateNoWindow=true,
                            FileName=path,
                            Arguments= "remove tap0901"
                        }
                };
                p2.Start();
                p2.WaitForExit(10000);


                // UseShellExecute keeps its default here, so Verb "runas" requests elevation.
                // WorkingDirectory is the devcon folder, so the relative OemVista.inf name is
                // looked up there.
                Process p3 = new Process()
                {
                    StartInfo =
                    {
                        FileName=path,
                        Arguments= "install OemVista.inf tap0901",
                        WorkingDirectory=System.IO.Path.GetDirectoryName(path),
                        Verb="runas",
                        WindowStyle= ProcessWindowStyle.Hidden,
                    }
                };
                p3.Start();
                p3.WaitForExit(10000);
                // Only this exit code decides success on the reinstall path. If the process has
                // not exited after 10 s, reading ExitCode throws, result stays -1, and failure is
                // reported.
                result = p3.ExitCode;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.Waning, true);
            }
            finally
            {
                string message;
                // Runs after success, an early return or an exception. The outcome is logged with
                // the current user's UID, which is null when no user info is loaded, and shown in
                // the shared MessageWin view model with NetToolsWin as the owner.
                if (result == 0)
                {
                    message = "安装成功";
                    KKLogServer.Instance.LogPost(new KKLocalNetOperateAction() { NetOperateStatus = LocalNetOperater.InstallSuccess }, ViewModelLocator.UserLogInfo?.UserInfo?.UID);
                }
                else
                {
                    message = "安装失败";
                    KKLogServer.Instance.LogPost(new KKLocalNetOperateAction() { NetOperateStatus = LocalNetOperater.InstallFailed }, ViewModelLocator.UserLogInfo?.UserInfo?.UID);
                }

                ViewModelLocator.MessageWin.Message = message;
                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.NetToolsWin, true, ViewModelLocator.MessageWin);
            }
        }

        private void UninstallNetwordCard()
        {
            // Uses the same driver path as SetupNetwordCard, but only runs the remove step.
            string path = Assembly.GetExecutingAssembly().CodeBase;
            path = new Uri(path).LocalPath;
            path = System.IO.Path.GetDirectoryName(path);
            path = System.IO.Path.Combine(path, "Driver");
            path = System.IO.Path.Combine(path, briredor.Tools.Snippets.Is64BitOS() ? osver < 10 ? "x64" : "x64_ver" : osver < 10 ? "x86" : "x86_ver");
            path = System.IO.Path.Combine(path, "devcon.exe");
            // Stays -1, meaning failure, unless devcon exits with 0.
            int result = -1;
            try
            {
                Process p = new Process()
                {
                    StartInfo =
                    {
                        UseShellExecute=false,CreateNoWindow=true,
                        FileName=path,
                        Arguments= "remove tap0901"
                    }
                };
                p.Start();
                p.WaitForExit(10000);
                // If devcon has not exited after 10 s, reading ExitCode throws and failure is
                // reported.
                result = p.ExitCode;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.Waning, true);
            }
            finally
            {
                // The message is shown after every attempt; only a removal that exited with 0 is
                // reported and logged as a success. Exceptions from logging or showing the window
                // are swallowed so they do not leave the command.
                try
                {
                    string message = result == 0 ? "移除成功" : "移除失败";
                    if (result == 0)
                        KKLogServer.Instance.LogPost(new KKLocalNetOperateAction() { NetOperateStatus = LocalNetOperater.UninstallSuccess }, ViewModelLocator.UserLogInfo?.UserInfo?.UID);
                    ViewModelLocator.MessageWin.Message = message;
                    WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.NetToolsWin, true, ViewModelLocator.MessageWin);

                }
                catch (Exception)
                { }
            }
        }


        private void ResetNetwordCard()
        {
            // The two processes run in sequence: the DNS flush starts only after netsh has exited,
            // and the proxy is closed after both.
            var p = new Process();
            p.StartInfo.FileName = "netsh";
            p.StartInfo.Arguments = "winsock reset";
            p.StartInfo.Verb = "runas";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;

            var p1 = new Process();
            p1.StartInfo.FileName = "ipconfig";
            p1.StartInfo.Arguments = "/flushdns";
            p1.StartInfo.Verb = "runas";
            p1.StartInfo.UseShellExecute = false;
            p1.StartInfo.CreateNoWindow = true;
            int winsockExit = -1;
            int flushExit = -1;

            try
            {
                p.Start();

                // Waits for netsh with no time limit, while the flush gets only 10 s. If the flush
                // is still running, reading ExitCode throws, flushExit stays -1, and ClosedProxy
                // is skipped.
                p.WaitForExit();
                winsockExit = p.ExitCode;

                p1.Start();

                p1.WaitForExit(10000);
                flushExit = p1.ExitCode;
                // Runs only when both ExitCode reads succeeded, whatever their values. If it
                // throws, the exit codes are already recorded, so the reported outcome does not
                // change.
                ShadowsockServiceHelper.ClosedProxy();

            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.Waning, true);
            }
            finally
            {
                string message;
                // Success needs both exit codes to be 0. Example: winsock 0 with a timed-out flush
                // (-1) reports "重置失败" and logs NetRestFailed.
                if (winsockExit == 0 && flushExit == 0)
                {
                    message = "重置成功,请重新启动电脑。";
                    KKLogServer.Instance.LogPost(new KKLocalNetOperateAction() { NetOperateStatus = LocalNetOperater.NetRest }, ViewModelLocator.UserLogInfo?.UserInfo?.UID);
                }
                else
                {
                    message = "重置失败";
                    KKLogServer.Instance.LogPost(new KKLocalNetOperateAction() { NetOperateStatus = LocalNetOperater.NetRestFailed }, ViewModelLocator.UserLogInfo?.UserInfo?.UID);
                }
                ViewModelLocator.MessageWin.Message = message;
                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.NetToolsWin, true, ViewModelLocator.MessageWin);
            }
        }
    }
}
