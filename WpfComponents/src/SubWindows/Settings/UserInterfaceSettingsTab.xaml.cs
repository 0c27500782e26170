using System.Windows.Controls;

namespace WpfComponents.SubWindows.Settings
{
    /// <summary>
    /// Interaction logic for UserInterfaceSettingsTab.xaml; its DataContext is the application view model, whose settings it saves.
    /// </summary>
    public partial class UserInterfaceSettingsTab : UserControl
    {
        public UserInterfaceSettingsTab()
        {
            InitializeComponent();
        }
    }
}
