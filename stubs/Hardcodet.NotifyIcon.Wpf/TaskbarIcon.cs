// Stand-in for the Hardcodet WPF tray icon library (not served by any registry here): only the members this client calls.
// It puts nothing in the system tray: it keeps the icon, tool tip, menu and activation mode it is
// given, and TrayLeftMouseDown is a real routed event on the element.
using System;
using System.Drawing;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayLeftMouseDownEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayLeftMouseDown), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public event RoutedEventHandler TrayLeftMouseDown
        {
            add { AddHandler(TrayLeftMouseDownEvent, value); }
            remove { RemoveHandler(TrayLeftMouseDownEvent, value); }
        }

        public string ToolTipText { get; set; }

        public PopupActivationMode MenuActivation { get; set; }

        public Icon Icon { get; set; }

        /// <summary>
        /// Lets go of the icon and the menu, as removing the tray icon would.
        /// </summary>
        public void Dispose()
        {
            Icon = null;
            ContextMenu = null;
        }
    }
}
