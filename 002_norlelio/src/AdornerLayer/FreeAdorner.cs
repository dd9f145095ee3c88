/*
 * Draws an SVG badge at the adorned element's top-right corner. The constructor reads free.svg
 * from the application's resources once and converts it with SharpVectors into a DrawingImage.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace norlelio.AdornerLayer
{
    public class FreeAdorner : Adorner
    {
        ImageSource img;

        public FreeAdorner(UIElement adorned) : base(adorned)
        {
            var res = Application.GetResourceStream(new Uri($@"pack://application:,,,/norlelio;component/Resources/free.svg"));
            // Text in the SVG is converted to geometry, so the drawing does not depend on
            // installed fonts.
            var converter = new FileSvgReader(new WpfDrawingSettings()
            {
                IncludeRuntime = false,
                TextAsGeometry = true,
            }, false);
            img = new DrawingImage(converter.Read(res.Stream));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var adornedElementRect = new Rect(this.AdornedElement.RenderSize);

            // Rect normalizes its two corner points, so the image is 32 wide and 16 tall, flush
            // with the right edge and spanning y from -11 to 5. For example, on a 100-wide element
            // it covers x 68 to 100, reaching 11 pixels above the top.
            drawingContext.DrawImage(img, new Rect(new Point(adornedElementRect.TopRight.X - 32, adornedElementRect.TopRight.Y + 5), new Point(adornedElementRect.TopRight.X, adornedElementRect.TopRight.Y - 11)));
        }

    }
}
