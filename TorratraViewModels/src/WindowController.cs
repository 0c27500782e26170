/*
 * Creates, shows and closes the application's windows. The constructor builds one of two main
 * windows depending on the isVelvivel flag, and only the Velvivel window is connected to the
 * shared main-area dispatcher. Most secondary windows follow a create, show, close sequence over a
 * private field. Create builds the window, owned by the application's main window and sharing its
 * resources; Show centers and opens it; Close closes it and clears the field, so another Create is
 * needed before the next Show.
 */
using System;
using System.Windows;
using WpfComponents;
using WpfComponents.ApplicationWindows;
using Torratra.Helpers;
using Torratra.ViewModels.MainArea;
using Torratra.ViewModels.Manager;
using WpfComponents.SubWindows;
using WpfComponents.SubWindows.Settings;
using WpfComponents.UserControls.SoftwareInfo;

namespace Torratra.ViewModels
{
    public class WindowController
    {
        private Application _application;
        public Window _mainWindow;
        private  DirectoryWindow _directoryWindow;
        private  SpectralInfoWindow _spectralInfoWindow;
        private  SoftwareInfoWindow _softwareInfoWindow;
        private  AboutWindow _aboutWindow;
        private  SpectralProcessingWindow _spectralProcessingWindow;
        private  SettingsWindow _settingsWindow;
        private SpecializedDevicesWindow _specializedDevicesWindow;
        private LineScan _lineScanWindow;
        private ConnectionWindow _connectionWindow;
        private RenameWindow _renameWindow;

        public WindowController(Application app, bool isVelvivel)
        {
            _application = app;

            if (isVelvivel)
            {
                // The window gets the application's resources and a new view model of its own.
                var mw = new VelvivelWindow()
                {
                    Resources = app.Resources,
                    DataContext = new VelvivelWindowViewModel()
                };

                // Hands the window's ConfigureMainArea to the dispatcher as the setter for the
                // active view index; the other branch makes no such call.
                MainWpfManager.Instance.MainArea.Configure(mw.ConfigureMainArea);
                _mainWindow = mw;
            }
            else
            {
                // The Peak window gets no data context here; its three data grids receive their
                // layouts right after construction.
                _mainWindow = new PeakWindow()
                {
                    Resources = app.Resources
                };

                ((PeakWindow) _mainWindow).UpdateDeviceLibraryDataGridLayout(XamDataGridLayouts.GetDeviceLibraryDataGridLayouts());
                ((PeakWindow) _mainWindow).UpdateLocalLibraryDataGridLayout(XamDataGridLayouts.GetLocalLibraryDataGridLayouts());
                ((PeakWindow)_mainWindow).UpdateLibraryContentsDataGridLayout(XamDataGridLayouts.GetLibraryContentsDataGridLayouts());
            }

            // Created last, so it receives whichever main window was built.
            MessageWindows = new MessageWindows(_mainWindow);
        }

        public MessageWindows MessageWindows { get; set; }

        /// <summary>
        /// Returns true only when a main window exists.
        /// </summary>
        public bool LaunchMainWindow(WindowStartupLocation windowStartupLocation, WindowState windowState)
        {
            var retval = false;

            if (_mainWindow != null)
            {
                _mainWindow.WindowStartupLocation = windowStartupLocation;
                _mainWindow.WindowState = windowState;
                // Example: a 1920 by 1080 primary screen gives a 1536 by 864 window.
                _mainWindow.Height = SystemParameters.PrimaryScreenHeight * 0.8;
                _mainWindow.Width = SystemParameters.PrimaryScreenWidth * 0.8;
                retval = true;
            }

            // On a screen smaller than 1024 by 768, the window is set to 800 by 600 and maximized,
            // overriding the requested state.
            if (SystemParameters.PrimaryScreenHeight < 768 || SystemParameters.PrimaryScreenWidth < 1024)
            {
                _mainWindow.Height = 600;
                _mainWindow.Width = 800;
                _mainWindow.WindowState = WindowState.Maximized;
            }

            // Shown modeless, so the method returns at once.
            _mainWindow.Show();
            return retval;
        }

        public void CreateDirectoryWindow(AlphaViewModel alphaViewModel)
        {
            // The owner is the application's main window, which CenterOwner in Show uses for
            // placement.
            _directoryWindow = new DirectoryWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel
            };
            _directoryWindow.Resources = Application.Current.Resources;
        }

        public void ShowDirectoryWindow()
        {
            _directoryWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the dialog closes.
            _directoryWindow.ShowDialog();
        }

        public void CloseDirectoryWindow()
        {
            // The field is cleared after closing, so Create must run again before another Show.
            _directoryWindow.Close();
            _directoryWindow = null;
        }

        /// <summary>
        /// The connection view model refreshes the window's port list, so it gets the box.
        /// </summary>
        public void CreateConnectionWindow(AlphaViewModel alphaViewModel)
        {
            _connectionWindow = new ConnectionWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel
            };
            _connectionWindow.Resources = Application.Current.Resources;
            alphaViewModel.ConnectionVm.ComListComboBox = _connectionWindow.ComListComboBox;
        }

        public void ShowConnectionWindow()
        {
            _connectionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _connectionWindow.ShowDialog();
        }

        public void CloseConnectionWindow()
        {
            _connectionWindow.Close();
            _connectionWindow = null;
        }

        /// <summary>
        /// The rename view model fills and focuses the window's text box, so it gets the box.
        /// </summary>
        public void CreateRenameWindow(AlphaViewModel alphaViewModel)
        {
            _renameWindow = new RenameWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel
            };
            _renameWindow.Resources = Application.Current.Resources;
            alphaViewModel.RenameVm.RenameTextBox = _renameWindow.RenameTextBox;
        }

        public void ShowRenameWindow()
        {
            _renameWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _renameWindow.ShowDialog();
        }

        public void CloseRenameWindow()
        {
            _renameWindow.Close();
            _renameWindow = null;
        }

        public void CreateSpectralInfoWindow(AlphaViewModel alphaViewModel)
        {
            _spectralInfoWindow = new SpectralInfoWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel
            };
            _spectralInfoWindow.Resources = Application.Current.Resources;
        }

        public void ShowSpectralInfoWindow()
        {
            _spectralInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Modeless, unlike most windows here, so the caller continues while it is open.
            _spectralInfoWindow.Show();
        }

        public void CloseSpectralInfoWindow()
        {
            _spectralInfoWindow.Close();
            _spectralInfoWindow = null;
        }

        public void CreateSoftwareInfoWindow(SoftwareViewModel viewModel)
        {
            _softwareInfoWindow = new SoftwareInfoWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = viewModel
            };

            // Wires the window to the compliance controller in both directions: its Event source
            // goes to ResetTimerListener, and it listens for the users controller's
            // AutoLogoutEvent. Both happen before the window is shown.
            Controllers.ComplianceController.Singleton().ResetTimerListener(_softwareInfoWindow.Event);
            _softwareInfoWindow.AutoLogoutListener(Controllers.ComplianceController.Singleton().UsersController.AutoLogoutEvent);

            _softwareInfoWindow.Resources = Application.Current.Resources;
        }

        public void ShowSoftwareInfoWindow()
        {
            _softwareInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _softwareInfoWindow.ShowDialog();
        }

        public void CloseSoftwareInfoWindow()
        {
            _softwareInfoWindow.Close();
            _softwareInfoWindow = null;
        }

        public void CreateAboutWindow(AlphaViewModel alphaViewModel)
        {
            // The data context is the help view model inside the passed view model, not the whole
            // view model.
            _aboutWindow = new AboutWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel.HelpVm
            };
            _aboutWindow.Resources = Application.Current.Resources;
        }

        public void ShowAboutWindow()
        {
            _aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _aboutWindow.ShowDialog();
        }

        public void CloseAboutWindow()
        {
            _aboutWindow.Close();
            _aboutWindow = null;
        }

        public void CreateSpectralProcessingWindow(AlphaViewModel alphaViewModel)
        {
            // Repeated calls reuse the existing window; a new one is built only after the previous
            // one has closed and cleared the field.
            if (_spectralProcessingWindow == null)
            {
                _spectralProcessingWindow = new SpectralProcessingWindow
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = alphaViewModel,
                    Resources = Application.Current.Resources
                };
                // When the user closes the window, the handler below runs and clears the field.
                _spectralProcessingWindow.Closed += CloseSpectralProcessingWindow;
            }
        }

        public void ShowSpectralProcessingWindow()
        {
            // IsLoaded keeps an already open window from being shown again; a missing window is
            // ignored.
            if (_spectralProcessingWindow != null && !_spectralProcessingWindow.IsLoaded)
            {
                _spectralProcessingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _spectralProcessingWindow.Show();
            }
        }

        /// <summary>
        /// Runs as the Closed handler. It detaches itself and clears the field so the next Create
        /// builds a new window, since a closed WPF window cannot be shown again.
        /// </summary>
        public void CloseSpectralProcessingWindow(object sender, EventArgs eventArgs)
        {
            _spectralProcessingWindow.Close();
            _spectralProcessingWindow.Closed -= CloseSpectralProcessingWindow;
            _spectralProcessingWindow = null;
        }

        public void CreateSettingsWindow(AlphaViewModel alphaViewModel)
        {
            _settingsWindow = new SettingsWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel
            };
            _settingsWindow.Resources = Application.Current.Resources;
        }

        public void ShowSettingsWindow()
        {
            _settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _settingsWindow.ShowDialog();
        }

        public void CloseSettingsWindow()
        {
            _settingsWindow.Close();
            _settingsWindow = null;
        }

        public void CreateSpecializedDevicesWindow(AlphaViewModel alphaViewModel)
        {
            _specializedDevicesWindow = new SpecializedDevicesWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = alphaViewModel
            };
            _specializedDevicesWindow.Resources = Application.Current.Resources;
        }

        /// <summary>
        /// Creates and shows the window modeless in one step; each call overwrites the field
        /// without closing an earlier line-scan window.
        /// </summary>
        public void CreateShowLineScanWindow(LineControlViewModel lineControlVM)
        {
            _lineScanWindow = new LineScan
            {
                Owner = Application.Current.MainWindow,
                DataContext = lineControlVM
            };
            _lineScanWindow.Resources = Application.Current.Resources;
            _lineScanWindow.Show();
        }

        /// <summary>
        /// Modal variant; ShowSpecializedDevicesWindow below opens the same instance modeless.
        /// </summary>
        public void ShowDialogSpecializedDevicesWindow()
        {
            _specializedDevicesWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _specializedDevicesWindow.ShowDialog();
        } 
        
        public void ShowSpecializedDevicesWindow()
        {
            _specializedDevicesWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _specializedDevicesWindow.Show();
        }

        public void CloseSpecializedDevicesWindow()
        {
            _specializedDevicesWindow.Close();
            _specializedDevicesWindow = null;
        }
    }
}
