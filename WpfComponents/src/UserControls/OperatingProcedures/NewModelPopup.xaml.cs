/*
 * Code-behind for a popup control that loads its XAML and then preselects the first entry of its
 * ComboBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfComponents.UserControls.OperatingProcedures
{
    /// <summary>
    /// Interaction logic for NewModelPopup.xaml
    /// </summary>
    public partial class NewModelPopup : UserControl
    {
        public NewModelPopup()
        {
            InitializeComponent();
            ComboBox.SelectedIndex = 0;
        }               
    }
}
