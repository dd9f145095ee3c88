// Stand-in for the LiveCharts.Wpf charts library (not served by any registry here): only the members this client calls.
using System.Collections;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// One line of a chart: its title and the values it keeps (a ChartValues the caller goes on
    /// filling).
    /// </summary>
    public class LineSeries
    {
        public string Title { get; set; }

        public IEnumerable Values { get; set; }
    }
}
