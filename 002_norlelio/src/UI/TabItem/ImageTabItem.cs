using System.Windows;
using System.Windows.Media;

namespace norlelio.UI.TabItem
{
    /// <summary>
    /// A tab with an image beside its header (the message centre's tabs).
    /// </summary>
    public class ImageTabItem : System.Windows.Controls.TabItem
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ImageTabItem), new PropertyMetadata(null));

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
