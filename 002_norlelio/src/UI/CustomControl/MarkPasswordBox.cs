/*
 * The content is built in code: one grid with the PasswordBox and the TextBox in the same first
 * column and the button in a second, auto-width column. Both inner boxes follow the Password
 * property, so whichever one the user types in, the other one gets the same text. The text box
 * takes its visibility from PasswordTextVisibility, while the button only raises SubButtonClick.
 * The control itself never changes PasswordTextVisibility, so a SubButtonClick handler has to
 * toggle it to show or hide the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// A password box whose text can be shown: Password holds the text (bindable both ways), the
    /// side button raises SubButtonClick, and PasswordTextVisibility shows the text in plain.
    /// </summary>
    public class MarkPasswordBox : UserControl
    {
        /// <summary>
        /// Each change of Password, whether from a binding, the text box or code, runs
        /// PasswordChanged, which copies it into the PasswordBox.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(MarkPasswordBox),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MarkPasswordBox)d).PasswordChanged()));

        public static readonly DependencyProperty PasswordTextVisibilityProperty =
            DependencyProperty.Register("PasswordTextVisibility", typeof(Visibility), typeof(MarkPasswordBox), new PropertyMetadata(Visibility.Collapsed));

        public static readonly RoutedEvent SubButtonClickEvent =
            EventManager.RegisterRoutedEvent("SubButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MarkPasswordBox));

        private readonly PasswordBox passwordBox = new PasswordBox();
        private readonly TextBox textBox = new TextBox();

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public Visibility PasswordTextVisibility
        {
            get { return (Visibility)GetValue(PasswordTextVisibilityProperty); }
            set { SetValue(PasswordTextVisibilityProperty, value); }
        }

        public event RoutedEventHandler SubButtonClick
        {
            add { AddHandler(SubButtonClickEvent, value); }
            remove { RemoveHandler(SubButtonClickEvent, value); }
        }

        public MarkPasswordBox()
        {
            var button = new System.Windows.Controls.Button { Content = "👁" };
            button.Click += (s, e) => RaiseEvent(new RoutedEventArgs(SubButtonClickEvent, this));
            // Typing in the password box writes Password, and that runs PasswordChanged again; its
            // equality check keeps it from writing back the value the box already holds.
            passwordBox.PasswordChanged += (s, e) => Password = passwordBox.Password;
            // The source is the control itself, not the DataContext, so these bindings work
            // whatever DataContext the control is given.
            textBox.SetBinding(TextBox.TextProperty, new Binding("Password") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            textBox.SetBinding(VisibilityProperty, new Binding("PasswordTextVisibility") { Source = this });
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(passwordBox);
            // The text box is added after the password box in the same cell, so it is drawn on top
            // and hides the password box while it is visible.
            grid.Children.Add(textBox);
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            Content = grid;
        }

        private void PasswordChanged()
        {
            // A null Password counts as empty: a binding that sets null clears the box to "" and
            // does not assign null.
            if (passwordBox.Password != (Password ?? ""))
            {
                passwordBox.Password = Password ?? "";
            }
        }
    }
}
