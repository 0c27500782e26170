using System.Windows.Controls;

namespace WpfComponents.UserControls
{
    /// <summary>
    /// Interaction logic for SyncUc.xaml; its DataContext is the sync summary view model.
    /// </summary>
    public partial class SyncUc : UserControl
    {
        public SyncUc()
        {
            InitializeComponent();
        }
    }
}
