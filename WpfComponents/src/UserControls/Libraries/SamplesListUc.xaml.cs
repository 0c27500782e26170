using System.Windows.Controls;
using System.Windows.Input;
using Torratra.Common;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for SamplesListUc.xaml: picks stored samples to add to a library or training set; its
    /// DataContext is the library or training set manager view model.
    /// </summary>
    public partial class SamplesListUc : UserControl
    {
        /// <summary>
        /// Raised on every key release and mouse move over the control, so listeners can treat it
        /// as user activity.
        /// </summary>
        public EventSource Event;

        public SamplesListUc()
        {
            InitializeComponent();
            Event = new EventSource();
        }

        private void SamplesListUc_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void SamplesListUc_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
        }
    }
}
