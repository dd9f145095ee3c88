/*
 * A DpiAware base window that adds styling dependency properties (title bar style, corner radius,
 * and shadow direction, color, depth, blur and opacity, each with a default) and its own
 * WindowStartupLocation property. That property forwards every change to Window's built-in one, so
 * it can be set through bindings or styles. Every instance subscribes to its own Closing event and
 * removes itself from WindowManagementHelper's register there.
 */
using briredor.Tools;
using System.Windows;
using System.Windows.Media;

namespace norlelio.UI.Windows
{
    public class WindowBase : DpiAwareWindow
    {
        #region 依赖项

        /// <summary>
        /// No metadata is passed, so the default is null until a style or the XAML sets it.
        /// </summary>
        public static readonly DependencyProperty TitileBarStyleProperty =
           DependencyProperty.Register("TitileBarStyle", typeof(System.Windows.Style), typeof(WindowBase), null);

        public static readonly DependencyProperty CornerRadiusProperty =
           DependencyProperty.Register("CornerRadius", typeof(System.Windows.CornerRadius), typeof(WindowBase), new PropertyMetadata(new System.Windows.CornerRadius(0, 0, 0, 0)));

        public static readonly DependencyProperty WindowDirectionProperty =
         DependencyProperty.Register("WindowDirection", typeof(double), typeof(WindowBase), new PropertyMetadata(278d));

        /// <summary>
        /// ColorConverter turns "#000000" into opaque black for the default effect color.
        /// </summary>
        public static readonly DependencyProperty WindowEffecrColorProperty =
          DependencyProperty.Register("WindowEffecrColor", typeof(Color), typeof(WindowBase), new PropertyMetadata(ColorConverter.ConvertFromString("#000000")));

        public static readonly DependencyProperty WindowShadowDepthProperty =
          DependencyProperty.Register("WindowShadowDepth", typeof(double), typeof(WindowBase), new PropertyMetadata(10d));

        public static readonly DependencyProperty WindowBlurRadiusProperty =
          DependencyProperty.Register("WindowBlurRadius", typeof(double), typeof(WindowBase), new PropertyMetadata(20d));

        public static readonly DependencyProperty WindowEffecrOpacityProperty =
          DependencyProperty.Register("WindowEffecrOpacity", typeof(double), typeof(WindowBase), new PropertyMetadata(0.2d));

        /// <summary>
        /// The property-changed callback casts the sender to Window, so the assignment goes to the
        /// base Window property rather than back into this one, and no recursion occurs. It runs
        /// only on changes, and Window's own default is also Manual.
        /// </summary>
        public static readonly DependencyProperty WindowStartupLocationProperty =
          DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(WindowBase),
              new UIPropertyMetadata(WindowStartupLocation.Manual,
                  (s, e) => { if (s is Window window) window.WindowStartupLocation = (WindowStartupLocation)e.NewValue; }));
        #endregion

        #region 属性
        public Style TitileBarStyle
        {
            get => (Style)GetValue(TitileBarStyleProperty);
            set => SetValue(TitileBarStyleProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double WindowDirection
        {
            get => (double)GetValue(WindowDirectionProperty);
            set => SetValue(WindowDirectionProperty, value);
        }

        public Color WindowEffecrColor
        {
            get => (Color)GetValue(WindowEffecrColorProperty);
            set => SetValue(WindowEffecrColorProperty, value);
        }

        public double WindowShadowDepth
        {
            get => (double)GetValue(WindowShadowDepthProperty);
            set => SetValue(WindowShadowDepthProperty, value);
        }

        public double WindowBlurRadius
        {
            get => (double)GetValue(WindowBlurRadiusProperty);
            set => SetValue(WindowBlurRadiusProperty, value);
        }

        public double WindowEffecrOpacity
        {
            get => (double)GetValue(WindowEffecrOpacityProperty);
            set => SetValue(WindowEffecrOpacityProperty, value);
        }

        /// <summary>
        /// This property hides Window.WindowStartupLocation. Code that holds the object as a Window
        /// reads the base value, which matches this one only through the callback above.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation
        {
            get => (WindowStartupLocation)GetValue(WindowStartupLocationProperty);
            set => SetValue(WindowStartupLocationProperty, value);
        }
        #endregion
        /// <summary>
        /// 自定义基础窗口
        /// </summary>
        public WindowBase()
        {
            // Subscribing in the base constructor means every derived window, Login included,
            // removes itself from the window manager when it closes.
            Closing += WindowBase_Closing;
        }
        /// <summary>
        /// 关闭之前在窗口管理器中移除本窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs during Closing, before the window is gone. For example, the Close call in
            // Login's ShowAcclerwin lands here, and the window is removed from the manager.
            WindowManagementHelper.RemoveWin<WindowBase>(this);
        }
    }
}
