namespace norlelio
{
    /// <summary>
    /// 时长兑换: the redeem code window; its ExchangeCodeViewModel comes in as DataContext.
    /// </summary>
    public partial class TimeExchange : UI.Windows.WindowBase
    {
        public TimeExchange()
        {
            InitializeComponent();
        }
    }
}
