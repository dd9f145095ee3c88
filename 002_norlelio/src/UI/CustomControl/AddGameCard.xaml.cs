using System.Windows;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// A game of the catalogue (its DataContext) with the button that adds it to the user's games;
    /// the button is off while the game is already there.
    /// </summary>
    public partial class AddGameCard : UserControl
    {
        public static readonly DependencyProperty IsExistsProperty = DependencyProperty.Register("IsExists", typeof(bool), typeof(AddGameCard), new PropertyMetadata(false, (d, e) => ((AddGameCard)d).addbutton.IsEnabled = !(bool)e.NewValue));

        public bool IsExists
        {
            get { return (bool)GetValue(IsExistsProperty); }
            set { SetValue(IsExistsProperty, value); }
        }

        public AddGameCard()
        {
            InitializeComponent();
        }
    }
}
