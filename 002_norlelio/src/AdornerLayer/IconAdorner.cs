/*
 * Draws a small bitmap badge outside the adorned element's top-left corner. The constructor loads
 * pay_hot.png from application resources and decodes it once.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace norlelio.AdornerLayer
{
    public class IconAdorner : Adorner
    {
        BitmapImage img;

        public IconAdorner(UIElement adorned):base(adorned)
        {
            img = new BitmapImage();
            img.BeginInit();
            img.StreamSource = Application.GetResourceStream(new Uri(@"pack://application:,,,/norlelio;component/Resources/pay_hot.png", UriKind.Absolute)).Stream;
            // The decode size matches the 32 by 16 rectangle used in OnRender.
            img.DecodePixelWidth = 32;
            img.DecodePixelHeight = 16;
            img.EndInit();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var adornedElementRect = new Rect(this.AdornedElement.RenderSize);

            // TopLeft is (0,0), and Rect normalizes the corners (0,0) and (-32,-16). The image
            // therefore spans x from -32 to 0 and y from -16 to 0, entirely above and left of the
            // element.
            drawingContext.DrawImage(img, new Rect(adornedElementRect.TopLeft, new Point(adornedElementRect.TopLeft.X - 32, adornedElementRect.TopLeft.Y - 16)));
        }
       
    }
}
