/*
 * Code-behind for a button that carries two image styles, one for its checked look and one for its
 * unchecked look, plus a checked flag. All three are dependency properties, so the XAML can bind
 * to them. A click only ever turns the flag on; nothing in this class turns it off again.
 */
#region using

using System.Windows;

#endregion

namespace WpfComponents.ApplicationWindows
{
    /// <summary>
    ///     Interaction logic for MainAreaButton.xaml
    /// </summary>
    public partial class MainAreaButton
    {
        public MainAreaButton()
        {
            InitializeComponent();
            // Set after InitializeComponent, so this control's Resources ends up as the
            // application-wide dictionary.
            Resources = Application.Current.Resources;
        }

        public static readonly DependencyProperty CheckedImageStyleProperty = DependencyProperty.Register("CheckedImageStyle",
            typeof(Style), typeof(MainAreaButton));

        public Style CheckedImageStyle
        {
            get { return (Style)GetValue(CheckedImageStyleProperty); }
            set { SetValue(CheckedImageStyleProperty, value); }
        }

        public static readonly DependencyProperty UncheckedImageStyleProperty = DependencyProperty.Register("UncheckedImageStyle",
            typeof(Style), typeof(MainAreaButton));

        public Style UncheckedImageStyle
        {
            get { return (Style)GetValue(UncheckedImageStyleProperty); }
            set { SetValue(UncheckedImageStyleProperty, value); }
        }

        /// <summary>
        /// Registered under the name IsChecked, which the wrapper below exposes. With no metadata
        /// given, the default is false.
        /// </summary>
        public static readonly DependencyProperty IsCheckProperty = DependencyProperty.Register("IsChecked",
            typeof(bool), typeof(MainAreaButton));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckProperty); }
            set { SetValue(IsCheckProperty, value); }
        }

        /// <summary>
        /// A click on an already checked button changes nothing, so repeated clicks cannot clear
        /// the flag.
        /// </summary>
        public void OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsChecked)
            {
                IsChecked = true;
            }
        }
    }
}
