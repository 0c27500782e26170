/*
 * A window that raises Event on every key release and mouse move over it, so listeners can treat
 * these as user activity, and closes itself once an auto-logout source passed to
 * AutoLogoutListener fires.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Torratra.Common;

namespace WpfComponents.UserControls.Login
{
    /// <summary>
    /// Interaction logic for UserConfiguration.xaml; its DataContext is the user configuration view
    /// model.
    /// </summary>
    public partial class UserConfiguration : MetroWindow
    {
        public EventSource Event;

        public UserConfiguration()
        {
            InitializeComponent();
            Event = new EventSource();
        }

        private void UserConfiguration_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void UserConfiguration_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
        }

        /// <summary>
        /// Subscribes through WeakEventManager, so the source holds no strong reference to the
        /// window; until this is called, auto-logout never closes it.
        /// </summary>
        public void AutoLogoutListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, nameof(source.Event), AutoLogoutHandler);
        }

        private void AutoLogoutHandler(object sender, EventArgs e)
        {
            Close();
        }
    }
}
