using System.Windows.Controls;

namespace WpfComponents.UserControls.Info
{
    /// <summary>
    /// Interaction logic for SampleReferenceUc.xaml: the reference spectrum of a sample.
    /// </summary>
    public partial class SampleReferenceUc : UserControl
    {
        public SampleReferenceUc()
        {
            InitializeComponent();
        }
    }
}
