using System.Windows.Controls;

namespace WpfComponents.UserControls.ServicePortal
{
    /// <summary>
    /// Interaction logic for ServiceView.xaml: the service portal screen, the service commands of
    /// ServicePortalVm.ServiceVm beside the Terminal, both on the root view model as DataContext.
    /// </summary>
    public partial class ServiceView : UserControl
    {
        public ServiceView()
        {
            InitializeComponent();
        }
    }
}
