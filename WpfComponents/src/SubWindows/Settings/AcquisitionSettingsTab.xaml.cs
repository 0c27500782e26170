using System.Windows.Controls;

namespace WpfComponents.SubWindows.Settings
{
    /// <summary>
    /// Interaction logic for AcquisitionSettingsTab.xaml; its DataContext is the acquisition settings view model.
    /// </summary>
    public partial class AcquisitionSettingsTab : UserControl
    {
        public AcquisitionSettingsTab()
        {
            InitializeComponent();
        }
    }
}
