using System;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Torratra.Common;

namespace WpfComponents.UserControls.Login
{
    /// <summary>
    /// Interaction logic for FdaConfiguration.xaml: the password and compliance policy of the system
    /// configuration. Its DataContext is the password configuration view model, which the caller
    /// saves when ShowDialog returns true.
    /// </summary>
    public partial class FdaConfiguration : MetroWindow
    {
        /// <summary>
        /// Raised on every key release and mouse move over the window, so listeners can treat it as
        /// user activity.
        /// </summary>
        public EventSource Event;

        /// <summary>
        /// Opens the policy of the given system configuration controller.
        /// </summary>
        public FdaConfiguration(object systemConfigurationController)
        {
            InitializeComponent();
            Event = new EventSource();
            SystemConfigurationController = systemConfigurationController;
        }

        /// <summary>
        /// The system configuration controller the window was opened for.
        /// </summary>
        public object SystemConfigurationController { get; }

        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void FdaConfiguration_OnKeyUp(object sender, KeyEventArgs e)
        {
            Event?.Raise();
        }

        private void FdaConfiguration_OnMouseMove(object sender, MouseEventArgs e)
        {
            Event?.Raise();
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
