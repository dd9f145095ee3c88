/*
 * Starts and stops game acceleration through one lazily created AccelerateServer, with shared
 * state kept on ViewModelLocator.LocalNode and the logged-in user's info. AccelerateStart checks
 * the login on the caller's thread, then on a background task checks membership for paid games and
 * may warn or abort. It then calls Acceler, which finds node details by trying the game's modes in
 * order, builds a LocalGameInfo and hands it to Instance.Accelerate. Every abort path goes through
 * CheckErrorStop, which sends a Stop message on the UI thread. AccelerateStop resets the local
 * state and then stops the server either inline or as a task kept in StopTasks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.Tools;
using norlelio.ViewModel;
using static norlelio.BLL.AcceleService.AccelerateServer;
using static norlelio.Windows.WindowsResources;


#nullable disable

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// All members are static, so the server instance, stop tasks and message tokens are shared by
    /// every caller in the process.
    /// </summary>
    public static class AccelerateHeleper
    {
        #region 单例
        /// <summary>
        /// 单例模式
        /// </summary>
        private static readonly Lazy<AccelerateServer> lazy = new Lazy<AccelerateServer>(() => new AccelerateServer());

        /// <summary>
        /// 停止任务
        /// </summary>
        private static List<Task> _StopTasks { get; set; } = new List<Task>();

        /// <summary>
        /// The server is created on first access; Lazy's default thread-safe mode yields one
        /// instance even if the UI thread and a background task reach it at the same time.
        /// </summary>
        public static AccelerateServer Instance => lazy.Value;
        /// <summary>
        /// Hands out the list itself rather than a copy, so callers see and can wait on the tasks
        /// that AccelerateStop(true) appends.
        /// </summary>
        public static List<Task> StopTasks => _StopTasks;
        #endregion
        /// <summary>
        /// 发送加速完成消息后的接受tokens
        /// </summary>
        public static List<string> MessagerTokens = new();
        #region 加速帮助器
        #region 加速
        /// <summary>
        /// 加速开始
        /// </summary>
        /// <param name="current_card">当前游戏名片</param>
        public static void AccelerateStart(GameInfo current_card)
        {
            // This check runs synchronously before any background work; a failed login still sends
            // Stop so the card leaves its starting state.
            if (!ViewModelLocator.UserLogInfo.CheckUserInfo(true))
            {
                CheckErrorStop();
                return;
            }
            // The checks below can make a blocking network call (Fire), so they run off the UI
            // thread, and every window is shown through DispatcherHelper.
            Task.Factory.StartNew(() =>
            {
                // Free games skip every membership check and go straight to Acceler.
                if (!ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.IsFree)
                {
                    #region 免费皮肤服逻辑控制
                    //是皮肤服判断否有下SVIP，2没SVIP弹窗，3有SVIP就正常下发
                    if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.OpenEmu)
                    {
                        // This request uses Auto mode and source ID "0" only to read the usage
                        // type, before a real mode is chosen.
                        NetGameDetail detail = new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, ViewModelLocator.LocalNode.SelectGamenNodeSource?.SelectGameAreaInfo?.ServerID, "0", NetModeType.Auto);
                        ((NetBase)detail).Fire();
                        // Acceleration is blocked here only when the detail reports SVIP usage and
                        // the user lacks SVIP; other usage types fall through to the general VIP
                        // check.
                        if (detail.GetUsage_Type() == Usage_Type.SVIP && !ViewModelLocator.UserLogInfo.UserInfo.Is_Svip)
                        {
                            // The text is set on the shared MessageWin view model, which is passed
                            // as the window's data context below.
                            ViewModelLocator.MessageWin.Message = "该功能为SVIP用户专享，请办理SVIP后重新尝试。";
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, AccelerMain, true, ViewModelLocator.MessageWin);
                            });
                            CheckErrorStop();
                            return;
                        }
                    }
                    #endregion
                    // There are three outcomes: no VIP aborts; VIP with Vip_Switch warns below 10
                    // minutes; other VIP users get a warning below one day unless they have SVIP.
                    // Only the first branch returns, so for example Vip_Minutes 5 with Vip_Switch
                    // set shows the warning and still accelerates.
                    if (!ViewModelLocator.UserLogInfo.UserInfo.Is_Vip)
                    {
                        // When the user is not VIP but has minutes left (say 30), the restore-time
                        // text is shown; at 0 or fewer minutes the expired text is shown.
                        ViewModelLocator.MessageWin.Message = ViewModelLocator.UserLogInfo.UserInfo.Vip_Minutes > 0 ? "请右上角恢复时间后重新尝试。" : "抱歉您的会员时长已到期请续费后尝试。";
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, AccelerMain, true, ViewModelLocator.MessageWin);
                        });
                        CheckErrorStop();
                        return;
                    }
                    else if (ViewModelLocator.UserLogInfo.UserInfo.Vip_Switch)
                    {
                        if (ViewModelLocator.UserLogInfo.UserInfo.Vip_Minutes <= 10)
                        {
                            ViewModelLocator.MessageWin.Message = "您的会员时长已不足10分钟,现在续费即可享受您的专属优惠";
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, AccelerMain, true, ViewModelLocator.MessageWin);
                            });
                        }
                    }
                    else
                    {
                        // 1440 minutes is one day, which matches the warning text.
                        if (!ViewModelLocator.UserLogInfo.UserInfo.IsVIPPlentyTime(1440) && !ViewModelLocator.UserLogInfo.UserInfo.Is_Svip)
                        {
                            ViewModelLocator.MessageWin.Message = "您的会员时长已不足一天,现在续费即可享受您的专属优惠。";
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, AccelerMain, true, ViewModelLocator.MessageWin);
                            });
                        }
                    }
                }
                // The dialogs above are only queued to the UI thread, so acceleration proceeds
                // without waiting for the user to close them.
                Acceler(current_card);
            }).ContinueWith(t =>
            {
                // A throw outside Acceler's own catch is reported the same way, and the Stop
                // signal takes the card out of its accelerating state.
                Exception e = t.Exception.GetBaseException();
                // TargetSite can be null, hence the null-conditional access when naming the
                // failing method.
                e.ErrorPutting(e.TargetSite?.Name, isPutError: true);
                CheckErrorStop();
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Orders the modes by the user's pick, makes sure LocalNode.Detail has nodes, then either
        /// reports a VIP game with no nodes or passes everything to the server. Failures while
        /// fetching details are caught here and end in a Stop.
        /// </summary>
        private static void Acceler(GameInfo current_card)
        {
            {
                GameInfo game = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo;
                // The order of this list decides which mode is tried first when fetching nodes
                // below.
                var modes = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.GameAccType();
                try
                {
                    #region OPCS皮肤服用户选择优先
                    // A picked mode is moved to the front; for example [A, B, C] with C picked
                    // becomes [C, A, B]. When the match is Auto, the order stays and the saved
                    // Mode becomes the first mode's description, so GetModeType later resolves to
                    // that mode.
                    if (!string.IsNullOrWhiteSpace(ViewModelLocator.LocalNode?.SelectGamenNodeSource?.Mode))
                    {
                        var fireModes = new ObservableCollection<NetModeType>(modes);
                        var mode = fireModes.FirstOrDefault(x => x.GetDescription() == ViewModelLocator.LocalNode?.SelectGamenNodeSource?.Mode);
                        if (mode != NetModeType.Auto)
                        {
                            fireModes.Move(fireModes.IndexOf(mode), 0);
                        }
                        else
                        {
                            ViewModelLocator.LocalNode.SelectGamenNodeSource.Mode = fireModes[0].GetDescription();
                        }
                        modes = fireModes.ToList();
                    }
                    #endregion

                    // An existing Detail is reused. Building one here does not call Fire, so the
                    // loop below does the fetch whenever the node list is null or empty.
                    if (ViewModelLocator.LocalNode.Detail is null)
                    {
                        ViewModelLocator.LocalNode.Detail = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Foreign ?
                            new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, modes[0], (int)OperatorType) : new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, ViewModelLocator.LocalNode.SelectGamenNodeSource?.SelectGameAreaInfo?.ServerID, "0", modes[0]);
                    }
                    //没有节点资料的
                    if (ViewModelLocator.LocalNode.Detail.GameNodeList is null || ViewModelLocator.LocalNode.Detail.GameNodeList.List.Count == 0)
                    {
                        //遍历所有加速模式获取资料知道有资料为止
                        foreach (NetModeType x in modes)
                        {
                            // Each attempt replaces Detail, so if no mode returns nodes, Detail
                            // holds the last mode's result. Non-foreign games pass the area's
                            // SrcID here instead of "0".
                            ViewModelLocator.LocalNode.Detail = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Foreign ?
                                new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, x, (int)OperatorType) : new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, ViewModelLocator.LocalNode.SelectGamenNodeSource.SelectGameAreaInfo?.ServerID, ViewModelLocator.LocalNode.SelectGamenNodeSource.SelectGameAreaInfo?.SrcID, x);
                            //获取游戏详细的资料
                            ViewModelLocator.LocalNode.Detail.Fire();
                            //得到节点资料就停止获取
                            if (ViewModelLocator.LocalNode.Detail.GameNodeList?.List?.Count > 0)
                            {
                                // The first mode that returns nodes wins, which is why the
                                // reordering above matters.
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and Stop is sent, and the method returns before anything
                    // reaches the server.
                    e.ErrorPutting(e.TargetSite.Name, isPutError: true);
                    CheckErrorStop();
                    return;
                }
                // ModeType comes from GetModeType, which reads the Mode that may have been
                // rewritten above.
                LocalGameInfo gameinfo = new()
                {
                    IP = ViewModelLocator.LocalNode?.SelectGamenNodeSource?.IP,
                    NodeName = ViewModelLocator.LocalNode?.SelectGamenNodeSource?.NodeName,
                    Domain = ViewModelLocator.LocalNode?.SelectGamenNodeSource?.Domain,
                    Area = game.Area,
                    ID = game.ID,
                    ServiceID = ViewModelLocator.LocalNode?.SelectGamenNodeSource?.SelectGameAreaInfo?.ServerID,
                    ServiceName = ViewModelLocator.LocalNode?.SelectGamenNodeSource?.SelectGameAreaInfo?.ServerName,
                    Name = game.Name,
                    AccModes = game.AccModes,
                    ModeType = GetModeType(),
                    IsGoBack = (ViewModelLocator.LocalNode?.SelectGamenNodeSource?.GameInfo.IsGoBack).Value,
                    Port = ViewModelLocator.LocalNode.SelectGamenNodeSource.Port,
                    IsConsoleGame = game.IsConsoleGame,
                    _Usage_Type = game._Usage_Type,
                    KK_Eyes_Open = game.KK_Eyes_Open
                };
                //没有节点资料的
                if (ViewModelLocator.LocalNode.Detail?.GameNodeList != null)
                {
                    // Only a VIP-usage game with an empty node list is reported as
                    // GameDetailNotAnynoneError and stopped; other usage types continue to
                    // Accelerate with the empty list.
                    if (ViewModelLocator.LocalNode.Detail?.GameNodeList.List.Count == 0 && ViewModelLocator.LocalNode.Detail.GetUsage_Type() == Usage_Type.VIP)
                    {
                        //单线游戏ID为null获取ID
                        Messenger.Default.Send<AccelerateEventArgs>(new AccelerateEventArgs(gameinfo, AccelerateEvent.GameDetailNotAnynoneError), ($"{current_card.ID}{current_card.Name}{current_card.Area}"));
                        return;
                    }
                }
                // The last argument is true only when Detail exists and reports VIP usage; a null
                // Detail gives false, and its SS_Conf becomes null.
                Instance.Accelerate(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.Detail?.SS_Conf, gameinfo, current_card, ViewModelLocator.LocalNode.Detail, ViewModelLocator.LocalNode.Detail is null ? false : ViewModelLocator.LocalNode.Detail.GetUsage_Type() == Usage_Type.VIP);
            };
        }

        /// <summary>
        /// 检查是否有报错来停止加速
        /// </summary>
        public static void CheckErrorStop()
        {
            // This runs on the UI thread because it reads CurrentGameCard.DataContext. The token
            // joins the card's ID, Name and Area with no separator, for example 12, "X" and
            // Foreign give "12XForeign", which is the same format Acceler uses for its error
            // message.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                GameInfo game = ViewModelLocator.LocalNode?.SelectGamenNodeSource?.GameInfo;
                GameInfo current_card = ViewModelLocator.LocalNode.CurrentGameCard.DataContext as GameInfo;
                Messenger.Default?.Send<AccelerateEventArgs>(new AccelerateEventArgs(new LocalGameInfo() { ID = game.ID, Name = game.Name, Area = game.Area, Domain = game.Domain }, AccelerateEvent.Stop), ($"{current_card.ID}{current_card.Name}{current_card.Area}"));
            });
        }

        /// <summary>
        /// When no mode is selected, the mode of the first node source is used, or failing that the
        /// game's first mode. Auto is returned when no description matches.
        /// </summary>
        private static NetModeType GetModeType()
        {
            if (string.IsNullOrWhiteSpace(ViewModelLocator.LocalNode?.SelectGamenNodeSource.Mode))
            {
                if (ViewModelLocator.LocalNode != null && ViewModelLocator.LocalNode.GamenNodeSource.Any())
                {
                    return ViewModelLocator.LocalNode?.SelectGamenNodeSource.GameInfo.GameAccType().FirstOrDefault(x => x.GetDescription() == ViewModelLocator.LocalNode.GamenNodeSource.First().Mode) ?? NetModeType.Auto;
                }
                else
                {
                    return ViewModelLocator.LocalNode?.SelectGamenNodeSource.GameInfo.GameAccType()[0] ?? NetModeType.Auto;
                }
            }
            return ViewModelLocator.LocalNode?.SelectGamenNodeSource.GameInfo.GameAccType().FirstOrDefault(x => x.GetDescription() == ViewModelLocator.LocalNode?.SelectGamenNodeSource.Mode) ?? NetModeType.Auto;
        }
        #endregion

        /// <summary>
        /// 停止加速
        /// </summary>
        public static void AccelerateStop(bool task = true)
        {
            // KKeyes is disposed and the state is set to NORMAL on the caller's thread before the
            // server stops, so the state reads normal while Stop may still be running.
            ViewModelLocator.KKeyes.Dispose();
            ViewModelLocator.LocalNode.AccelerateState = norlelio.BLL.Model.AccelerateStatus.NORMAL;
            if (task)
            {
                // With task true, Stop runs in the background and its task is recorded in
                // StopTasks; with false, the caller blocks until Stop returns.
                var stopTask = Task.Factory.StartNew(() => { Instance?.Stop(); });
                _StopTasks?.Add(stopTask);
            }
            else
            {
                Instance?.Stop();
            }
        }

        #endregion
    }
}
