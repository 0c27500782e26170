using System.Windows.Controls;

namespace WpfComponents.SubWindows.Settings
{
    /// <summary>
    /// Interaction logic for DualStepper.xaml; its DataContext is the dual stepper view model.
    /// </summary>
    public partial class DualStepper : UserControl
    {
        public DualStepper()
        {
            InitializeComponent();
        }
    }
}
