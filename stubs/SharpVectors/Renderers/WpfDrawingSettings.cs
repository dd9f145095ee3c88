// Stand-in for the SharpVectors SVG library (not served by any registry here): only the members this client calls.
namespace SharpVectors.Renderers.Wpf
{
    /// <summary>
    /// How FileSvgReader builds its drawing. TextAsGeometry turns text into outlines; IncludeRuntime
    /// is kept as given (the reader writes no XAML, where it would apply).
    /// </summary>
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }

        public bool TextAsGeometry { get; set; }
    }
}
