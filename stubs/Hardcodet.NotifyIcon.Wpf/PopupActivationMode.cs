// Stand-in for the Hardcodet WPF tray icon library (not served by any registry here): only the members this client calls.
namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Which mouse action opens the tray icon's menu.
    /// </summary>
    public enum PopupActivationMode
    {
        RightClick
    }
}
