using System.Windows.Controls;
using System.Windows.Input;
using Torratra.Common;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for LibrariesListUc.xaml: picks the training set for an operating procedure; its DataContext
    /// is the operating procedures view model.
    /// </summary>
    public partial class LibrariesListUc : UserControl
    {
        /// <summary>
        /// Raised on every key release and mouse move over the control, so listeners can treat it
        /// as user activity.
        /// </summary>
        public EventSource Event;

        public LibrariesListUc()
        {
            InitializeComponent();
            Event = new EventSource();
        }

        private void LibrariesListUc_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void LibrariesListUc_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
        }
    }
}
