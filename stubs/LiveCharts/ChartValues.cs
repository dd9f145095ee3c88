// Stand-in for the LiveCharts charts library (not served by any registry here): only the members this client calls.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>
    /// The values of one series: an observable list, so a chart bound to it sees each Add and Remove.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}
