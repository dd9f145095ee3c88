/*
 * Shows the outcome of a payment. Before the window loads, its DataContext must be set to a boxed
 * bool. The Loaded handler reads that flag and picks the caption and the button style from the
 * window resources. On failure it also swaps the default success image for the failure image.
 * Clicking the button sets ClickRePay and closes the window, so a caller checks ClickRePay after
 * the window has closed.
 */
using norlelio.UI.Windows;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace norlelio.Windows
{
    /// <summary>
    /// Payment Results Prompt
    /// </summary>
    public partial class PayFinish : WindowBase
    {
        /// <summary>
        /// The default image is the success picture, and only the failure branch in
        /// PayFinish_Loaded replaces it.
        /// </summary>
        public static readonly DependencyProperty PayStateImageProperty =
           DependencyProperty.Register("PayStateImage", typeof(BitmapImage), typeof(PayFinish), new PropertyMetadata(new BitmapImage(new Uri("pack://application:,,,/norlelio;component/Resources/paySuccessful.png"))));
        public BitmapImage PayStateImage
        {
            get { return (BitmapImage)GetValue(PayStateImageProperty); }
            set { SetValue(PayStateImageProperty, value); }
        }

        /// <summary>
        /// The default caption is the same success text that the success branch assigns, so the
        /// window reads as successful until Loaded runs.
        /// </summary>
        public static readonly DependencyProperty FinishStateProperty =
         DependencyProperty.Register("FinishState", typeof(string), typeof(PayFinish), new PropertyMetadata("支付成功"));
        public string FinishState
        {
            get { return (string)GetValue(FinishStateProperty); }
            set { SetValue(FinishStateProperty, value); }
        }


        /// <summary>
        /// Whether the payment succeeded
        /// </summary>
        private bool _paystate = false;

        /// <summary>
        /// Whether to pay again
        /// </summary>
        public bool ClickRePay { get; set; }

        public PayFinish()
        {
            InitializeComponent();
            Loaded += PayFinish_Loaded;
        }

        private void PayFinish_Loaded(object sender, RoutedEventArgs e)
        {
            // Unboxing fails here unless DataContext holds a bool. A null DataContext or any other
            // type throws.
            _paystate = (bool)(DataContext);
            if (_paystate)
            {
                FinishState = "支付成功";
                payStateButton.Style = this.Resources["paysuccessfulButton"] as Style;
            }
            else
            {
                FinishState = "支付失败";
                payStateButton.Style = this.Resources["Repayment"] as Style;
                PayStateImage = new BitmapImage(new Uri("pack://application:,,,/norlelio;component/Resources/payFailure.png"));
            }
        }


        /// <summary>
        /// Marks the repay request and closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PayStateButton_Click(object sender, RoutedEventArgs e)
        {
            // This is set whatever style the button carries, so it is true after a click in the
            // success state too.
            ClickRePay = true;
            this.Close();
        }
    }
}
