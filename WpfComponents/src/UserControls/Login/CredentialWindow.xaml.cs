using System;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Torratra.Common;

namespace WpfComponents.UserControls.Login
{
    /// <summary>
    /// Interaction logic for CredentialWindow.xaml: the credential fields of LoginUC in a dialog.
    /// </summary>
    public partial class CredentialWindow : MetroWindow
    {
        /// <summary>
        /// Raised on every key release and mouse move over the window, so listeners can treat it as
        /// user activity.
        /// </summary>
        public EventSource Event;

        /// <summary>
        /// Shows the fields of the given credential view model.
        /// </summary>
        public CredentialWindow(object credentialViewModel, bool showInTaskbar)
        {
            InitializeComponent();
            Event = new EventSource();
            DataContext = credentialViewModel;
            ShowInTaskbar = showInTaskbar;
        }

        private void CredentialWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void CredentialWindow_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
        }

        /// <summary>
        /// Handler for the view model's successful login: closes the window.
        /// </summary>
        public void CloseLoginWindow(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A weak handler lets the logout source be collected or outlive this window without being kept
        /// alive by it.
        /// </summary>
        public void AutoLogoutListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, nameof(source.Event), AutoLogoutHandler);
        }

        /// <summary>
        /// Closes this window when the auto-logout event fires.
        /// </summary>
        private void AutoLogoutHandler(object sender, EventArgs e)
        {
            Close();
        }
    }
}
