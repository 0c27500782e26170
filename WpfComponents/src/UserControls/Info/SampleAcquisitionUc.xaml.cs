using System.Windows.Controls;

namespace WpfComponents.UserControls.Info
{
    /// <summary>
    /// Interaction logic for SampleAcquisitionUc.xaml: the acquisition details of a sample; its DataContext is the sample acquisition view model.
    /// </summary>
    public partial class SampleAcquisitionUc : UserControl
    {
        public SampleAcquisitionUc()
        {
            InitializeComponent();
        }
    }
}
