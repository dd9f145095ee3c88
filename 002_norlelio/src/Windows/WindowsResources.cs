/*
 * Gathers string keys, one per window kind, in one class so that code can use a named field
 * instead of a literal. The fields are static but not readonly, so any code in the assembly can
 * reassign them at runtime.
 */
namespace norlelio.Windows
{
    /// <summary>
    /// Without an access modifier the class is internal, so these keys are visible only inside this
    /// assembly.
    /// </summary>
    class WindowsResources
    {
        #region Windows
        public static string AccelerMain = "accelermain_win";
        public static string LoginWin = "login_win";
        public static string MessageWin = "message_win";
        public static string MessagePopupWin = "message_popup_win";

        public static string SelectNodeWin = "select_node_win";

        public static string PayFinishWin = "pay_finish_win";
        public static string AlpayWin = "al_pay_win";
        public static string WeChatPayWin = "wechat_pay_win";

        public static string GamePathSetWin = "game_path_set_win";
        public static string ExchangeCodeWin = "exchange_code_win";
        public static string PurchaseWin = "purchase_win";
        public static string NetToolsWin = "net_tools_win";
        public static string InvitationCodeWin = "invitation_code_win";
        public static string AboutWin = "about_win";
        public static string FeedbackWin = "feedback_win";

        public static string TransfercoinWin = "transfercoin_win";
        public static string SettingWin = "setting_win";

        public static string UserTaskWin = "usertask_win";

        public static string IMRoomCreateWin = "imroomcreat_win";
        public static string IMRoomPassWordWin = "imroompass_win";

        public static string AudioDeviceWin = "audio_device_win";

        public static string KKeyesWin = "kkeyes_win";

        /// <summary>
        /// The value is spelled "wechart", and lookups must match it exactly. It is also distinct
        /// from the messenger token used inside WeChatBindingWin.
        /// </summary>
        public static string WeChatBindingWin = "wechart_binding_win";

        public static string ConsoleSetWin = "console_win";
        #endregion
    }
}
