using System.Windows.Controls;
using System.Windows.Input;
using Torratra.Common;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for IdentificationListUc.xaml: picks the identification libraries for an operating procedure; its DataContext
    /// is the operating procedures view model.
    /// </summary>
    public partial class IdentificationListUc : UserControl
    {
        /// <summary>
        /// Raised on every key release and mouse move over the control, so listeners can treat it
        /// as user activity.
        /// </summary>
        public EventSource Event;

        public IdentificationListUc()
        {
            InitializeComponent();
            Event = new EventSource();
        }

        private void IdentificationListUc_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void IdentificationListUc_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
        }
    }
}
