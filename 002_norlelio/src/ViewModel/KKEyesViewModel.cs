/*
 * Turns the delay and packet-loss readings raised by KKEyeController into display and chart
 * values. The constructor subscribes to KKEyesDataChanged, but readings are ignored until Init
 * sets the report interval to 1000 and sets IsEnabled. Dispose clears the flag and restores every
 * value to its start value. Each accepted reading is processed on the UI thread: the totals go to
 * the full-path fields and the gateway values are shown as they are. The ingress and server parts
 * are found by subtracting the earlier stage's figure, clamped at zero. DelaySource keeps the
 * latest full delays, and the Y-axis maximum follows their peak.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using norlelio.BLL.AcceleService;

namespace norlelio.ViewModel
{
    public class KKEyesViewModel : GalaSoft.MvvmLight.ViewModelBase, IDisposable
    {

        /// <summary>
        /// Recent full delays for the chart; after each update it holds at most 11 points.
        /// </summary>
        private LiveCharts.ChartValues<int> _DelaySource = new LiveCharts.ChartValues<int>();
        public LiveCharts.ChartValues<int> DelaySource
        {
            get { return _DelaySource; }
            set { this.Set(() => DelaySource, ref _DelaySource, value); }
        }
        private int _DelayXMin = 0;
        public int DelayXMin
        {
            get { return _DelayXMin; }
            set { this.Set(() => DelayXMin, ref _DelayXMin, value); }
        }
        private int _DelayXMax = 11;
        public int DelayXMax
        {
            get { return _DelayXMax; }
            set { this.Set(() => DelayXMax, ref _DelayXMax, value); }
        }
        private int _DelayYMin = 0;
        public int DelayYMin
        {
            get { return _DelayYMin; }
            set { this.Set(() => DelayYMin, ref _DelayYMin, value); }
        }
        /// <summary>
        /// Start value of the Y-axis maximum. It is raised or lowered from the peak of DelaySource
        /// and restored by Dispose.
        /// </summary>
        private int _DelayYMax = 70;
        public int DelayYMax
        {
            get { return _DelayYMax; }
            set { this.Set(() => DelayYMax, ref _DelayYMax, value); }
        }
        /// <summary>
        /// Displayed total delay; 999 stands in for a negative reading.
        /// </summary>
        private int _CurrentFullDelay = 0;
        public int CurrentFullDalay
        {
            get { return _CurrentFullDelay; }
            set { this.Set(() => CurrentFullDalay, ref _CurrentFullDelay, value); }
        }

        private int _CurrentGetwayDelay = 0;
        /// <summary>
        /// 网关延迟
        /// </summary>
        public int CurrentGetwayDelay
        {
            get { return _CurrentGetwayDelay; }
            set { this.Set(() => CurrentGetwayDelay, ref _CurrentGetwayDelay, value); }
        }
        private int _CurrentIngroussDelay = 0;
        /// <summary>
        /// 入口延迟
        /// </summary>
        public int CurrentIngroussDelay
        {
            get { return _CurrentIngroussDelay; }
            set { this.Set(() => CurrentIngroussDelay, ref _CurrentIngroussDelay, value); }
        }
        private int _CurrentServerDelay = 0;
        /// <summary>
        /// 服务器延迟
        /// </summary>
        public int CurrentServerDelay
        {
            get { return _CurrentServerDelay; }
            set { this.Set(() => CurrentServerDelay, ref _CurrentServerDelay, value); }
        }

        private int _CurrentFullLossPacket = 0;
        public int CurrentFullLossPacket
        {
            get { return _CurrentFullLossPacket; }
            set { this.Set(() => CurrentFullLossPacket, ref _CurrentFullLossPacket, value); }
        }

        private int _CurrentGetwayLossPacket = 0;
        /// <summary>
        /// 网关丢包
        /// </summary>
        public int CurrentGetwayLossPacket
        {
            get { return _CurrentGetwayLossPacket; }
            set { this.Set(() => CurrentGetwayLossPacket, ref _CurrentGetwayLossPacket, value); }
        }
        private int _CurrentIngroussLossPacket = 0;
        /// <summary>
        /// 入口丢包
        /// </summary>
        public int CurrentIngroussLossPacket
        {
            get { return _CurrentIngroussLossPacket; }
            set { this.Set(() => CurrentIngroussLossPacket, ref _CurrentIngroussLossPacket, value); }
        }
        private int _CurrentServerLossPacket = 0;
        /// <summary>
        /// 服务器丢包
        /// </summary>
        public int CurrentServerLossPacket
        {
            get { return _CurrentServerLossPacket; }
            set { this.Set(() => CurrentServerLossPacket, ref _CurrentServerLossPacket, value); }
        }

        /// <summary>
        /// Gates event handling, and it is checked both before and after the hop to the UI thread.
        /// </summary>
        bool IsEnabled = false;

        public KKEyesViewModel()
        {
            // Subscribed once here and not removed by Dispose, so a disposed instance still
            // receives events but drops them until Init runs again.
            KKEyeController.KKEyesDataChanged += KKEyeController_KKEyesDataChanged;
        }

        private void KKEyeController_KKEyesDataChanged(object sender, KKEventArs e)
        {
            if (!IsEnabled)
            {
                return;
            }
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Dispose may have run between the check above and this queued work.
                if (!IsEnabled)
                {
                    return;
                }
                try
                {
                    // A negative reading shows as 999, and readings of 180 or more are shown 30
                    // lower. For example, 200 shows as 170, while 179 shows as 179.
                    CurrentFullDalay = e.Data.avg_delay < 0 ? 999 : e.Data.avg_delay >= 180 ? e.Data.avg_delay - 30 : e.Data.avg_delay;
                    CurrentFullLossPacket = e.Data.loss;

                    CurrentGetwayDelay = e.Data.gateway_avg_delay < 0 ? 999 : e.Data.gateway_avg_delay;
                    CurrentGetwayLossPacket = e.Data.gateway_loss;

                    // The ingress part is the ingress figure minus the gateway figure. For
                    // example, 40 - 10 = 30; a negative difference shows as 0.
                    var ingressDelay = e.Data.ingress_delay - e.Data.gateway_avg_delay;
                    CurrentIngroussDelay = ingressDelay < 0 ? 0 : ingressDelay;
                    var ingressLoss = e.Data.ingress_loss - e.Data.gateway_loss;
                    CurrentIngroussLossPacket = ingressLoss < 0 ? 0 : ingressLoss;
                    // Uses the adjusted displayed total, not the raw avg_delay. For example, a raw
                    // 200 shows as 170, and with ingress_delay 40 the server delay is 130.
                    var serverDelay = CurrentFullDalay - e.Data.ingress_delay;
                    CurrentServerDelay = serverDelay < 0 ? 0 : serverDelay;
                    var serverloss = e.Data.loss - e.Data.ingress_loss;
                    CurrentServerLossPacket = serverloss < 0 ? 0 : serverloss;
                    DelaySource.Add(CurrentFullDalay);
                    // Only readings from 1 to 998 resize the axis, though 999 markers stay in
                    // DelaySource and count toward later peaks. The peak is rounded up to the next
                    // multiple of 10 above it, and any result from 150 to 200 becomes 200. For
                    // example, 57 gives 60, 60 gives 70, and 163 gives 170 and then 200.
                    if (e.Data.avg_delay > 0 && e.Data.avg_delay < 999)
                    {
                        var max = (DelaySource.Max() / 10 + 1) * 10;
                        DelayYMax = max >= 150 && max <= 200 ? 200 : max;
                    }

                    // Dropping the oldest point after the add keeps the series at 11 points.
                    if (DelaySource.Count > 11)
                        DelaySource.RemoveAt(0);
                }
                catch (Exception ex)
                {
                    briredor.Tools.ErrorHelper.ErrorPutting(ex, "kkeyesdatachanged", briredor.Tools.GlobalErrorType.CrossThread, true);
                }
            });
        }


        /// <summary>
        /// Sets the controller's report interval before enabling, so the first readings handled
        /// arrive at that rate.
        /// </summary>
        public void Init()
        {
            KKEyeController.SetKKeyesTimes(1000);
            IsEnabled = true;
        }

        /// <summary>
        /// Restores every bound value to the start value its field is initialised with, so the next
        /// Init starts from an empty chart.
        /// </summary>
        public void Dispose()
        {
            IsEnabled = false;
            DelaySource.Clear();
            DelayXMax = 11;
            DelayXMin = 0;
            DelayYMax = 70;
            DelayYMin = 0;
            CurrentFullDalay = 0;
            CurrentFullLossPacket = 0;
            CurrentGetwayDelay = 0;
            CurrentGetwayLossPacket = 0;
            CurrentIngroussDelay = 0;
            CurrentIngroussLossPacket = 0;
            CurrentServerDelay = 0;
            CurrentServerLossPacket = 0;
        }
    }
}
