// Stand-in for the SharpVectors SVG library (not served by any registry here): only the members this client calls.
// A small reader: it builds a DrawingGroup from the SVG's g, path, rect, circle, ellipse, line,
// polyline, polygon and text elements with their fill, stroke, stroke-width, fill-rule and
// transform. Other elements (defs, use, gradients, filters) and paints it cannot read are left out.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters
{
    public class FileSvgReader
    {
        private readonly WpfDrawingSettings settings;

        /// <summary>
        /// isEmbedded says where the SVG comes from; Read is handed the stream itself, so it
        /// changes nothing here.
        /// </summary>
        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded)
        {
            this.settings = settings ?? new WpfDrawingSettings();
        }

        public DrawingGroup Read(Stream stream)
        {
            XElement root;
            // DTDs are not fetched: SVG files often name one on the web.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                root = XDocument.Load(reader).Root;
            }
            var drawing = new DrawingGroup();
            var box = ViewBox(root);
            if (!box.IsEmpty)
            {
                // A clear rectangle over the view box makes it the drawing's bounds, so the margins
                // inside the SVG are kept when the image is scaled.
                drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(box)));
            }
            AddChildren(drawing, root);
            drawing.Freeze();
            return drawing;
        }

        private void AddChildren(DrawingGroup group, XElement element)
        {
            foreach (var child in element.Elements())
            {
                Drawing drawing;
                try
                {
                    drawing = Build(child);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException)
                {
                    // An element whose data cannot be read is left out.
                    continue;
                }
                if (drawing == null)
                {
                    continue;
                }
                var transform = (string)child.Attribute("transform");
                if (transform != null)
                {
                    var moved = new DrawingGroup { Transform = new MatrixTransform(Transform(transform)) };
                    moved.Children.Add(drawing);
                    drawing = moved;
                }
                group.Children.Add(drawing);
            }
        }

        private Drawing Build(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "g":
                    var group = new DrawingGroup();
                    AddChildren(group, element);
                    return group;
                case "text":
                    return Text(element);
            }
            var geometry = Shape(element);
            if (geometry == null)
            {
                return null;
            }
            var fill = Paint(Property(element, "fill") ?? "black");
            var stroke = Paint(Property(element, "stroke"));
            var pen = stroke == null ? null : new Pen(stroke, Number(Property(element, "stroke-width") ?? "1"));
            return fill == null && pen == null ? null : new GeometryDrawing(fill, pen, geometry);
        }

        private static Geometry Shape(XElement element)
        {
            // F1 is WPF's nonzero fill rule, the SVG default; F0 is evenodd.
            var rule = Property(element, "fill-rule") == "evenodd" ? "F0 " : "F1 ";
            switch (element.Name.LocalName)
            {
                case "path":
                    var data = (string)element.Attribute("d");
                    return string.IsNullOrWhiteSpace(data) ? null : Geometry.Parse(rule + data);
                case "rect":
                    var rect = new Rect(Number(element, "x"), Number(element, "y"), Number(element, "width"), Number(element, "height"));
                    // A corner radius given on one axis only is used for both.
                    return new RectangleGeometry(rect, Number((string)(element.Attribute("rx") ?? element.Attribute("ry"))),
                        Number((string)(element.Attribute("ry") ?? element.Attribute("rx"))));
                case "circle":
                    var radius = Number(element, "r");
                    return new EllipseGeometry(new Point(Number(element, "cx"), Number(element, "cy")), radius, radius);
                case "ellipse":
                    return new EllipseGeometry(new Point(Number(element, "cx"), Number(element, "cy")), Number(element, "rx"), Number(element, "ry"));
                case "line":
                    return new LineGeometry(new Point(Number(element, "x1"), Number(element, "y1")), new Point(Number(element, "x2"), Number(element, "y2")));
                case "polyline":
                case "polygon":
                    var points = (string)element.Attribute("points");
                    if (string.IsNullOrWhiteSpace(points))
                    {
                        return null;
                    }
                    return Geometry.Parse(rule + "M" + points + (element.Name.LocalName == "polygon" ? "Z" : ""));
                default:
                    return null;
            }
        }

        private Drawing Text(XElement element)
        {
            var fill = Paint(Property(element, "fill") ?? "black");
            if (fill == null || string.IsNullOrWhiteSpace(element.Value))
            {
                return null;
            }
            var family = (Property(element, "font-family") ?? "Arial").Replace("'", "").Replace("\"", "");
            var weight = Property(element, "font-weight");
            var typeface = new Typeface(new FontFamily(family), FontStyles.Normal,
                weight == "bold" || Number(weight) >= 600 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            var size = Number(Property(element, "font-size"));
            var text = new FormattedText(element.Value.Trim(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface,
                size > 0 ? size : 16, fill, 1.0);
            // x and y place the baseline; text-anchor says which part of the line sits at x.
            var anchor = Property(element, "text-anchor");
            var shift = anchor == "middle" ? text.Width / 2 : anchor == "end" ? text.Width : 0;
            var origin = new Point(Number(element, "x") - shift, Number(element, "y") - text.Baseline);
            if (settings.TextAsGeometry)
            {
                return new GeometryDrawing(fill, null, text.BuildGeometry(origin));
            }
            var drawing = new DrawingGroup();
            using (var context = drawing.Open())
            {
                context.DrawText(text, origin);
            }
            return drawing;
        }

        /// <summary>
        /// The value of a presentation property: from the style attribute, then the attribute of
        /// that name, then from the nearest ancestor that sets it.
        /// </summary>
        private static string Property(XElement element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                string value = null;
                foreach (var part in ((string)e.Attribute("style") ?? "").Split(';'))
                {
                    var pair = part.Split(new[] { ':' }, 2);
                    if (pair.Length == 2 && pair[0].Trim() == name)
                    {
                        value = pair[1].Trim();
                    }
                }
                value = value ?? ((string)e.Attribute(name))?.Trim();
                if (value != null && value != "inherit")
                {
                    return value;
                }
            }
            return null;
        }

        private static Brush Paint(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "none")
            {
                return null;
            }
            try
            {
                var rgb = Regex.Match(value, @"^rgb\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)$");
                var color = rgb.Success
                    ? Color.FromRgb(byte.Parse(rgb.Groups[1].Value), byte.Parse(rgb.Groups[2].Value), byte.Parse(rgb.Groups[3].Value))
                    : (Color)ColorConverter.ConvertFromString(value);
                return new SolidColorBrush(color);
            }
            catch (Exception e) when (e is FormatException || e is NotSupportedException || e is OverflowException)
            {
                // Gradients (url(#...)) and other paints this reader does not know paint nothing.
                return null;
            }
        }

        private static Rect ViewBox(XElement root)
        {
            var box = Numbers((string)root.Attribute("viewBox") ?? "");
            if (box.Length == 4 && box[2] > 0 && box[3] > 0)
            {
                return new Rect(box[0], box[1], box[2], box[3]);
            }
            var width = Number(root, "width");
            var height = Number(root, "height");
            return width > 0 && height > 0 ? new Rect(0, 0, width, height) : Rect.Empty;
        }

        private static Matrix Transform(string value)
        {
            var matrix = Matrix.Identity;
            foreach (Match item in Regex.Matches(value, @"(\w+)\s*\(([^)]*)\)"))
            {
                var n = Numbers(item.Groups[2].Value);
                var step = Matrix.Identity;
                switch (item.Groups[1].Value)
                {
                    case "matrix" when n.Length == 6:
                        step = new Matrix(n[0], n[1], n[2], n[3], n[4], n[5]);
                        break;
                    case "translate" when n.Length >= 1:
                        step.Translate(n[0], n.Length > 1 ? n[1] : 0);
                        break;
                    case "scale" when n.Length >= 1:
                        step.Scale(n[0], n.Length > 1 ? n[1] : n[0]);
                        break;
                    case "rotate" when n.Length >= 1:
                        step.RotateAt(n[0], n.Length > 2 ? n[1] : 0, n.Length > 2 ? n[2] : 0);
                        break;
                }
                // The list applies right to left: each later item acts on the points first.
                matrix = step * matrix;
            }
            return matrix;
        }

        private static double[] Numbers(string value)
        {
            return Regex.Split(value.Trim(), @"[\s,]+").Where(p => p.Length > 0).Select(Number).ToArray();
        }

        private static double Number(XElement element, string name)
        {
            return Number((string)element.Attribute(name));
        }

        private static double Number(string value)
        {
            double.TryParse(value?.Trim().Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var number);
            return number;
        }
    }
}
