using System.Windows.Controls;

namespace WpfComponents.SubWindows.Settings
{
    /// <summary>
    /// Interaction logic for ProfilerControl.xaml; its DataContext is the profiler view model.
    /// </summary>
    public partial class ProfilerControl : UserControl
    {
        public ProfilerControl()
        {
            InitializeComponent();
        }
    }
}
