// Stand-in for the Hardcodet WPF tray icon library (not served by any registry here): only the members this client calls.
// It puts the icon in the system tray through Windows Forms' NotifyIcon: icon and tool tip follow
// Icon, ToolTipText and Visibility, a left click raises TrayLeftMouseDown, a right click opens the menu.
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayLeftMouseDownEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayLeftMouseDown), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon tray = new Forms.NotifyIcon();

        public TaskbarIcon()
        {
            tray.MouseDown += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left)
                    RaiseEvent(new RoutedEventArgs(TrayLeftMouseDownEvent, this));
            };
            tray.MouseUp += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right && MenuActivation == PopupActivationMode.RightClick && ContextMenu != null)
                {
                    ContextMenu.DataContext = DataContext;
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
        }

        public event RoutedEventHandler TrayLeftMouseDown
        {
            add { AddHandler(TrayLeftMouseDownEvent, value); }
            remove { RemoveHandler(TrayLeftMouseDownEvent, value); }
        }

        public string ToolTipText
        {
            get { return tray.Text; }
            set { tray.Text = value; }
        }

        public PopupActivationMode MenuActivation { get; set; }

        public Icon Icon
        {
            get { return tray.Icon; }
            set { tray.Icon = value; ShowInTray(); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
                ShowInTray();
        }

        private void ShowInTray()
        {
            tray.Visible = Visibility == Visibility.Visible && tray.Icon != null;
        }

        /// <summary>
        /// Removes the icon from the tray.
        /// </summary>
        public void Dispose()
        {
            tray.Dispose();
        }
    }
}
