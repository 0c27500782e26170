using System.Windows.Controls;

namespace WpfComponents.UserControls.Info
{
    /// <summary>
    /// Interaction logic for SampleDataUc.xaml: the editable data of a sample; its DataContext is the sample data view model.
    /// </summary>
    public partial class SampleDataUc : UserControl
    {
        public SampleDataUc()
        {
            InitializeComponent();
        }
    }
}
