/*
 * Links the signed-in user's session to the main window and its child view models. The constructor
 * builds the library, training set, sync summary and event viewer view models, then subscribes
 * through weak handlers to the users controller's login, logout, auto-logout and password-expired
 * events and to the device connection and sync-complete events. Each event becomes property-change
 * notifications, child view model reloads or a forced switch to the "Login" screen. Commands open
 * modal windows that pass their Event to the controller's ResetTimerListener, and most also hook
 * the auto-logout event. Backup copies the database file out, and restore swaps it in and restarts
 * the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ComplianceWpf.ViewModels;
using ComplianceWpf.WpfObjects;
using Controllers;
using Torratra.Instruments;
using Torratra.Instruments.Devices;
using Torratra.Helpers;
using Torratra.ViewModels.Manager;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Records;
using Torratra.Records.Resources;
using WpfComponents;
using WpfComponents.UserControls.Login;

namespace Torratra.ViewModels
{
    public class ComplianceViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// EngineeringMode is read once here from the spectrometer view model, and the child view
        /// models are created before LinkToDatabase because it subscribes to SyncSummaryVm's
        /// DeviceSyncController.
        /// </summary>
        public ComplianceViewModel(ComplianceController complianceController, MessageWindows messageWindows, SpectrometerViewModel spectrometerVm, MvvmDialogs.IDialogService dialogService)
        {
            _spectrometerVm = spectrometerVm;

            _complianceController = complianceController;
            _messageWindows = messageWindows;
            

            LibraryManagerVm = new LibraryManagerViewModel(_messageWindows, dialogService){ EngineeringMode = _spectrometerVm.EngJsonAvailable};
            TrainingSetManagerVm = new TrainingSetManagerViewModel(_messageWindows, dialogService){ EngineeringMode = _spectrometerVm.EngJsonAvailable };
            SyncSummaryVm = new SyncSummaryViewModel(new DeviceSyncController(complianceController, messageWindows));
            EventViewerVm = new EventViewModel(_complianceController.EventController, _messageWindows);

            // Event subscriptions are only made when a controller was supplied, so without one no
            // login, logout or sync events reach this view model.
            if (_complianceController != null)
            {
                LinkToDatabase();
            }

            OpenLoginWindowCommand = new RelayCommand<object>(OpenLoginWindow);
            LogoutCommand = new RelayCommand<object>(Logout);
            OpenUserConfigurationCommand = new RelayCommand<object>(OpenUserConfiguration);
            OpenChangePasswordWindowCommand = new RelayCommand<object>(OpenChangePasswordWindow);
            OpenFdaConfigurationCommand = new RelayCommand<object>(OpenFdaConfiguration);
            OpenEventViewerCommand = new RelayCommand<object>(OpenEventViewer);
            OpenArchiveCommand = new RelayCommand<object>(OpenArchive);
            ResetLogoutTimerCommand = new RelayCommand<object>(ResetTimer);
            // SyncCommand is the only command given a CanSync predicate, so the button's enabled
            // state follows user, device and busy state.
            SyncCommand = new RelayCommand<object>(Sync, CanSync);
            BackupDbCommand = new RelayCommand<object>(BackupDb);
            RestoreDbCommand = new RelayCommand<object>(RestoreDb);

            // This goes through ComplianceController.Singleton(), not the injected controller, to
            // give the users controller the WPF UI dispatcher.
            ComplianceController.Singleton().UsersController.UiDispatcher = Application.Current.Dispatcher;
        }
        #endregion

        #region Methods/Events
        /// <summary>
        /// WeakEventManager holds the handler weakly on the source's "Event", so the long-lived
        /// controller events do not keep this view model alive.
        /// </summary>
        private void PasswordExpiredListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", OnPasswordExpired);
        }

        private void AutomaticLogoutListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", AutomaticLogoutHandler);
        }

        /// <summary>
        /// Login and logout are both routed to LoginLogoutHandler, which tells them apart by
        /// whether CurrentUser is null.
        /// </summary>
        private void UserLoginListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", LoginLogoutHandler);
        }

        private void UserLogoutListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", LoginLogoutHandler);
        }

        /// <summary>
        /// Re-raises every role-based visibility property so bindings re-read them from the users
        /// controller, and tells the service portal whether an administrator is now active.
        /// </summary>
        private void LoginLogoutHandler(object sender, EventArgs e)
        {
            OnNamedPropertyChanged("OperatingProceduresVisibility");
            OnNamedPropertyChanged("SamplesVisibility");
            OnNamedPropertyChanged("AdminRightsVisibility");
            OnNamedPropertyChanged("LabManagerRightsVisibility");
            OnNamedPropertyChanged("LibraryVisibility");
            ServicePortalEvent.RaiseInvoked(new TypedEventArgs<object>(AdminRightsVisibility));

            // A null CurrentUser means a logout: the name is cleared and the spectrometer is
            // disconnected, so no device stays connected without a user.
            if (_complianceController.CurrentUser == null)
            {
                UserActive = false;
                CurrentUserName = String.Empty;
                _spectrometerVm.DisconnectDevice(new object());
            }
            else
            {
                UserActive = true;
                CurrentUserName = _complianceController.CurrentUser.FullName;

                // Library and training set data are loaded only for groups other than plain User,
                // and only EventViewerVm.IsAdmin tracks the Admin group exactly.
                if (ComplianceController.Singleton().CurrentUser.GroupId != (int) Users.GroupValue.User)
                {
                    LibraryManagerVm.InitiateData();
                    TrainingSetManagerVm.InitiateData();
                }

                EventViewerVm.IsAdmin = ComplianceController.Singleton()?.CurrentUser?.GroupId == (int) Users.GroupValue.Admin;
            }
        }

        private void OnPasswordExpired(object sender, EventArgs e)
        {
            // Passing true opens the change-password window in its forced mode, which changes what
            // happens after the dialog closes.
            OpenChangePasswordWindow(true);
        }

        private void ResetTimer(object param)
        {
            // Does nothing when either controller is missing.
            _complianceController?.SystemConfigurationController?.ResetTimer();
        }

        /// <summary>
        /// Shows a modal notice first, then uses ForceSetControl, unlike Logout, which honours
        /// SetControl's return value.
        /// </summary>
        public void AutomaticLogoutHandler(object source, EventArgs eventArgs)
        {
            _messageWindows.CymenexMessageOkay(ViewModelStrings.AUTO_LOGOUT_TITLE, ViewModelStrings.AUTO_LOGOUT_MESSAGE, "");
            MainWpfManager.Instance.MainArea.ForceSetControl("Login");
        }

        private void CloseOwnedWindows()
        {
            // Closes every window owned by the main window. The cast assumes each entry of
            // OwnedWindows is a Window.
            foreach (var child in Application.Current.MainWindow.OwnedWindows)
                ((Window)child).Close();
        }

        private void DeviceConnectionListener(EventSource source)
        {
            WeakEventManager<EventSource, EventArgs>.AddHandler(source, "Event", DeviceConnectionHandler);
        }

        private void DeviceConnectionHandler(object source, EventArgs eventArgs)
        {
            // NorthFork is taken from the acquisition object only when it is a Linux device.
            // Otherwise it becomes null, which keeps CanSync false.
            var d = _spectrometerVm.Spectrometer?._iAcquisition as Instruments.Devices.Linux;
            SyncSummaryVm.DeviceSyncController.NorthFork = d?.NorthFork;
        }
        #endregion

        #region Properties

        private readonly SpectrometerViewModel _spectrometerVm;
        private ComplianceController _complianceController;

        private bool _userActive;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool UserActive
        {
            get
            {
                return _userActive;
            }
            set
            {
                _userActive = value;
                OnPropertyChanged("UserActive");
            }
        }

        private string _currentUserName;
        public string CurrentUserName
        {
            get
            {
                return _currentUserName;
            }
            set
            {
                _currentUserName = value;
                OnPropertyChanged("CurrentUserName");
            }
        }

        private readonly MessageWindows _messageWindows;

        private UserControl _loginTabContent;
        public UserControl LoginTabContent
        {
            get
            {
                return _loginTabContent;
            }
            set
            {
                _loginTabContent = value;
                OnPropertyChanged("LoginTabContent");
            }
        }

        /// <summary>
        /// True when an administrator or lab manager is signed in. LibraryVisibility uses the same
        /// test.
        /// </summary>
        public bool OperatingProceduresVisibility
        {
            get
            {
                return _complianceController?.UsersController.Admin != null || _complianceController?.UsersController.LabManager != null;
            }
        }

        public bool SamplesVisibility
        {
            get
            {
                // Depends only on RoutineUser, so an administrator alone does not make samples
                // visible.
                return _complianceController?.UsersController.RoutineUser != null;
            }
        }

        public bool LibraryVisibility
        {
            get
            {
                return _complianceController?.UsersController.Admin != null || _complianceController?.UsersController.LabManager != null;
            }
        }

        public bool AdminRightsVisibility
        {
            get
            {
                return _complianceController?.UsersController.Admin != null;
            }
        }

        public bool LabManagerRightsVisibility
        {
            get
            {
                // Lab manager rights include administrators, so this is true whenever
                // AdminRightsVisibility is.
                return _complianceController?.UsersController.LabManager != null || _complianceController?.UsersController.Admin != null;
            }
        }

        public bool HasValidConnection
        {
            get
            {
                // A plain getter with no change notification: bindings see a new value only when
                // something else raises this name.
                return _complianceController.HasValidConnection;
            }
        }

        public LoginViewModel LoginVm { get; set; }
        /// <summary>
        /// Replaced by a new instance each time the user configuration window opens.
        /// </summary>
        private UserConfigurationViewModel UserConfigurationVm { get; set; }

        public LibraryManagerViewModel LibraryManagerVm { get; set; }
        public TrainingSetManagerViewModel TrainingSetManagerVm { get; set; }

        public SyncSummaryViewModel SyncSummaryVm { get; set; }

        public EventViewModel EventViewerVm { get; set; }

        public RelayCommand<object> OpenLoginWindowCommand { get; set; }
        public RelayCommand<object> LogoutCommand { get; set; }
        public RelayCommand<object> OpenUserConfigurationCommand { get; set; }
        public RelayCommand<object> OpenChangePasswordWindowCommand { get; set; }
        public RelayCommand<object> OpenFdaConfigurationCommand { get; set; }
        public RelayCommand<object> OpenEventViewerCommand { get; set; }
        public RelayCommand<object> OpenArchiveCommand { get; set; }
        public RelayCommand<object> ResetLogoutTimerCommand { get; set; }

        public RelayCommand<object> SyncCommand { get; set; }

        private bool CanSync(object o)
        {
            // All four must hold. For example, with a logged-in user, a connected Linux device
            // (NorthFork set) and IsDeviceBusy true, sync stays disabled until the device is free.
            return (_complianceController.CurrentUser != null) && (SyncSummaryVm.DeviceSyncController?.NorthFork != null) && (_spectrometerVm.IsConnected) && !_spectrometerVm.IsDeviceBusy;
        }

        public RelayCommand<object> BackupDbCommand { get; set; }
        public RelayCommand<object> RestoreDbCommand { get; set; }

        /// <summary>
        /// SyncEvent is raised just before each sync starts. OpenAuditTrailEvent lets a subscriber
        /// show the audit trail.
        /// </summary>
        public EventSource SyncEvent = new EventSource();
        public EventSource OpenAuditTrailEvent = new EventSource();

        /// <summary>
        /// Raised at log in and log out with true when the user has administrator rights, which
        /// shows the service portal.
        /// </summary>
        public TypedEventSource ServicePortalEvent = new TypedEventSource();
        

        private void Sync(object param)
        {
            // Subscribers to SyncEvent run before the sync itself, which is given the laser class
            // and serial number of the connected device.
            SyncEvent.RaiseInvoked();
            SyncSummaryVm.Sync(_spectrometerVm.LaserClass3B, _spectrometerVm.SerialNumber);
        }
        #endregion

        #region Database Events
        private void LinkToDatabase()
        {
            // Order does not matter among these subscriptions, but each source object must already
            // exist when this runs.
            UpdateActiveOperatingProceduresListener(SyncSummaryVm.DeviceSyncController.SyncComplete);
            DeviceConnectionListener(_spectrometerVm.DeviceConnectionEvent);
            AutomaticLogoutListener(_complianceController.UsersController.AutoLogoutEvent);
            PasswordExpiredListener(_complianceController.UsersController.PasswordExpiredEvent);
            UserLoginListener(_complianceController.UsersController.LoginEvent);
            UserLogoutListener(_complianceController.UsersController.LogoutEvent);
        }
        #endregion

        #region Open Windows and Functions
        public void OpenLoginWindow(object param)
        {
           // A fresh LoginViewModel and login control are built on each call. Setting
           // LoginTabContent raises the change that swaps the visible control.
           LoginVm = new LoginViewModel(_complianceController, _messageWindows);
           LoginTabContent = new LoginUC{DataContext = LoginVm};
        }

        private void OpenChangePasswordWindow(object param)
        {
            // A command binding's parameter is not a bool, so it yields false. Only
            // OnPasswordExpired passes true.
            var passwordExpired = param as bool? ?? false;
            LoginVm = new LoginViewModel(_complianceController, _messageWindows);
            LoginVm.InitializeChangePassword(passwordExpired);
            // The window is modal, owned by and centred on the main window.
            var window = new CredentialWindow(LoginVm, false) { Height = 260, Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            window.AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
            ComplianceController.Singleton().ResetTimerListener(window.Event);
            // A successful change closes the window through the login view model's SuccessfulLogin
            // event.
            LoginVm.SuccessfulLogin += window.CloseLoginWindow;
            _complianceController.ResetTimerListener(window.Event);
            // ShowDialog blocks until the window closes, so the check below sees the state after
            // the change or cancel.
            window.ShowDialog();
            // A cancelled forced change logged the user off and left the login screen waiting on
            // that log in: a new login screen takes the next one.
            if (passwordExpired && _complianceController.CurrentUser == null)
            {
                OpenLoginWindow(null);
            }
        }

        private void Logout(object param)
        {
            // The user is logged off only when the main area accepted the switch to the "Login"
            // control.
            if (MainWpfManager.Instance.MainArea.SetControl("Login"))
                _complianceController.UsersController.Logoff(false, false);
        }

        private void OpenUserConfiguration(object param)
        {
            // A new configuration view model is built each time the window opens.
            UserConfigurationVm = new UserConfigurationViewModel(_complianceController);

            var userWindow = new UserConfiguration();
            _complianceController.ResetTimerListener(userWindow.Event);
            userWindow.AutoLogoutListener(_complianceController.UsersController.AutoLogoutEvent);

            userWindow.DataContext = UserConfigurationVm;
            userWindow.Owner = Application.Current.MainWindow;
            userWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Requires UsersController.Admin to be set. Firing the list change before ShowDialog
            // fills the user list in the new window.
            _complianceController.UsersController.Admin.FireOnUserListChanged();
            userWindow.ShowDialog();
        }

        /// <summary>
        /// Nothing opens when there is no system configuration controller.
        /// </summary>
        private void OpenFdaConfiguration(object param)
        {
            if (_complianceController.SystemConfigurationController != null)
            {
                var systemConfiguration = _complianceController.SystemConfigurationController;
                var passwordConfigurationVm = new PasswordConfigurationViewModel(systemConfiguration, systemConfiguration.PasswordConfiguration);
                var fdaWindow = new FdaConfiguration(systemConfiguration) { DataContext = passwordConfigurationVm };
                _complianceController.ResetTimerListener(fdaWindow.Event);
                fdaWindow.AutoLogoutListener(_complianceController.UsersController.AutoLogoutEvent);
                fdaWindow.Owner = Application.Current.MainWindow;
                fdaWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The password settings are saved only when the dialog returns true. A cancel or
                // close discards the edits.
                if (fdaWindow.ShowDialog() == true)
                {
                    passwordConfigurationVm.SavePasswordConfiguration();
                }
            }
        }

        private void OpenEventViewer(object obj)
        {
            // Show AuditTrailModal
            OpenAuditTrailEvent.RaiseInvoked();
        }

        private void OpenArchive(object obj)
        {
            var window = new ArchiveViewerWindow(_messageWindows)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // The archive window only registers with the reset timer, not with the auto-logout
            // event.
            ComplianceController.Singleton().ResetTimerListener(window.Event);

            window.ShowDialog();
        }
        #endregion

        private void UpdateActiveOperatingProceduresListener(EventSource source)
        {
            // Runs after each device sync completes.
            WeakEventManager<EventSource, EventArgs>.AddHandler(source, "Event", UpdateActiveOperatingProcedures);
        }

        /// <summary>
        /// Rebuilds the list of procedures that can be used for acquisition. It keeps each stored
        /// procedure whose Guid and Version both match a procedure synced to the device.
        /// </summary>
        private void UpdateActiveOperatingProcedures(object sender, EventArgs e)
        {
            // The full stored list is reloaded first, so matches reflect the database after the
            // sync.
            _spectrometerVm.SamplesViewModel.OperatingProcedures = _complianceController.OpController.GetAll();
            _spectrometerVm.SamplesViewModel.AvailableOperatingProcedures.Clear();
            foreach (OperatingProcedure op in SyncSummaryVm.DeviceSyncController.SyncedOperatingProcedures)
            {
                // The list is disabled while it is still empty. With synced procedure A version 2
                // and stored A version 1 only, the first pass disables it and no match ever
                // re-enables it. With no synced procedures the flag is left unchanged.
                if (!_spectrometerVm.SamplesViewModel.AvailableOperatingProcedures.Any())
                    _spectrometerVm.SamplesViewModel.OperatingProcedureAcquisitionListEnabled = false;
                if (_spectrometerVm.SamplesViewModel.OperatingProcedures.Any(n => n.Op.Guid == op.Guid && op.Version == n.Op.Version))
                {
                    // The stored entry is added, not the synced object, so the list holds the same
                    // adapters as OperatingProcedures.
                    _spectrometerVm.SamplesViewModel.AvailableOperatingProcedures.Add(_spectrometerVm.SamplesViewModel.OperatingProcedures.FirstOrDefault(n => n.Op.Guid == op.Guid && op.Version == n.Op.Version));
                    _spectrometerVm.SamplesViewModel.OperatingProcedureAcquisitionListEnabled = true;
                }
            }
        }

        #region Backup and Restore
        /// <summary>
        /// Copies the database file to a location the user picks and records a backup event under
        /// the current user's name.
        /// </summary>
        private void BackupDb(object param)
        {
            var reportGenerator = new ReportGenerator();
            var rh = new RecordHandler();

            // The default name is DbSaveFileName followed by the UTC time in the
            // "yy_MM_dd_HH_mm_ss" pattern.
            string backupName = string.Format("{0}{1}", ReportStrings.DbSaveFileName, DateTime.UtcNow.ToString("yy_MM_dd_HH_mm_ss"));

            // The dialog reports cancel or failure through IsAnError. The chosen path is then read
            // from RecordHandler.LastSaveFilePath, not from the return value.
            var saveFolder = rh.SaveDatabaseDialog(new ERR(false), backupName);

            if (!saveFolder.IsAnError)
            {
                // Overwrites an existing file at the chosen path.
                File.Copy(Path.Combine(Compliance.SQL.SqlStrings.DatabaseLocation(), Compliance.SQL.SqlStrings.DatabaseFileName), RecordHandler.LastSaveFilePath, true);
                DbEvents dbEventRestore = new DbEvents(EventType.DatabaseManager, EventAction.BackupDatabase, _complianceController.CurrentUser.UserName, String.Empty, string.Format(ViewModelStrings.DbBackupDetails, RecordHandler.LastSaveFilePath));
                _complianceController.EventController.Add(dbEventRestore);
            }
        }

        /// <summary>
        /// Replaces the database with a user-chosen file after a yes/no confirmation, logs the
        /// restore, then restarts the application.
        /// </summary>
        private void RestoreDb(object param)
        {
            var reportGenerator = new ReportGenerator();
            var rh = new RecordHandler();

            string restoreFile = rh.OpenDatabaseDialog();

            // An empty or null path means the open dialog was cancelled.
            if (!string.IsNullOrEmpty(restoreFile))
            {
                if (_messageWindows.CymenexMessageYesNo(ViewModelStrings.RestoreDb, ViewModelStrings.RestoreDbQuestion, ""))
                {
                    string dbPath = Path.Combine(Compliance.SQL.SqlStrings.DatabaseLocation(), Compliance.SQL.SqlStrings.DatabaseFileName);
                    // The chosen file is first copied beside the database as ".tmp". The live file
                    // is deleted only once that copy exists, and the temporary file is then
                    // renamed into place.
                    File.Copy(restoreFile, dbPath + ".tmp", true);
                    File.Delete(dbPath);
                    File.Move(dbPath + ".tmp", dbPath);

                    DbEvents dbEventRestore = new DbEvents(EventType.DatabaseManager, EventAction.RestoreDatabase, _complianceController.CurrentUser.UserName, string.Empty, string.Format(ViewModelStrings.DbRestoredDetails, restoreFile));
                    _complianceController.EventController.Add(dbEventRestore);

                    // A new process is started from the entry assembly's location, and this
                    // instance closes so the restored file is opened fresh.
                    Process.Start(Application.ResourceAssembly.Location);
                    _spectrometerVm.CloseApplication(new object());
                }
            }
        }
        #endregion

        /// <summary>
        /// Finalizer: if a user is still logged in when this object is collected, it logs them off,
        /// passing true as the second argument, where the Logout command passes false.
        /// </summary>
        ~ComplianceViewModel()
        {
            if (_complianceController?.CurrentUser != null)
            {
                _complianceController.UsersController.Logoff(false, true);
            }
        }

    }
}
