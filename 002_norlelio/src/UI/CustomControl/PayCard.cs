/*
 * Four string dependency properties, each starting as an empty string, that the card's style or
 * template binds to show the plan. The class has no logic of its own: choosing the plan goes
 * through the Button's ordinary Click or Command.
 */
using System.Windows;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// One price plan on the purchase guide page: its note, days and price split into whole part
    /// and fraction; clicking it chooses the plan.
    /// </summary>
    public class PayCard : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty DayProperty = DependencyProperty.Register("Day", typeof(string), typeof(PayCard), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register("Note", typeof(string), typeof(PayCard), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Price and Mantissa are separate strings that the control never splits or joins, so the
        /// caller supplies both parts of a price.
        /// </summary>
        public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(string), typeof(PayCard), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty MantissaProperty = DependencyProperty.Register("Mantissa", typeof(string), typeof(PayCard), new PropertyMetadata(string.Empty));

        public string Day
        {
            get { return (string)GetValue(DayProperty); }
            set { SetValue(DayProperty, value); }
        }

        public string Note
        {
            get { return (string)GetValue(NoteProperty); }
            set { SetValue(NoteProperty, value); }
        }

        public string Price
        {
            get { return (string)GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        public string Mantissa
        {
            get { return (string)GetValue(MantissaProperty); }
            set { SetValue(MantissaProperty, value); }
        }
    }
}
