// Stand-in for the LiveCharts charts library (not served by any registry here): only the members this client calls.
using System.Collections.ObjectModel;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>
    /// The series a chart shows, in the order given.
    /// </summary>
    public class SeriesCollection : ObservableCollection<LineSeries>
    {
    }
}
