/*
 * Connects the main window's commands to the child view models and to the window controller of
 * AlphaViewModel. Initialize must run before any command is used. It builds every child view
 * model, with one SpectrometerViewModel and the local library SpectrumViewModel shared among
 * several of them, and then creates each RelayCommand so that its execute and can-execute
 * delegates point at the handlers below. Most handlers either ask the window controller to create
 * and then show a window, or forward the call to SpectrometerVm, RecordsVm, LocalLibraryVm or
 * DirectoryVm. The grid selection and check handlers rebuild the acquisition chart's series from
 * the chosen spectra, with a cap of about twenty series.
 */
using System;
using System.Linq;
using System.Windows;

using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Helpers;
using Torratra.DataTypes.UserSettings;
using Torratra.ViewModels;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using WpfComponents.UserControls.SoftwareInfo;
namespace Torratra.ViewModels

{
	public partial class AlphaViewModel
	{
        #region PrivateVariables
        /// <summary>
        /// Source name that SystemLogger receives when the device driver files fail to extract in
        /// InstallDeviceDrivers.
        /// </summary>
        private const string _logger = "Torratra.ViewModels.AlphaViewModel";
        /// <summary>
        /// Instance used only for the Yes/Continue prompt in InstallDeviceDrivers; the OK boxes
        /// there are called statically on MetroMesssageBox.
        /// </summary>
        private MetroMesssageBox _messageBox;
        /// <summary>
        /// Provides the multi-select grid check used by the copy and save can-execute methods. It
        /// is created as the first step of Initialize.
        /// </summary>
        private CanExecuteFunctions _canExecuteFunctions;
        /// <summary>
        /// Backing cache for CurrentDataGrid. It keeps the last grid returned when the tab index is
        /// neither 0 nor 1.
        /// </summary>
        private XamDataGrid _currentDataGrid;
        #endregion
        #region ViewModels
        public ServicePortalViewModel ServicePortalVm { get; private set; }
        public SpectrometerViewModel SpectrometerVm { get; private set; }
        public SpectrumViewModel SpectrumVm { get; private set; }
        public ConnectionWindowViewModel ConnectionVm { get; private set; }
        public PreferencesWindowViewModel PreferencesVm { get; private set; }
        public RecordsViewModel RecordsVm { get; private set; }
        public MainWindowViewModel MainWindowVm { get; private set; }
        /// <summary>
        /// LibraryVm is the instance handed to disconnect, upload and delete-library calls.
        /// LocalLibraryVm goes into the SpectrometerViewModel constructor and is used for
        /// correlation and downloads.
        /// </summary>
        public SpectrumViewModel LibraryVm { get; private set; }
        public SpectrumViewModel LocalLibraryVm { get; private set; }
        public DirectoryWindowViewModel DirectoryVm { get; private set; }
        public RenameWindowViewModel RenameVm { get; private set; }
        public DiagnosticsViewModel DiagnosticsVm { get; private set; }
        public SpectralInfoViewModel SpectralInfoVm { get; private set; }
        public QualityAssuranceViewModel QualityControlVm { get; private set; }
        public HelpViewModel HelpVm { get; private set; }
        /// <summary>
        /// Replaced by Initialize. SettingsVm and SpectrometerVm are constructed from this same
        /// object, and SaveUserSettings reads its AutoSaveSettings and AcquisitionSettings.
        /// </summary>
        public UserSettings UserSettings { get; set; }
        public EngineeringConfiguration EngineeringConfiguration { get; private set; }
        public SettingsViewModel SettingsVm { get; set; }
        public SpecializedDevicesViewModel SpecializedDevicesVm { get; private set; }
        public SpectralProcessingViewModel SpectralProcessingVm { get; private set; }
        #endregion

        /// <summary>
        /// Construction order matters. LocalLibraryVm must exist before SpectrometerVm, which
        /// receives it, and SpectrometerVm must exist before the view models that take it. The
        /// commands are built after all view models because several delegates bind to
        /// LocalLibraryVm methods when they are created.
        /// </summary>
        public void Initialize(WindowController windowManager, UserSettings userSettings, EngineeringConfiguration engineeringConfiguration, SpecializedDevicesSettings specializedDevicesSettings)
        {
            // Created first, so the copy and save can-execute checks have their helper as soon as
            // the commands exist.
            _canExecuteFunctions = new CanExecuteFunctions();

            UserSettings = userSettings;

            #region VMs
            // Create all the Vm.
            MainWindowVm = new MainWindowViewModel();

            // Built from the same specialized devices settings that SpectrometerViewModel receives
            // next.
            SpecializedDevicesVm = new SpecializedDevicesViewModel(specializedDevicesSettings);
           
            // Constructed with true, as LibraryVm is, while SpectrumVm uses false. It has to exist
            // before the SpectrometerViewModel line below.
            LocalLibraryVm = new SpectrumViewModel(true);

            // Shares the same UserSettings instance and LocalLibraryVm. Diagnostics, quality
            // assurance, service portal and help all receive this object below.
            SpectrometerVm = new SpectrometerViewModel(UserSettings, specializedDevicesSettings, LocalLibraryVm, engineeringConfiguration);
            
            SpectrumVm = new SpectrumViewModel(false);
            ConnectionVm = new ConnectionWindowViewModel();
            PreferencesVm = new PreferencesWindowViewModel();
            RecordsVm = new RecordsViewModel();
            LibraryVm = new SpectrumViewModel(true);
            DirectoryVm = new DirectoryWindowViewModel();
            RenameVm = new RenameWindowViewModel();
            DiagnosticsVm = new DiagnosticsViewModel(SpectrometerVm);
            SpectralInfoVm = new SpectralInfoViewModel();
            // Takes MessageWindows from the windowManager parameter, because the _windowManager
            // field is not assigned until later in this method.
            QualityControlVm = new QualityAssuranceViewModel(SpectrometerVm, windowManager.MessageWindows);
            ServicePortalVm = new ServicePortalViewModel(SpectrometerVm);
            HelpVm = new HelpViewModel(SpectrometerVm);
            SpectralProcessingVm = new SpectralProcessingViewModel();
            #endregion
            // Wraps the same UserSettings object that SpectrometerVm received, so SaveAllSettings
            // and the spectrometer see one settings instance.
            SettingsVm = new SettingsViewModel(UserSettings);

            #region CommandInstances
            // A method group delegate captures the LocalLibraryVm instance that exists at this
            // moment. Both the checked and unchecked commands call the same chart update, which
            // rebuilds from the library's current state.
            OverlayLibraryCheckedCommand = new RelayCommand<object>(LocalLibraryVm.UpdateLibraryChart);
            OverlayLibraryUnCheckedCommand = new RelayCommand<object>(LocalLibraryVm.UpdateLibraryChart);
            CopySpectraInitCommand = new RelayCommand<object>(CopySpectraInit, CanCopySpectraInit);
            CopySpectraCommand = new RelayCommand<object>(CopySpectra, CanCopySpectra);
            CloseDirectoryWindowCommand = new RelayCommand<object>(CloseDirectoryWindow);
            OpenConnectionCommand = new RelayCommand<object>(OpenConnection, CanOpenConnection);
            CloseConnectionCommand = new RelayCommand<object>(CloseConnection);
            ConnectDeviceCommand = new RelayCommand<object>(ConnectDevice, CanConnectDevice);
            DisconnectDeviceCommand = new RelayCommand<object>(DisconnectDevice, CanDisconnect);
            OpenRenameCommand = new RelayCommand<object>(OpenRename);
            CloseRenameCommand = new RelayCommand<object>(CloseRename);
            RenameLibraryCommand = new RelayCommand<object>(RenameLibrary, CanRenameLibrary);
            TerminalSendCommand = new RelayCommand<object>(TerminalSend, CanTerminalSend);
            DropFilesAcquisitionDataChartCommand = new RelayCommand<object>(DropFilesAcquisitionDataChart);
            TerminalExecuteMethodSendCommand = new RelayCommand<object>(TerminalExecuteMethodSend, CanTerminalExecuteMethodSend);
            OverlayCheckedCommand = new RelayCommand<object>(OverlayChecked);
            AcquisitionDataGridCheckedCommand = new RelayCommand<object>(AcquisitionDataGridChecked, CanAcquisitionDataGridChecked);
            LeftClickCommand = new RelayCommand<object>(LeftClick);
            DownloadSpectraCommand = new RelayCommand<object>(DownloadSpectra, CanDownloadSpectra);
            OverlayUnCheckedCommand = new RelayCommand<object>(OverlayUnChecked);
            // Clicking library contents also just redraws the library chart through the same bound
            // LocalLibraryVm method.
            LeftClickLibraryContentsCommand = new RelayCommand<object>(LocalLibraryVm.UpdateLibraryChart);
            UploadNewLibraryCommand = new RelayCommand<object>(UploadNewLibrary, CanUploadNewLibrary);
            DeleteUserLibraryCommand = new RelayCommand<object>(DeleteUserLibrary, CanDeleteUserLibrary);

            InstallDeviceDriversCommand = new RelayCommand<object>(InstallDeviceDrivers);
            LaserArmedCommand = new RelayCommand<object>(LaserArmed, CanLaserArmed);
            SpectralInfoCommand = new RelayCommand<object>(OpenSpectralInfo, CanOpenSpectralInfo);
            CloseSpectralInfoCommand = new RelayCommand<object>(CloseSpectralInfo);
            SoftwareInfoCommand = new RelayCommand<object>(OpenSoftwareInfo);
            OpenAboutWindowCommand = new RelayCommand<object>(OpenAboutWindow);
            OpenSettingsWindowCommand = new RelayCommand<object>(OpenSettingsWindow);
            OpenProfilerWindowCommand = new RelayCommand<object>(OpenProfilerWindow);
            OpenDrsWindowCommand = new RelayCommand<object>(OpenDrsWindow);
            SaveAllSpecializedDevicesCommand = new RelayCommand<object>(SaveAllSpecializedDevices);
            DeleteProfilerExperimentCommand = new RelayCommand<object>(DeleteProfilerExperiment);
            OpenSpectraCommand = new RelayCommand<object>(OpenSpectra);
            SaveSpectraCommand = new RelayCommand<object>(SaveSpectra, CanSaveFile);
            SaveUserSettingsCommand = new RelayCommand<object>(SaveUserSettings);
            OpenSpectralProcessingWindowCommand = new RelayCommand<object>(OpenSpectralProcessingWindow);
            #endregion

            // Assigned after the commands are built. The handlers read it only when they are
            // invoked, so Initialize has finished by then.
            _windowManager = windowManager;

            // Add the 'Recent Acquisitions' group to Contents list
            SpectrumVm.AddChild(new SpectrumGroup(-1, "Recent_Acquisitions", "N/A", true));
            _messageBox = new MetroMesssageBox();

            // Stored last; nothing in this file reads it after setup.
            EngineeringConfiguration = engineeringConfiguration;
        }
        /// <summary>
        /// The window is created with this view model, and creation has to come before Show so that
        /// Show has a window to display.
        /// </summary>
        private void OpenSpectralProcessingWindow(object param)
        {
            _windowManager.CreateSpectralProcessingWindow(this);
            _windowManager.ShowSpectralProcessingWindow();
        }
        /// <summary>
        /// Tab index 0 loads files into the acquisition spectra and 1 loads them into the local
        /// library. Any other index also loads into SpectrumVm. The command parameter is ignored.
        /// </summary>
        private void OpenSpectra(object param)
        {
            switch (MainWindowVm.MainTabControlSelectedIndex)
            {
                case 0:
                    RecordsVm.LoadFileCommand.Execute(SpectrumVm);
                    break;
                case 1:
                    RecordsVm.LoadFileCommand.Execute(LocalLibraryVm);
                    break;
                default:
                    RecordsVm.LoadFileCommand.Execute(SpectrumVm);
                    break;
            }
        }

        /// <summary>
        /// Saving happens only on the acquisition tab. On other tabs the command does nothing. The
        /// save uses the acquisition grid's SelectedItems rather than the command parameter.
        /// </summary>
        private void SaveSpectra(object param)
        {
            int mainTabControlSelectedIndex = MainWindowVm.MainTabControlSelectedIndex;
            if(mainTabControlSelectedIndex == 0)
            {
                RecordsVm.SaveFileCommand.Execute(MainWindowVm.AcquisitionDataGrid.SelectedItems);
            }
        }
        /// <summary>
        /// Each read refreshes the cache from the tab index. With index 2, for example, the getter
        /// returns whichever grid was last returned, or null if it was never read while on tab 0 or
        /// 1.
        /// </summary>
        public XamDataGrid CurrentDataGrid
        {
            get
            {
                switch(MainWindowVm.MainTabControlSelectedIndex )
                {
                    case 0: _currentDataGrid   = MainWindowVm.AcquisitionDataGrid;  break;

                    case 1: _currentDataGrid= MainWindowVm.LocalLibraryDataGrid;    break;
                }
                return _currentDataGrid;
            }
        }
        /// <summary>
        /// The auto-save file count is awaited first, from the current AutoSaveSettings. Only after
        /// that are all settings saved, the acquisition settings reapplied and the window closed,
        /// so a slow count keeps the settings window open until it finishes.
        /// </summary>
        public async void SaveUserSettings(object param)
        {
            SpectrometerVm.AcquisitionAutoSaveCount = 
                await SpectrometerVm.LocalRecordHandler.GetAutoSaveSingleFileCount(UserSettings.AutoSaveSettings);

            SettingsVm.SaveAllSettings();
            // Reapplies acquisition settings from the object that SaveAllSettings has just
            // persisted.
            SpectrometerVm.InitializePersistentAcquisitionSettings(UserSettings.AcquisitionSettings);
            _windowManager.CloseSettingsWindow();
        }
        #region Windows
        public RelayCommand<object> OpenSpectralProcessingWindowCommand { get; set; }
        private void OpenSettingsWindow(object param)
        { 
            // As with the other windows, the window is created with this view model as its data
            // source before it is shown.
            _windowManager.CreateSettingsWindow(this);
            _windowManager.ShowSettingsWindow();
        }
        private void OpenDrsWindow(object param)
        {
            // Passes the string "drs" through the shared opener, which activates that device
            // before the window is built.
            OpenSpecializedDevicesWindow("drs");
        }
        private void OpenProfilerWindow(object param)
        {
            OpenSpecializedDevicesWindow("profiler");
        }
        /// <summary>
        /// The device is activated before the window is created, so the window opens with the
        /// chosen device active. The parameter is either "drs" or "profiler" from the two callers
        /// above.
        /// </summary>
        private void OpenSpecializedDevicesWindow(object param)
        {
            SpecializedDevicesVm.ActivateSpecialDevice(param);
            _windowManager.CreateSpecializedDevicesWindow(this);
            _windowManager.ShowSpecializedDevicesWindow();
        }
        
        /// <summary>
        /// Persists every specialized device before the window closes, so closing never drops
        /// unsaved changes from this path.
        /// </summary>
        private void SaveAllSpecializedDevices(object param)
        {
            SpecializedDevicesVm.SaveAll();
            _windowManager.CloseSpecializedDevicesWindow();
        }
        /// <summary>
        /// Calls DeleteExperiment with a null argument and then saves all devices, so the deletion
        /// is written out right away.
        /// </summary>
        private void DeleteProfilerExperiment(object param)
        {
            SpecializedDevicesVm.ProfilerVm.DeleteExperiment(null);
            SpecializedDevicesVm.SaveAll();
        }
        
        private void OpenAboutWindow(object param)
        {
            _windowManager.CreateAboutWindow(this);
            _windowManager.ShowAboutWindow();
        }

        #region copyWindow
        public RelayCommand<object> CopySpectraInitCommand { get; set; }
        /// <summary>
        /// Delegates to the shared multi-select grid check with the second argument set to false.
        /// </summary>
        private bool CanCopySpectraInit(object o)
        {
            return _canExecuteFunctions.CanMultiSelectGridExecute(o,false);
        }
        /// <summary>
        /// The parameter is the grid selection, stored so that CopySpectraToGroups knows what to
        /// copy. Both group collections are handed over so the directory window can list
        /// acquisition and local library targets.
        /// </summary>
        private void CopySpectraInit(object param)
        {
            DirectoryVm.SpectraToCopy = param;
            DirectoryVm.AcquisitionGroups = SpectrumVm.Groups;
            DirectoryVm.LocalLibraryGroups = LocalLibraryVm.Groups;
            _windowManager.CreateDirectoryWindow(this);
            _windowManager.ShowDirectoryWindow();
        }

        public RelayCommand<object> CopySpectraCommand { get; set; }
        /// <summary>
        /// Disabled only when both list boxes report a null SelectedItems. A non-null collection on
        /// either box enables the command, even if it is empty.
        /// </summary>
        private bool CanCopySpectra(object o)
        {
            if (DirectoryVm.AcquisitionListBox.SelectedItems == null && DirectoryVm.LocalLibraryListBox.SelectedItems == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Copies first, then closes through the same method the close command uses.
        /// </summary>
        private void CopySpectra(object param)
        {
            DirectoryVm.CopySpectraToGroups();
            CloseDirectoryWindow(param);
        }

        public RelayCommand<object> CloseDirectoryWindowCommand { get; set; }
        private void CloseDirectoryWindow(object param)
        {
            _windowManager.CloseDirectoryWindow();
        }
        #endregion

        #region ConnectionWindow
        public RelayCommand<object> OpenConnectionCommand { get; set; }
        /// <summary>
        /// A null spectrometer object counts as not connected, so the connection window can be
        /// opened before any device has been created.
        /// </summary>
        private bool CanOpenConnection(object o)
        {
            if (SpectrometerVm.Spectrometer == null)
            {
                return true;
            }
            return !SpectrometerVm.Spectrometer.IsConnected;
        }
        /// <summary>
        /// Unchecks the arm laser toggle before the connection window opens. The null check covers
        /// windows that have no such button.
        /// </summary>
        private void OpenConnection(object param)
        {
            //Set Laser button status (the compliance window has none)
            if (MainWindowVm.ArmLaserButton != null)
            {
                // Only the toggle's visual state is changed here; SpectrometerVm.LaserArmed is
                // changed only by the LaserArmed command.
                MainWindowVm.ArmLaserButton.IsChecked = false;
            }
            _windowManager.CreateConnectionWindow(this);
            _windowManager.ShowConnectionWindow();
        }

        public RelayCommand<object> CloseConnectionCommand { get; set; }
        private void CloseConnection(object param)
        {
            _windowManager.CloseConnectionWindow();
        }

        public RelayCommand<object> ConnectDeviceCommand { get; set; }
        /// <summary>
        /// Three gates apply, in order: the view model must not be busy, the parameter must be a
        /// string (the identifier passed to ConnectDevice), and an existing spectrometer must be
        /// neither connected nor busy. A null spectrometer passes the last gate.
        /// </summary>
        private bool CanConnectDevice(object o)
        {
            #region EngineeringMode
            if (SpectrometerVm.IsDeviceBusy)
            {
                return false;
                 
            }
            if (!(o is string))
            {
                return false;
            }
            if (SpectrometerVm.Spectrometer == null)
            {
                return true;
            }    
            return !SpectrometerVm.Spectrometer.IsConnected && !SpectrometerVm.Spectrometer.IsBusy  ;
            #endregion
        }
        private void ConnectDevice(object param)
        {
            // The window closes as soon as ConnectDevice returns, without this method waiting for
            // any later connection result.
            SpectrometerVm.ConnectDevice(param as string);
            _windowManager.CloseConnectionWindow();
        }

        public RelayCommand<object> DisconnectDeviceCommand { get; set; }
        /// <summary>
        /// Needs an existing spectrometer that is connected and idle. A null spectrometer disables
        /// the command.
        /// </summary>
        private bool CanDisconnect(object o)
        {
            if (SpectrometerVm.Spectrometer == null)
            {
                return false;
            }
            return SpectrometerVm.Spectrometer.IsConnected && !SpectrometerVm.Spectrometer.IsBusy;
        }
        private void DisconnectDevice(object param)
        {
            // LibraryVm is handed over on disconnect, while the connect path used LocalLibraryVm
            // through the SpectrometerViewModel constructor.
            SpectrometerVm.DisconnectDevice(LibraryVm);
        }
        #endregion

        #region RenameWindow
        public RelayCommand<object> OpenRenameCommand { get; set; }
        /// <summary>
        /// The window is created first, then the current name is stored and applied through
        /// SetCurrentName, and only then is the window shown, so it appears already filled in.
        /// </summary>
        private void OpenRename(object param)
        {
            _windowManager.CreateRenameWindow(this);
            RenameVm.CurrentName = param;
            RenameVm.SetCurrentName();
            _windowManager.ShowRenameWindow();
        }

        public RelayCommand<object> CloseRenameCommand { get; set; }
        private void CloseRename(object param)
        {
            _windowManager.CloseRenameWindow();
        }


        public RelayCommand<object> RenameLibraryCommand { get; set; }
        /// <summary>
        /// The group comes from RenameVm.GroupToChange and the new name from the parameter. The
        /// window closes after the rename request.
        /// </summary>
        private void RenameLibrary(object param)
        {
            SpectrometerVm.RenameDeviceLibrary(RenameVm.GroupToChange, param as string);
            _windowManager.CloseRenameWindow();
        }
        /// <summary>
        /// Enabled only for a string parameter that differs from the group's current name. For
        /// example, with group "Lib1", typing "Lib1" disables the command and "Lib2" enables it.
        /// </summary>
        private bool CanRenameLibrary(object o)
        {
            if (o as string == RenameVm.GroupToChange.GroupName)
            {
                return false;
            }
            return o as string != null;
        }
        #endregion

        #region TerminalSend
        public RelayCommand<object> TerminalSendCommand { get; set; }
        /// <summary>
        /// Requires a spectrometer object that exists and is connected, and neither the device nor
        /// the view model may be busy. Several terminal and library commands below use the same
        /// gate.
        /// </summary>
        private bool CanTerminalSend(object o)
        {
            if (SpectrometerVm.Spectrometer == null)
            {
                return false;
            }
            if (!SpectrometerVm.Spectrometer.IsConnected)
            {
                return false;
            }
            return !SpectrometerVm.Spectrometer.IsBusy && !SpectrometerVm.IsDeviceBusy;
        }
        /// <summary>
        /// The text is added to the command history before it is sent, so it is kept even when no
        /// reply comes back.
        /// </summary>
        private async void TerminalSend(object param)
        {
            ServicePortalVm.LastCommands.Add(param as string);
            // Sent with a second argument of 0. Only a non-empty reply is passed on to the service
            // portal.
            string sRetVal = await SpectrometerVm.TerminalSendText(param as string, 0);
            if (!string.IsNullOrEmpty(sRetVal))
            {
                ServicePortalVm.TerminalSendSuccessful(sRetVal);
            }
            
        }
        #endregion

        #region Drop Files
        public RelayCommand<object> DropFilesAcquisitionDataChartCommand { get; private set; }
        private void DropFilesAcquisitionDataChart(object param)
        {
            // Hands the dropped data straight to RecordsVm's load-into-group command.
            RecordsVm.LoadFileIntoGroupCommand.Execute(param);
        }
        #endregion DropFiles

        #region TerminalExecuteMethodSend
        public RelayCommand<object> TerminalExecuteMethodSendCommand { get; private set; }
        private bool CanTerminalExecuteMethodSend(object o)
        {
            if (SpectrometerVm.Spectrometer == null)
            {
                return false;
            }
            if (!SpectrometerVm.Spectrometer.IsConnected)
            {
                return false;
            }
            return !SpectrometerVm.Spectrometer.IsBusy && !SpectrometerVm.IsDeviceBusy;
        }
        /// <summary>
        /// The parameter must be the name of a TerminalMethods member. Enum.Parse throws
        /// ArgumentException for any other non-null string.
        /// </summary>
        private async void TerminalExecuteMethodSend(object param)
        {
           string p = param as string;
            if(p != null)
            { 
                   TerminalMethods temp = (TerminalMethods)Enum.Parse (typeof(TerminalMethods),p);

                    await SpectrometerVm.TerminalExecuteMethod(temp);
              
            }
            // Runs even when the parameter is null, in which case it reports whatever
            // TerminalExecutionResponse already holds.
            ServicePortalVm.TerminalSendSuccessful(SpectrometerVm.TerminalExecutionResponse);
        }
        #endregion

        #region Overlay
        public RelayCommand<object> AcquisitionDataGridCheckedCommand { get; set; }
        /// <summary>
        /// This can-execute check has a side effect: a checked SpectrumItem becomes
        /// LastSelectedSpectrumItem every time WPF requeries, even when overlay is disabled. It
        /// returns true only when overlay is enabled and the parameter is an item or a group.
        /// </summary>
        private bool CanAcquisitionDataGridChecked(object o)
        {
            SpectrumItem item = o as SpectrumItem;
            SpectrumGroup group = o as SpectrumGroup;

            if(item != null)
            {
             
               if (item.IsChecked)
                {
                    MainWindowVm.LastSelectedSpectrumItem = item;
                }
               
               
            }

            if (!MainWindowVm.EnableOverlay)
            {
                return false;
            }

           return item != null || group != null;
           
        }

        private void AcquisitionDataGridChecked(object param)
        {
            DataItemsChecked();
        }

        /// <summary>
        /// Rebuilds the chart from every checked spectrum across all groups. The counter is tested
        /// before each add, so checked items 1 to 21 are added and the method returns on the 22nd.
        /// </summary>
        private void DataItemsChecked()
        {
          
            var spectrumGroups = SpectrumVm.Groups;
            // The chart is cleared first, so with nothing checked it stays empty.
            MainWindowVm.AcquisitionDataChart.ClearAllSeries();
            int addedToChart = 0;
            foreach(SpectrumGroup spectrumgroup in spectrumGroups)
            {
                foreach (SpectrumItem spectrumitem in spectrumgroup.Spectra)
                {
                    if (spectrumitem.IsChecked)
                    {
                        if (addedToChart > 20)
                        {
                            return;
                        }
                        else
                        {
                            // Added with the normalize argument off, unlike the overlay paths,
                            // which pass EnableNormalize.
                            MainWindowVm.AcquisitionDataChart.AddSeries(spectrumitem, XaxisTitles.Wavenumbers, false);
                            addedToChart++;
                        }
                    }
                }
            }
        }
        #endregion

        #region Left Click
        public RelayCommand<object> LeftClickCommand { get; set; }
        /// <summary>
        /// The parameter must be the grid's SelectedItemHolder; anything else is ignored. The
        /// method first rebuilds SpectrumVm.CurrentSpectrumItems from the selected cells, skipping
        /// records that are not SpectrumItem. It then takes one of three paths: a single selection,
        /// an overlaid multiple selection, or a multiple selection with overlay off.
        /// </summary>
        private void LeftClick(object param)
        {
            DataPresenterBase.SelectedItemHolder itemHolder = param as DataPresenterBase.SelectedItemHolder;
            if(itemHolder== null)
            {
                return; 
            }
            SelectedCellCollection selectedCells = itemHolder.Cells;

            if (selectedCells.Count > 0)
            {
                // Cleared only when at least one cell is selected, so an empty selection leaves
                // the previous current items in place.
                SpectrumVm.CurrentSpectrumItems.Clear();
                foreach (Cell selectedCell in selectedCells)
                {
                    var currentSpectrumItem = selectedCell.Record.DataItem as SpectrumItem;
                    if (currentSpectrumItem != null)
                    {
                        if (currentSpectrumItem != null) SpectrumVm.CurrentSpectrumItems.Add(currentSpectrumItem);
                    }
                }
               //Only Handles single selected item in the grid. not going to plot mulitiple items.
                if(selectedCells.Count == 1)
                {

                    // One cell is selected. Its record may be a SpectrumItem or a CorrelationItem,
                    // and each type takes its own branch.
                    var spectrumItem = selectedCells[0].Record.DataItem as SpectrumItem;
                    var correlationItem = selectedCells[0].Record.DataItem as CorrelationItem;
                    if (spectrumItem != null)
                    {
                        //Code to attempt to handle auto correlating when selecting a wavelength from acquisition tab
                        var tempList = ConvertViewItems.SelectedSpectrumItemsConverter(param);
                        if (tempList.Any())
                        {
                            LocalLibraryVm.CurrentSpectrumItems = tempList;
                            LocalLibraryVm.Current = tempList.Last().Name;
                            if (LocalLibraryVm.CanCorrelateCurrentItemsAgainstSelectedLibrary(new object()))
                            {
                                LocalLibraryVm.CorrelateCurrentItemsAgainstSelectedLibrary(new object());
                                LocalLibraryVm.UpdateLibraryChart(new object());
                            }
                        }
                        
                        // Uses the maximum of DisplayIntensities, falling back to raw Intensities
                        // when the display list is empty. For example, empty display values and
                        // Intensities {3, 9, 4} give 9.
                        SpectrometerVm.MaxAmplitude = spectrumItem.DisplayIntensities.Count < 1 ?
                            spectrumItem.Intensities.Max():
                            spectrumItem.DisplayIntensities.Max();

                        SpectralInfoVm.UpdateProperties(spectrumItem);

                        // The chart is cleared so that it shows only this spectrum, without
                        // normalizing it.
                        MainWindowVm.AcquisitionDataChart.ClearAllSeries();
                        MainWindowVm.AcquisitionDataChart.AddSeries(spectrumItem, XaxisTitles.Wavenumbers, false);
                    }
                    else
                    {
                        // A non-spectrum selection clears the library's current items, so no
                        // earlier spectrum stays queued for correlation.
                        LocalLibraryVm.CurrentSpectrumItems.Clear();
                        if (correlationItem != null)
                        {
                            SpectrometerVm.MaxAmplitude = correlationItem.DisplayIntensities.Count < 1 ?
                            correlationItem.Intensities.Max():
                            correlationItem.DisplayIntensities.Max();
                            // Spectral info is cleared because a correlation item has no spectrum
                            // properties to show here.
                            SpectralInfoVm.ClearAllProperties();
                            // plot the correlation
                            if (correlationItem.Parent != null)
                            {
                                MainWindowVm.AcquisitionDataChart.ClearAllSeries();
                                // The correlation is plotted together with its parent. When Parent
                                // is null, the chart keeps its previous series.
                                MainWindowVm.AcquisitionDataChart.AddSeries(correlationItem.Parent, correlationItem, XaxisTitles.Wavenumbers);
                            }
                        }
                    }

                }
                else
                {
                    // Reached with two or more cells, since the count is greater than 0 and not
                    // equal to 1.
                    LocalLibraryVm.CurrentSpectrumItems.Clear();
                    
                    if (selectedCells.Count > 1 && MainWindowVm.EnableOverlay)
                    {
                        // The display cap is 20 cells. With 35 selected cells, for example,
                        // itemsToDisplay is 20, and the normalize scan below reads only the first
                        // 20.
                        int itemsToDisplay = selectedCells.Count > 20 ? 20 : selectedCells.Count;
                        // Starts at 1, so the shared scale never drops below 1. Maxima of 0.4 and
                        // 0.7 leave it at 1, while maxima of 250 and 900 make it 900.
                        float maxAmplitude =  1;
                        if(MainWindowVm.EnableNormalize)
                        {
                            for (int i = 0; i < itemsToDisplay; i++)
                            {
                                var currentitem = selectedCells[i].Record.DataItem as SpectrumItem;
                                if (currentitem != null && currentitem.DisplayIntensities.Max() > maxAmplitude)
                                {
                                    maxAmplitude = currentitem.DisplayIntensities.Max();
                                }
                            }
                        }

                        MainWindowVm.AcquisitionDataChart.ClearAllSeries();
                        int counter = 0;
                        for (int i = 0; i < selectedCells.Count; i++)
                        {
                            var currentitem = selectedCells[i].Record.DataItem as SpectrumItem;
                            // The loop scans every cell, and the counter counts only the spectra
                            // it adds, so non-spectrum cells do not use up slots. With 35 spectrum
                            // cells, 21 series are added because the limit is itemsToDisplay + 1.
                            if (currentitem != null && counter < itemsToDisplay + 1)
                            {
                                MainWindowVm.AcquisitionDataChart.AddSeries(currentitem, XaxisTitles.Wavenumbers, MainWindowVm.EnableNormalize,maxAmplitude);
                                // The last series added becomes LastSelectedSpectrumItem, which
                                // OverlayUnChecked later redraws on its own.
                                MainWindowVm.LastSelectedSpectrumItem = currentitem;
                                counter++;
                            }
                        }
                    }
                    else
                    {
                        // Overlay is off while several cells are selected, so only the first cell
                        // is plotted. This branch reads DisplayIntensities without the empty-list
                        // fallback used in the single-selection branch.
                        var spectrumItem = selectedCells[0].Record.DataItem as SpectrumItem;
                        var correlationItem = selectedCells[0].Record.DataItem as CorrelationItem;
                        if (spectrumItem != null)
                        {
                            SpectrometerVm.MaxAmplitude = spectrumItem.DisplayIntensities.Max();
                            SpectralInfoVm.UpdateProperties(spectrumItem);

                            MainWindowVm.AcquisitionDataChart.ClearAllSeries();
                            MainWindowVm.AcquisitionDataChart.AddSeries(spectrumItem, XaxisTitles.Wavenumbers, false);
                        }
                        else if (correlationItem != null)
                        {
                            SpectrometerVm.MaxAmplitude = correlationItem.DisplayIntensities.Max();
                            SpectralInfoVm.ClearAllProperties();
                            // plot the correlation
                            if (correlationItem.Parent != null)
                            {
                                MainWindowVm.AcquisitionDataChart.ClearAllSeries();
                                MainWindowVm.AcquisitionDataChart.AddSeries(correlationItem.Parent, correlationItem, XaxisTitles.Wavenumbers);
                            }
                        }
                    }
                }
            }
         

            
        }
        #endregion

        #region Download Group
        public RelayCommand<object> DownloadSpectraCommand { get; set; }
        /// <summary>
        /// Enabled only for a SpectrumGroup whose Protected flag is false. Any other parameter type
        /// disables the command.
        /// </summary>
        private bool CanDownloadSpectra(object o)
        {
            return o is SpectrumGroup && !(o as SpectrumGroup).Protected;
        }
        private void DownloadSpectra(object param)
        {
            // The spectra are downloaded into LocalLibraryVm, with the final argument set to
            // false.
            SpectrometerVm.DownLoadLibrarySpectra( LocalLibraryVm,param as SpectrumGroup, false);
        }

        #endregion

        #region Overlay

        public RelayCommand<object> OverlayCheckedCommand { get; set; }
        /// <summary>
        /// Applies the same 20-cell cap and normalization as the multiple-selection path in
        /// LeftClick. Here, though, the add loop stops at itemsToDisplay, so at most 20 series
        /// appear.
        /// </summary>
        private void OverlayChecked(object param)
        {
            DataPresenterBase.SelectedItemHolder itemHolder = param as DataPresenterBase.SelectedItemHolder;
            if (itemHolder == null)
            {
                return;
            }
            SelectedCellCollection selectedCells = itemHolder.Cells;
            if (selectedCells.Count == 0)
            {
                return;
            }
           
            // The chart is cleared before the overlay test, so with a single cell or with overlay
            // disabled it ends up empty.
            MainWindowVm.AcquisitionDataChart.ClearAllSeries();
            if (selectedCells.Count > 1 && MainWindowVm.EnableOverlay)
            {
                int itemsToDisplay = selectedCells.Count > 20 ? 20 : selectedCells.Count;
                float maxAmplitude = 1;
                if(MainWindowVm.EnableNormalize)
                {
                    for (int i = 0; i < itemsToDisplay; i++)
                    {
                        var currentitem = selectedCells[i].Record.DataItem as SpectrumItem; 
                        if (currentitem != null && currentitem.DisplayIntensities.Max() > maxAmplitude)
                        {
                            maxAmplitude = currentitem.DisplayIntensities.Max();
                        }
                    }
                }
                
                for (int i = 0; i < itemsToDisplay; i++)
                {
                    var currentitem = selectedCells[i].Record.DataItem as SpectrumItem; 
                    if (currentitem != null)
                    {
                        MainWindowVm.AcquisitionDataChart.AddSeries(currentitem, XaxisTitles.Wavenumbers, MainWindowVm.EnableNormalize,maxAmplitude);
                        // The last added series becomes the item that OverlayUnChecked restores.
                        MainWindowVm.LastSelectedSpectrumItem = currentitem;
                    }
                }
            }
        }


        public RelayCommand<object> OverlayUnCheckedCommand { get; set; }
        /// <summary>
        /// Turning overlay off leaves only LastSelectedSpectrumItem on the chart, without
        /// normalization. If no item was recorded, the chart stays cleared.
        /// </summary>
        private void OverlayUnChecked(object param)
        {
            MainWindowVm.AcquisitionDataChart.ClearAllSeries();
            if(MainWindowVm.LastSelectedSpectrumItem ==null)
            {
                return;
            }
            MainWindowVm.AcquisitionDataChart.AddSeries(MainWindowVm.LastSelectedSpectrumItem, XaxisTitles.Wavenumbers,false);
        }
        #endregion

        #region Overlay Library
        public RelayCommand<object> OverlayLibraryCheckedCommand { get; set; }
        public RelayCommand<object> OverlayLibraryUnCheckedCommand { get; set; }
        public RelayCommand<object> LeftClickLibraryContentsCommand { get; set; }
        #endregion

        #region PeakMatching and Correlation
        public RelayCommand<object> CorrelateSelectedLibraryCheckedCommand { get; set; }
        #endregion

        #region UploadNewLibrary
        public RelayCommand<object>UploadNewLibraryCommand { get; set; }
        /// <summary>
        /// All of these are required: an unprotected SpectrumGroup, an existing spectrometer,
        /// ListedLibrariesFlag set, and a spectrometer that is connected and not busy. The device
        /// listing flag is checked before the connection state.
        /// </summary>
        private bool CanUploadNewLibrary(object o)
        {
            var item = o as SpectrumGroup;
            if(item == null)
            {
                return false;
            }
            if(item.Protected)
            {
                return false;
            }
            if(SpectrometerVm.Spectrometer == null)
            { 
                return false;
            }
            if(!SpectrometerVm.ListedLibrariesFlag)
            {
                return false;
            }
            return SpectrometerVm.Spectrometer.IsConnected && !SpectrometerVm.Spectrometer.IsBusy;
        }
        private void UploadNewLibrary(object param)
        {
            
            SpectrumGroup name = param as SpectrumGroup;
            // Both library view models are passed so the upload can work with the device library
            // and the local one.
            SpectrometerVm.UploadNewLibrary(LibraryVm, LocalLibraryVm, name);
            
        }
        #endregion UploadNewLibrary

        #region DeleteUserLibrary
        public RelayCommand<object> DeleteUserLibraryCommand { get; set; }

        /// <summary>
        /// Needs an unprotected group and an existing, connected, idle spectrometer, with the view
        /// model itself also not busy.
        /// </summary>
        private bool CanDeleteUserLibrary(object o)
        {
            var item = o as SpectrumGroup;
            if (item == null || item.Protected)
            {
                return false;
            }
            if (SpectrometerVm.Spectrometer == null)
            {
                return false;
            }
            if (!SpectrometerVm.Spectrometer.IsConnected)
            {
                return false;
            }
            return !SpectrometerVm.Spectrometer.IsBusy && !SpectrometerVm.IsDeviceBusy;
        }
        private void DeleteUserLibrary(object param)
        {
            // The raw parameter is forwarded uncast, together with LibraryVm.
            SpectrometerVm.DeleteUserLibrary(param, LibraryVm);
            
        }
        #endregion DeleteUserLibrary
        #region InstallDriver

        public RelayCommand<object> InstallDeviceDriversCommand { get; set; }

        /// <summary>
        /// Version 6.2 is the NT version number of Windows 8, so any later NT version also compares
        /// greater or equal and gets the same prompt.
        /// </summary>
        private static bool IsWindows8()
        {
            Version version = new Version(6, 2, 0, 0);
            return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                   Environment.OSVersion.Version >= version;
        }

        /// <summary>
        /// Extracts the drivers first. On Windows 8 or later the user is asked whether to read the
        /// directions; answering yes launches them and skips the install for this run. Otherwise
        /// the install runs and its result is reported. A failed extraction is logged as Fatal and
        /// no install is attempted.
        /// </summary>
        private async void InstallDeviceDrivers(object param)
        {
            DriverInstaller di = new DriverInstaller();
            const string title = "Install Device Drivers";
            if (di.ExtractDriver())
            {
                bool doInstall = true;
                if (IsWindows8())
                {
                    if (await _messageBox.YesContinueBox(title, "There are special directions for installing the device drivers on Windows 8 system. The installation of the device drivers will failed if those directions are not followed. Would you like to read the directions?"))
                    {
                        doInstall = false;
                        di.LaunchDirections();
                    }
                }
               
                if (doInstall)
                {
                    // The install's boolean result picks the message; failure points the user to
                    // administrator access.
                    if (di.InstallDriver())
                    {
                      await  MetroMesssageBox.OKBox(title, "The device drivers successfull installed. Please disconnect from the network and connect to the instrument.");
                    }
                    else
                    {
                       await  MetroMesssageBox.OKBox(title, "The device driver installation Failed! Make sure you have administrator access.");
                    }
                }
            }
            else
            {
                SystemLogger.Fatal(_logger,"Failed to extract Device Drivers");
               await MetroMesssageBox.OKBox(title, "The system failed to extract the Device Driver Files");
            }
        }
        #endregion

        #region LaserArmed
        public RelayCommand<object> LaserArmedCommand { get; set; }
        /// <summary>
        /// Same connected, idle gate as the terminal commands, so the laser cannot be toggled while
        /// any operation is running.
        /// </summary>
        private bool CanLaserArmed(object o)
        {
            if (SpectrometerVm.Spectrometer == null)
            {
                return false;
            }
            if (!SpectrometerVm.Spectrometer.IsConnected)
            {
                return false;
            }

            return !SpectrometerVm.Spectrometer.IsBusy && !SpectrometerVm.IsDeviceBusy;
        }
        private void LaserArmed(object param)
        {
            // Flips the current state each time; the parameter is ignored.
            SpectrometerVm.LaserArmed = !SpectrometerVm.LaserArmed;
        }
        #endregion

        #region Spectral Info
        public RelayCommand<object> SpectralInfoCommand { get; set; }
        /// <summary>
        /// Enabled only when the parameter is a SpectrumItem, which OpenSpectralInfo then casts.
        /// </summary>
        private bool CanOpenSpectralInfo(object o)
        {
            return o is SpectrumItem;
        }
        private void OpenSpectralInfo(object param)
        {
            var item = param as SpectrumItem;
            // The properties are loaded before the window is created, so it opens already showing
            // this item.
            SpectralInfoVm.UpdateProperties(item);
           
            
            _windowManager.CreateSpectralInfoWindow(this);
            _windowManager.ShowSpectralInfoWindow();
        }

        public RelayCommand<object> CloseSpectralInfoCommand { get; set; }
        private void CloseSpectralInfo(object param)
        {
            _windowManager.CloseSpectralInfoWindow();
        }

        #endregion

        #region Specialized Devices
        public RelayCommand<object> OpenDrsWindowCommand { get; set; }
        public RelayCommand<object> OpenProfilerWindowCommand { get; set; }
        #endregion

        #region Spectra Open/Save
        public RelayCommand<object> OpenSpectraCommand { get; set; }
        public RelayCommand<object> SaveSpectraCommand { get; set; }
        /// <summary>
        /// Requires a SelectedItemHolder with at least one selected cell before it delegates to the
        /// shared multi-select check, so a null holder or an empty selection disables saving.
        /// </summary>
        private bool CanSaveFile(object o)
        {
            var selectedItemHolder = o as DataPresenterBase.SelectedItemHolder;
            if (selectedItemHolder == null)
            {
                return false;
            }
                

            SelectedCellCollection selectedCells =selectedItemHolder.Cells;

            if (selectedCells == null || selectedCells.Count < 1)
            {
                return false;
            }
            var currentSpectrumItem = selectedCells[0].Record.DataItem;
            return _canExecuteFunctions.CanMultiSelectGridExecute(o, false);

        }
        #endregion
        #region Software Info

        public RelayCommand<object> SoftwareInfoCommand { get; set; }
        public RelayCommand<object> OpenAboutWindowCommand { get; set; }
        public RelayCommand<object> OpenSettingsWindowCommand { get; set; }
        public RelayCommand<object> SaveAllSpecializedDevicesCommand{ get; set; }
        public RelayCommand<object> DeleteProfilerExperimentCommand { get; set; }
        public RelayCommand<object> SaveUserSettingsCommand{ get; set; }
        /// <summary>
        /// Collects firmware and library versions from SpectrometerVm. The null-conditional chain
        /// gives an empty WagonHound version when no spectrometer object exists.
        /// </summary>
        private void OpenSoftwareInfo(object param)
        {
            var versions = new VersionData
            {
                MqxFoxCreekVersion = SpectrometerVm.MqxVersion,
                VcommNorthForkVersion = SpectrometerVm.VcommVersion,
                WagonHoundVersion = SpectrometerVm.Spectrometer?.WagonHoundVersion.ToString() ?? string.Empty,
                KernelVersion = SpectrometerVm.KernelVersion
            };
            // This window gets its own SoftwareViewModel built from the collected versions, model
            // and serial number, rather than this view model.
            _windowManager.CreateSoftwareInfoWindow(new SoftwareViewModel(versions, SpectrometerVm.Model,
                SpectrometerVm.SerialNumber, SpectrometerVm.StjLibraryVersion));
            _windowManager.ShowSoftwareInfoWindow();
        }
        #endregion
        #endregion
    }
}
