/*
 * Logs unhandled exceptions for this window and passes main-area configuration through to
 * MainAreaCompliance. The constructor subscribes to both the app-domain and dispatcher
 * unhandled-exception events. Dispatcher exceptions are marked handled, so the application keeps
 * running; app-domain exceptions are only logged.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using Torratra.Common;

namespace WpfComponents.ApplicationWindows
{
    public partial class VelvivelWindow
    {
        private readonly string _logger = "WpfComponents.ApplicationWindows.VelvivelWindow";
        public VelvivelWindow()
        {
            InitializeComponent();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Hooks the application-wide dispatcher, so every VelvivelWindow instance adds another
            // handler and errors get logged once per window.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        public void ConfigureMainArea(int ucIndex)
        {
            MainAreaCompliance.ConfigureMainArea(ucIndex);
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled stops WPF from ending the application on this UI-thread exception,
            // so execution continues after logging.
            e.Handled = true;
            SystemLogger.Exception(_logger, "DispatcherUnhandledException", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; then the cast yields null.
            SystemLogger.Exception(_logger, "UnhandledException", e.ExceptionObject as Exception);
        }
    }
}
