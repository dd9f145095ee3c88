// Stand-in for the LiveCharts.Wpf charts library (not served by any registry here): only the members this client calls.
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// The chart element the chart page places (it handles only Loaded). It draws nothing.
    /// </summary>
    public class CartesianChart : FrameworkElement
    {
    }
}
