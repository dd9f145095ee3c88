using System.Windows.Interop;
using System.Windows.Media;

namespace norlelio.UI.Win32
{
    /// <summary>
    /// Provides DPI details for a window.
    /// </summary>
    internal enum DpiType
    {
        /// <summary>
        /// The effective DPI. This value should be used when determining the correct
        /// scale factor for scaling UI elements. This incorporates the scale factor set by
        /// the user for this specific display.
        /// </summary>
        EffectiveDpi = 0,
        /// <summary>
        /// The angular DPI. This DPI ensures rendering at a compliant angular resolution
        /// on the screen. This does not include the scale factor set by the user for this
        /// specific display.
        /// </summary>
        AngularDpi = 1,
        /// <summary>
        /// The raw DPI. This value is the linear DPI of the screen as measured on the screen
        /// itself. Use this value when you want to read the pixel density and not the recommended
        /// scaling setting. This does not include the scale factor set by the user for this
        /// specific display and is not guaranteed to be a supported DPI value.
        /// </summary>
        RawDpi = 2,
        /// <summary>
        /// Default is an alias rather than a new value. It equals EffectiveDpi (0), so comparing
        /// with either name matches, and ToString may print either name.
        /// </summary>
        Default = EffectiveDpi
    }
    /// <summary>
    /// Declare the enumeration to be used to set dpi awareness for the current process.
    /// NOTE this has no impact on Windows versions earlier than 8.1
    /// </summary>
    public enum ProcessDpiAwareness
    {
        /// <summary>
        /// DPI unaware. This app does not scale for DPI changes and is always assumed to have
        /// a scale factor of 100% (96 DPI). It will be automatically scaled by the system on
        /// any other DPI setting.
        /// </summary>
        DpiUnaware = 0,
        /// <summary>
        /// System DPI aware. This app does not scale for DPI changes. It will query for the DPI
        /// once and use that value for the lifetime of the app. If the DPI changes, the app will
        /// not adjust to the new DPI value. It will be automatically scaled up or down by the
        /// system when the DPI changes from the system value.
        /// </summary>
        SystemDpiAware = 1,
        /// <summary>
        /// Per monitor DPI aware. This app checks for the DPI when it is created and adjusts the
        /// scale factor whenever the DPI changes. These applications are not automatically
        /// scaled by the system.
        /// </summary>
        PerMonitorDpiAware = 2
    }
    /// <summary>
    /// If the declarations in a library use the System.Drawing.Rectangle structure to
    /// marshal parameters or return values, you can replace it with the following struct
    /// that defines RECT to simplify it.
    /// </summary>
    internal struct RECT
    {
        /// <summary>
        /// Field order and int width must stay left, top, right, bottom. A struct lays out its
        /// fields sequentially by default, and marshalling depends on that order. The struct holds
        /// edges, not a size: width is right - left and height is bottom - top. For example, left
        /// 10 and right 110 give a width of 100.
        /// </summary>
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
