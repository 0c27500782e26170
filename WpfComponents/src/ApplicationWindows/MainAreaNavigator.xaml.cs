/*
 * A WPF user control whose code-behind only loads the layout declared in its paired XAML markup.
 */
namespace WpfComponents.ApplicationWindows
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for MainAreaNavigator.xaml
    /// </summary>
    public partial class MainAreaNavigator : UserControl
    {
        public MainAreaNavigator()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            this.InitializeComponent();
        }
    }
}
