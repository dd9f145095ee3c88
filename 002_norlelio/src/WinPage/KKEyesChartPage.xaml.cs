/*
 * Chart page that binds to ViewModelLocator.KKeyes and plots its delay values as a single
 * LiveCharts line series.
 */
namespace norlelio.WinPage
{
    using System.Windows;
    using System.Windows.Controls;

    using norlelio.ViewModel;

    using LiveCharts;
    using LiveCharts.Wpf;

    /// <summary>
    /// KKEyesChartPage.xaml 的交互逻辑
    /// </summary>
    public partial class KKEyesChartPage : Page
    {
        public KKEyesChartPage()
        {
            this.InitializeComponent();
            this.Loaded += this.KKEyesChartPage_Loaded;
        }

        private void KKEyesChartPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The data context is set on every load, not in the constructor.
            DataContext = ViewModelLocator.KKeyes;
        }

        /// <summary>
        /// Each chart load builds a new SeriesCollection, which replaces any series the chart held
        /// before.
        /// </summary>
        private void CartesianChart_Loaded(object sender, RoutedEventArgs e)
        {
            // The delay of each round, as the view model keeps it (the last 11).
            ((CartesianChart)sender).Series = new SeriesCollection
            {
                new LineSeries { Title = "延迟", Values = ViewModelLocator.KKeyes.DelaySource }
            };
        }
    }
}
