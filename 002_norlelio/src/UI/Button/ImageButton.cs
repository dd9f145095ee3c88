using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace norlelio.UI.Button
{
    /// <summary>
    /// A button showing an image (the title bar's menu, the message centre's mail button). The
    /// image is its content unless content is given.
    /// </summary>
    public class ImageButton : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, OnIconChanged));

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ImageButton)d;
            if (button.Content == null || button.Content is Image)
            {
                button.Content = e.NewValue == null ? null : new Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.Uniform };
            }
        }
    }
}
