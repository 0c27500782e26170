/*
 * A user control whose only code loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter;

namespace WpfComponents.UserControls.ServicePortal
{
    /// <summary>
    /// Interaction logic for Terminal.xaml
    /// </summary>
    public partial class Terminal : System.Windows.Controls.UserControl
    {
        public Terminal()
        {
            // Builds the elements declared in Terminal.xaml; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
