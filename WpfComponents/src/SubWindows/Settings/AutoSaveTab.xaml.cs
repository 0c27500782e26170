using System.Windows.Controls;

namespace WpfComponents.SubWindows.Settings
{
    /// <summary>
    /// Interaction logic for AutoSaveTab.xaml; its DataContext is the auto save settings view model.
    /// </summary>
    public partial class AutoSaveTab : UserControl
    {
        public AutoSaveTab()
        {
            InitializeComponent();
        }
    }
}
