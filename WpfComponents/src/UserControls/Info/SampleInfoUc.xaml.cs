using System.Windows.Controls;

namespace WpfComponents.UserControls.Info
{
    /// <summary>
    /// Interaction logic for SampleInfoUc.xaml: the tabs of the sample info window, whose DataContext is the sample info view model.
    /// </summary>
    public partial class SampleInfoUc : UserControl
    {
        public SampleInfoUc()
        {
            InitializeComponent();
        }
    }
}
