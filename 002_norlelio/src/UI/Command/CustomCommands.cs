using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace norlelio.UI.Command
{
    /// <summary>
    /// Only MenuCommand is created here, once, with a get-only property. Every RelayCommand
    /// property starts as null and has to be assigned before a binding or a caller executes it, or
    /// the call throws a NullReferenceException.
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// 菜单项命令
        /// </summary>
        public static RelayCommand<object> MenuItemCommand { get; set; }

        /// <summary>
        /// 用户信息查看命令
        /// </summary>
        public static RelayCommand<object> UserInfoClickCommand { get; set; }

        /// <summary>
        /// 鼠标离开客户区命令
        /// </summary>
        public static RelayCommand<object> UserInfoMouseLeaveCommand { get; set; }

        /// <summary>
        /// 游戏反馈
        /// </summary>
        public static RelayCommand<object> FeedBackGameCommand { get; set; }

        /// <summary>
        /// 菜单命令
        /// </summary>
        public static RoutedCommand MenuCommand { get; } = new RoutedCommand("MenuClick", typeof(CustomCommands));

        /// <summary>
        /// 用户查询命令
        /// </summary>
        public static RelayCommand<object> UserTaskQueryCommand { get; set; }

        /// <summary>
        /// 游戏标签选中命令
        /// </summary>
        public static RelayCommand<object> SelectGameTagTypeCommand { get; set; }

        /// <summary>
        /// 平台切换命令
        /// </summary>
        public static RelayCommand<object> PlatformMenuItemCommand { get; set; }

        /// <summary>
        /// 平台主机切换命令
        /// </summary>
        public static RelayCommand<object> ConsolePlatformMenuItemCommand { get; set; }

        /// <summary>
        /// 添加游戏按钮
        /// </summary>
        public static RelayCommand<object> AddGameChengedCommand { get; set; }

        /// <summary>
        /// 删除卡片命令
        /// </summary>
        public static RelayCommand<object> DeleteCardCommand { get; set; }

        /// <summary>
        /// 游戏区服切换命令
        /// </summary>
        public static RelayCommand<object> AreaPageChangedCommand { get; set; }

        /// <summary>
        /// 某一个游戏加速完成时发布的命令
        /// </summary>
        public static RelayCommand<object> GameAccelerStartedCommand { get; set; }

        /// <summary>
        /// 游戏加速开始命令
        /// </summary>
        public static RelayCommand<object> GameAccelerStartCommand { get; set; }

        /// <summary>
        /// 游戏加速停止命令
        /// </summary>
        public static RelayCommand<object> GameAccelerStopCommand { get; set; }

        /// <summary>
        /// 跳转官网命令
        /// </summary>
        public static RelayCommand JumpOfficialWebsiteCommand { get; set; }
    }
}
