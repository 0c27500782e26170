using System.Windows.Controls;

namespace ComplianceWpf.WpfObjects
{
    /// <summary>
    /// Interaction logic for EventViewerWindow.xaml: the audit trail in the main area; its
    /// DataContext is the EventViewModel.
    /// </summary>
    public partial class EventViewerWindow : UserControl
    {
        public EventViewerWindow()
        {
            InitializeComponent();
        }
    }
}
