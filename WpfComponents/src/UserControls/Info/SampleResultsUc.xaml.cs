using System.Windows.Controls;

namespace WpfComponents.UserControls.Info
{
    /// <summary>
    /// Interaction logic for SampleResultsUc.xaml: the results of a sample; its DataContext is the sample results view model.
    /// </summary>
    public partial class SampleResultsUc : UserControl
    {
        public SampleResultsUc()
        {
            InitializeComponent();
        }
    }
}
