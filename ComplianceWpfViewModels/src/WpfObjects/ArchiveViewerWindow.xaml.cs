using System.Windows.Input;
using MahApps.Metro.Controls;
using ComplianceWpf.ViewModels;
using Torratra.Common;
using WpfComponents;

namespace ComplianceWpf.WpfObjects
{
    /// <summary>
    /// Interaction logic for ArchiveViewerWindow.xaml: the archived samples, libraries, training
    /// sets and operating procedures, each of which can be reverted.
    /// </summary>
    public partial class ArchiveViewerWindow : MetroWindow
    {
        /// <summary>
        /// Raised on every key release and mouse move over the window, so listeners can treat it as
        /// user activity.
        /// </summary>
        public EventSource Event;

        public ArchiveViewerWindow(MessageWindows messageWindows)
        {
            InitializeComponent();
            Event = new EventSource();
            DataContext = new ArchiveViewModel(messageWindows, this);
        }

        private void ArchiveViewerWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void ArchiveViewerWindow_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
        }
    }
}
