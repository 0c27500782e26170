using System.Windows.Controls;

namespace WpfComponents.SubWindows.Settings
{
    /// <summary>
    /// Interaction logic for DrsUserControl.xaml; its DataContext is the DRS view model.
    /// </summary>
    public partial class DrsUserControl : UserControl
    {
        public DrsUserControl()
        {
            InitializeComponent();
        }
    }
}
