// Stand-in for the LiveCharts.Wpf charts library (not served by any registry here): only the members this client calls.
using System.Windows;
using LiveCharts;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// The chart element the chart page places; it keeps the series it is given and draws nothing.
    /// </summary>
    public class CartesianChart : FrameworkElement
    {
        /// <summary>
        /// The series shown; kept as given.
        /// </summary>
        public SeriesCollection Series { get; set; }
    }
}
