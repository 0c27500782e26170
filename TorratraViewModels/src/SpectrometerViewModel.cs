/*
 * Drives a connected spectrometer from a WPF view model. It holds the acquisition settings the UI
 * binds to and exposes relay commands whose Can… predicates check for a connected device with no
 * operation in progress. Through those commands it handles connecting, library listing and
 * transfer, firmware updates and three kinds of acquisition loop. Each device action sets
 * IsDeviceBusy, awaits ERR-returning Spectrometer calls that mostly pass one ERR from step to
 * step, then clears the flag and calls CommandManager.InvalidateRequerySuggested so the buttons
 * re-check. Acquired spectra are added to a caller-supplied SpectrumViewModel, drawn on
 * AcquisitionDataChart and optionally auto-saved through LocalRecordHandler. Spectrometer stays
 * null until ConnectDevice and becomes null again on disconnect, close or firmware upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.UserSettings;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;
using Torratra.Instruments.Devices;
using Torratra.Processing;
using Torratra.Records;
using SpectrumItem = Torratra.DataTypes.SpectrumItem;

namespace Torratra.ViewModels
{
    /// <summary>
    /// Most methods read the shared Spectrometer, settings and busy fields instead of taking them
    /// as arguments. The command predicates check that Spectrometer is non-null before any command
    /// handler runs; methods called directly rely on the caller having connected first.
    /// </summary>
    public class SpectrometerViewModel : INotifyPropertyChanged
    {
        #region [Fields]

        /// <summary>
        /// Read for AutoSaveSettings by Init and the acquisition loops, and for
        /// AcquisitionSettings.AcquisitionPaneExpanded on connect and disconnect.
        /// </summary>
        private UserSettings _settings;
        /// <summary>
        /// Supplies the profiler experiment, the dual-stepper settings and the DualStepperOn and
        /// IsOn switches that the command predicates read. The constructor assigns it only after
        /// InitializePersistentAcquisitionSettings has run.
        /// </summary>
        private SpecializedDevicesSettings _specializedDevicesSettings;
        //libraryViewmodel used for Zalvodex and Local Library with constant reference
        private SpectrumViewModel _localLibraryViewModel;

        /// <summary>
        /// Source name passed to SystemLogger by the catch blocks and by the missing-spectrum
        /// checks.
        /// </summary>
        private const string _logger = "Torratra.ViewModels.SpectrometerViewModel";

        private bool _enableCalibratedCheckbox;
        private bool _acquisitionPaneExpanded;
        private bool _firmwareUpdateEnabled;
        private bool _calibrationEnabled;
        private string _spectrometerErrorMessage;
        /// <summary>
        /// True when the last interlock check reported an error or an acquisition returned a
        /// flat-line intensity.
        /// </summary>
        private bool _safetyInterlock;
        private double _doubletResolution;
        private bool _isDeviceBusy;
        private bool _isLaserFiring;
        private bool _isDeviceSynced;
        private double _integrationTime;
        private int _laserPower;
        private RasterPower _rasterPower;
        private Visibility _spectrometerErrorVisibility;
        private bool _referencing;
        /// <summary>
        /// Set by the first CloseApplication call so that later close requests return at once.
        /// </summary>
        private bool _shutdown;
        private double _progressValue;
        private bool _progressVisible;
        private bool _enableIntTimeEditor;
        private float _maxAmplitude;

        private bool _isConnected;
        private bool _multiMode;
        private int _multiCount;
        private bool _continuousState;
        private double _multiDelayTime;
        private bool _multiDelay;

        private bool _lockParameters;

        private double _tolueneResolution;
        private bool _applyTolueneResolution;
        private double _cyclohexaneFwhm;
        private bool _applyCyclohexaneFwhm;
        private double _acetonitrileBalance;
        private string _terminalExecutionResponse;

        /// <summary>
        /// Extracts library names from the device's list entries in the three List…Libraries
        /// methods; entries it rejects are skipped.
        /// </summary>
        private readonly RxValidate _rxValidate;
        /// <summary>
        /// Placeholder drawn instead of a spectrum while the interlock is open. It is built once in
        /// the constructor and reused by every acquisition loop.
        /// </summary>
        private readonly SpectrumItem _interlockFlatLine;

        private bool _laserArmed;
        private bool _calibrated;
        private bool _baselined;
        private bool _autoIntegration;
        private bool _laserClass3B;

        private bool _applyAcetonitrileBalance;
        public IServicePortal ServicePortalInterface;
        public bool ListedLibraries;

        private bool _dualStepperAvailable;

        private bool _abortProfilerAcquisition;
        private Visibility _abortButtonVisibility;

        /// <summary>
        /// Backing field for AcquisitionInjectedName.
        /// </summary>
        private string _acq;

        #endregion

        #region [ Construction ]

        /// <summary>
        /// Wires each command to its handler and predicate, builds the interlock placeholder, then
        /// loads the persisted acquisition settings and engineering flags. The device is not
        /// touched here; Spectrometer stays null until ConnectDevice runs.
        /// </summary>
        public SpectrometerViewModel(UserSettings settings, SpecializedDevicesSettings specializedDevicesSettings, SpectrumViewModel localLibraryViewModel, EngineeringConfiguration engineeringConfiguration )
        {
          

            _settings = settings;
            _localLibraryViewModel = localLibraryViewModel;
            // Read by ConnectDevice, which passes it to Spectrometer.Connect and, when it is true,
            // removes the first laser power entry and reads the current level from the device.
            IsVelvivel = false;


            //local fields initialization
            UploadFirmwarePackageCommand = new RelayCommand<object>(UploadFirmwarePackage, CanUploadFirmwarePackage);
            StartAcquisitionCommand = new RelayCommand<object>(StartAcquisition, CanStartAcquisition);
            StartAutoAcquisitionCommand = new RelayCommand<object>(StartAutoAcquisition, CanStartAutoAcquisition);
            ListDeviceLibrariesCommand = new RelayCommand<object>(ListDeviceLibraries, CanListDeviceLibraries);
            ConnectDeviceCommand = new RelayCommand<object>(ConnectDevice, CanConnectDevice);
            DisconnectDeviceCommand = new RelayCommand<object>(DisconnectDevice, CanDisconnectDevice);
            // No predicate is given, so closing is always allowed, even while the device is busy.
            CloseApplicationCommand = new RelayCommand<object>(CloseApplication);
            UpdateDeviceFirmwareCommand = new RelayCommand<object>(UpdateDeviceFirmware, CanUpdateDeviceFirmware);
            EnableDisableLibraryCommand = new RelayCommand<object>(EnableDisableLibrary, CanEnableDisableLibrary);
            UploadAccessFileCommand = new RelayCommand<object>(UploadAccessFile, CanUploadAccessFile);
            UploadZalvodexLibraryCommand = new RelayCommand<object>(UploadZalvodexLibrary, CanUploadZalvodexLibrary);
            DownloadLogFilesCommand = new RelayCommand<object>(DownloadLogFiles, CanDownloadLogFiles);
            // Reuses the log-file predicate, so saved-data download is enabled under the same
            // conditions: a connected device and no operation in progress.
            DownloadDeviceSavedDataCommand = new RelayCommand<object>(DownloadDeviceSavedData, CanDownloadLogFiles);
            StartProfilerAcquisitionCommand = new RelayCommand<object>(StartProfilerAcquisition, CanStartProfilerAcquisition);
            StartDualStepperAcquisitionCommand = new RelayCommand<object>(StartDualStepperAcquisition, CanStartDualStepperAcquisition);

            // Starting UI state: error and abort panels hidden, integration time editable and new
            // spectra kept in the recent group.
            SpectrometerErrorVisibility = Visibility.Collapsed;
            AbortButtonVisibility = Visibility.Collapsed;
            IsConnected = false;
            _isDeviceBusy = false;
            EnableIntTimeEditor = true;
            AddToRecentAcquisitions = true;

            SpecialEngineering = false;
            LocalRecordHandler = new RecordHandler();
            _rxValidate = new RxValidate();
            _interlockFlatLine =  new SpectrumItem();
            _interlockFlatLine.Intensities = new List<float>();
            // Builds a flat line of 1001 points at intensity 1, starting at wavenumber 0. The
            // loops set MaxAmplitude to 1 when they draw it, so the axis matches the line.
            for (int i = 0; i < 1001; i++)
            {
                _interlockFlatLine.Intensities.Add(1);
            }
            _interlockFlatLine.FirstWavenumber = 0;
            _interlockFlatLine.Name = "InterLock Error";

            // Runs before _specializedDevicesSettings is assigned. It reaches CanStartAcquisition,
            // which returns false on the still-null Spectrometer before it reads those settings,
            // so AcquisitionPaneExpanded always starts false here.
            InitializePersistentAcquisitionSettings(settings.AcquisitionSettings);
            InitializeEngineeringConfiguration(engineeringConfiguration);
            _specializedDevicesSettings = specializedDevicesSettings;

            // Method 0 is the default method code handed to InitiateAcquisition;
            // StartAutoAcquisition may change it.
            Method = 0;
            // Init is async void, so the constructor returns before the auto-save count arrives,
            // and AcquisitionAutoSaveCount reads 0 until then.
            Init();
        }
        #endregion

        #region [ inits ]
        public bool IsVelvivel { get; set; }
        /// <summary>
        /// Loads the number of single-file auto-saves already recorded under the current
        /// AutoSaveSettings, so that single acquisitions continue numbering from there.
        /// </summary>
        private async void Init()
        {
            int count = await LocalRecordHandler.GetAutoSaveSingleFileCount(_settings.AutoSaveSettings);
            AcquisitionAutoSaveCount = count;
        }

        /// <summary>
        /// Copies persisted choices through the property setters, so their clamps and couplings
        /// apply. Order matters: Calibrated is forced true before Baselined is applied, so a stored
        /// Baseline false still leaves calibration on. MultiMode is set after ContinuousState, so
        /// when both are stored true the result is ContinuousState false and MultiMode true.
        /// </summary>
        public void InitializePersistentAcquisitionSettings(AcquisitionSettings acquisitionSettings)
        {
            Calibrated = true;
            Baselined = acquisitionSettings.Baseline;
            IntegrationTime = acquisitionSettings.IntegrationTime;
            Referencing = acquisitionSettings.Referencing;
            AddToRecentAcquisitions = acquisitionSettings.KeepSpectra;
            CurrentMatching = acquisitionSettings.Matching;
            ContinuousState = acquisitionSettings.ContinuousMode;
            MultiMode = acquisitionSettings.MultiMode;
            MultiCount = acquisitionSettings.MultiCount;
            MultiDelay = acquisitionSettings.MultiDelayMode;
            MultiDelayTime = acquisitionSettings.MultiDelayTime;
            AutoIntegration = acquisitionSettings.AutoIntegration;
            // The stored bool selects the raster: true maps to RasterPower.Bot and false to
            // RasterPower.Top.
            RasterPower = acquisitionSettings.RasterPower ? RasterPower.Bot : RasterPower.Top;
            LaserPower = acquisitionSettings.LaserPower;
            // The pane opens only if it was stored open and an acquisition can start now; with no
            // device connected this is false.
            AcquisitionPaneExpanded = acquisitionSettings.AcquisitionPaneExpanded &&
                                      CanStartAcquisition(new object());
        }

        /// <summary>
        /// The advanced GUI flag enables the calibrated checkbox. Production availability turns on
        /// SpecialEngineering, which StartAcquisition checks for its reference-first path.
        /// </summary>
        private void InitializeEngineeringConfiguration(EngineeringConfiguration engineeringConfiguration)
        {
            EnableCalibratedCheckbox = engineeringConfiguration.AdvancedGuiAvailable;
            SpecialEngineering = engineeringConfiguration.ProductionAvailable;
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// StartAcquisition reads this flag: with processor code 2 in continuous mode, it makes the
        /// second pass re-initiate the device with ReferenceFirst set and referencing off.
        /// </summary>
        public bool SpecialEngineering { get; set; } //special Engineering is enabling a production mode

        /// <summary>
        /// True when the engineering configuration file was found at start; the compliance views
        /// then offer the engineering functions.
        /// </summary>
        public bool EngJsonAvailable { get; set; }

        /// <summary>
        /// The samples screen, which the compliance view model fills with the procedures the
        /// device holds.
        /// </summary>
        public SamplesViewModel SamplesViewModel { get; set; }

        /// <summary>
        /// The tip fitted to the device, as last read before a procedure acquisition.
        /// </summary>
        public SmartTip SmartTip { get; set; }

        /// <summary>
        /// Raised after each connect and disconnect.
        /// </summary>
        public EventSource DeviceConnectionEvent { get; } = new EventSource();

        /// <summary>
        /// Running number for single-acquisition auto-save files. StartAcquisition uses the current
        /// value as the file index and then increments it, so 7 names the next file with index 7
        /// and leaves 8. This property raises no notification of its own.
        /// </summary>
        public int AcquisitionAutoSaveCount { get; set; }

        public bool EnableCalibratedCheckbox
        {
            get { return _enableCalibratedCheckbox; }
            set
            {
                _enableCalibratedCheckbox = value;
                OnPropertyChanged();
            }
        }

        public bool AcquisitionPaneExpanded
        {
            get { return _acquisitionPaneExpanded; }
            set
            {
                _acquisitionPaneExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CurrentMatching and AddToRecentAcquisitions are plain auto-properties that raise no
        /// change notification of their own. StartAcquisition reads them on each pass.
        /// </summary>
        public bool CurrentMatching { get; set; }
        public bool AddToRecentAcquisitions { get; set; }

        public bool Referencing
        {
            get { return _referencing; }
            set
            {
                _referencing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Clearing Calibrated also clears Baselined, and setting Baselined sets Calibrated, so
        /// Baselined never stays true while Calibrated is false. The pair cannot recurse:
        /// Calibrated false passes false to Baselined, which leaves Calibrated alone, and Baselined
        /// true passes true to Calibrated, which leaves Baselined alone.
        /// </summary>
        public bool Calibrated
        {
            get
            {
                return _calibrated;
            }
            set
            {
                if (!value)
                {
                    Baselined = false;
                }
                _calibrated = value;
                OnPropertyChanged();
            }
        }

        public bool EnableIntTimeEditor
        {
            get { return _enableIntTimeEditor; }
            set
            {
                _enableIntTimeEditor = value;
                OnPropertyChanged();
            }
        }

        public bool Baselined
        {
            get
            {
                return _baselined;
            }
            set
            {
                // Turning the baseline on forces calibration on before the field changes.
                if (value)
                {
                    Calibrated = true;
                }
                _baselined = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Auto integration locks the integration time editor: true disables EnableIntTimeEditor
        /// and false enables it again.
        /// </summary>
        public bool AutoIntegration
        {
            get { return _autoIntegration; }
            set
            {
                EnableIntTimeEditor = !value;
                _autoIntegration = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept within 0.01 to 60. Any value outside that range, whether it is being set or is
        /// found in the field, becomes 0.2. Setting 75 or 0.005 stores 0.2, while 0.01 and 60 are
        /// kept. The getter also repairs the field, which covers the initial 0 before any set.
        /// </summary>
        public double IntegrationTime
        {
            get
            {
                if (_integrationTime < 0.01 || (_integrationTime > 60))
                {
                    _integrationTime = 0.2;
                    OnPropertyChanged();
                }
                return _integrationTime;
            }
            set
            {
                if (value < 0.01 || (value > 60))
                {
                    _integrationTime = .2;
                    OnPropertyChanged();
                }
                else
                {
                    _integrationTime = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Continuous mode and multi mode exclude each other. Turning one on turns the other off by
        /// writing its field directly and raising that property's name. Turning one off leaves the
        /// other unchanged.
        /// </summary>
        public bool ContinuousState
        {
            get { return _continuousState; }
            set
            {
                _continuousState = value;
                if (MultiMode && value)
                {
                    _multiMode = false;
                    OnNamedPropertyChanged("MultiMode");
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not clamped here. ConnectDevice lowers it to the device's last laser power entry, or
        /// reads it from the device when IsVelvivel is set.
        /// </summary>
        public int LaserPower
        {
            get { return _laserPower; }
            set
            {
                _laserPower = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed list of the two raster choices offered to the UI, with Bot first; a new list is
        /// built on each read.
        /// </summary>
        public IEnumerable<RasterPower> TempPower => new List<RasterPower>()
        {
            RasterPower.Bot,
            RasterPower.Top
        };

        /// <summary>
        /// Its ToString text is what InitiateAcquisition receives. The power-down calls pass
        /// RasterPower.Off instead of this value.
        /// </summary>
        public RasterPower RasterPower
        {
            get { return _rasterPower; }
            set
            {
                _rasterPower = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bracketed counter text such as "[3]", written by the acquisition loops; it raises no
        /// notification of its own.
        /// </summary>
        public string AcquisitionCount { get; set; }

        /// <summary>
        /// Largest intensity of the spectrum last drawn by StartAcquisition, or 1 while the
        /// interlock flat line is shown.
        /// </summary>
        public float MaxAmplitude
        {
            get { return _maxAmplitude; }
            set { _maxAmplitude = value; OnPropertyChanged(); }
        }

        public bool FirmwareUpdateEnabled
        {
            get { return _firmwareUpdateEnabled; }
            set
            {
                _firmwareUpdateEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool CalibrationEnabled
        {
            get { return _calibrationEnabled; }
            set
            {
                _calibrationEnabled = value;
                OnPropertyChanged();
            }
        }

        public string SpectrometerErrorMessage
        {
            get { return _spectrometerErrorMessage; }
            set { _spectrometerErrorMessage = value; OnPropertyChanged(); }
        }


        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        public bool ProgressVisible
        {
            get { return _progressVisible; }
            set
            {
                _progressVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Handles the file dialogs and auto-saving. The upload methods read its AccessFilePath and
        /// OpenFileList right after calling its dialog methods.
        /// </summary>
        public RecordHandler LocalRecordHandler { get; set; }
        /// <summary>
        /// Null before ConnectDevice and after DisconnectDevice, CloseApplication or
        /// UpLoadFirmware. Every command predicate tests it for null before its handler can run.
        /// </summary>
        public Spectrometer Spectrometer { get; set; }

        public bool SafetyInterlock
        {
            get { return _safetyInterlock; }
            set
            {
                _safetyInterlock = value;
                OnPropertyChanged();
            }
        }

        public Visibility SpectrometerErrorVisibility
        {
            get { return _spectrometerErrorVisibility; }
            set { _spectrometerErrorVisibility = value;
                OnPropertyChanged();
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Label set to "Auto Integration" by StartAutoAcquisition.
        /// </summary>
        public string CurrentAcquisitionType { get; set; }

        /// <summary>
        /// Set around each device operation. Every predicate except CanDisconnectDevice returns
        /// false while it is true, and the InvalidateRequerySuggested call after clearing it makes
        /// the buttons re-check.
        /// </summary>
        public bool IsDeviceBusy
        {
            get { return _isDeviceBusy; }
            set { _isDeviceBusy = value; OnPropertyChanged(); }
        }

        public bool IsDeviceSynced
        {
            get { return _isDeviceSynced; }
            set { _isDeviceSynced = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Visual cue set at the start of StartAcquisition and StartDualStepperAcquisition and
        /// cleared in their finally blocks.
        /// </summary>
        public bool IsLaserFiring
        {
            get { return _isLaserFiring; }
            set { _isLaserFiring = value; OnPropertyChanged(); }
        }

        public bool LaserClass3B
        {
            get { return _laserClass3B; }
            set { _laserClass3B = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// ConnectDevice sets this to the inverse of the device's LaserClass3B, so a class 3B laser
        /// starts unarmed.
        /// </summary>
        public bool LaserArmed
        {
            get { return _laserArmed; }
            set { _laserArmed = value; OnPropertyChanged(); }
        }

        // device info
        public string Model
        {
            // The device info properties return an empty string while no Spectrometer exists, so
            // bindings show blanks instead of failing.
            get { return Spectrometer == null ? string.Empty : Spectrometer.DeviceModelName; }
        }

        public string SerialNumber
        {
            get { return Spectrometer == null ? string.Empty : Spectrometer.DeviceSerialNumber; }
        }

        /// <summary>
        /// Uses the version object's ToString and returns an empty string when the device, the
        /// version or its text is missing.
        /// </summary>
        public string KernelVersion
        {
            get
            {
                var temp = String.Empty;
                if (Spectrometer != null && (Spectrometer.KernelVersion != null) &&
                    (!string.IsNullOrEmpty(Spectrometer.KernelVersion.ToString())))
                {
                    temp = Spectrometer.KernelVersion.ToString();
                }
                return temp;
            }
        }

        public string MqxVersion
        {
            get
            {
                if (Spectrometer != null && (!string.IsNullOrEmpty(Spectrometer.MqxVersion.ToString())))
                {
                    return Spectrometer.MqxVersion.ToString();
                }
                return string.Empty;
            }
        }

        public string VcommVersion
        {
            get
            {
                var temp = String.Empty;
                if (Spectrometer != null && (Spectrometer.VcommVersion != null) &&
                    (!string.IsNullOrEmpty(Spectrometer.VcommVersion.ToString())))
                {
                    temp = Spectrometer.VcommVersion.ToString();
                }
                return temp;
            }
        }

        /// <summary>
        /// Set by ConnectDevice when the device's raster value equals 2.
        /// </summary>
        public bool DualStepperAvailable
        {
            get { return _dualStepperAvailable; }
            set { _dualStepperAvailable = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Computed from Spectrometer on each read, so it is false while disconnected.
        /// </summary>
        public bool HasDrs => Spectrometer != null && Spectrometer.DeviceDrs;
        public bool HasMatching { get; set; }
        public bool HasRaster { get; set; }

        public List<int> Range { get; set; }

        /// <summary>
        /// Mirror of ContinuousState: enabling multi mode clears continuous mode.
        /// </summary>
        public bool MultiMode
        {
            get { return _multiMode; }
            set
            {
                _multiMode = value;
                if (ContinuousState && value)
                {
                    _continuousState = false;
                    OnNamedPropertyChanged("ContinuousState");
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Clamped to 2 through 10000: setting 1 stores 2, setting 20000 stores 10000 and setting
        /// 50 stores 50. StartAcquisition stops a multi run when its pass counter reaches this
        /// value, so a completed multi run takes at least two spectra.
        /// </summary>
        public int MultiCount
        {
            get { return _multiCount; }
            set
            {
                if (value < 2)
                {
                    _multiCount = 2;
                }
                else if (value > 10000)
                {
                    _multiCount = 10000;
                }
                else
                {
                    _multiCount = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Delay between passes in seconds, clamped to 0.01 through 900: setting 0 stores 0.01 and
        /// setting 1000 stores 900. StartAcquisition multiplies it by 1000 for Thread.Sleep.
        /// </summary>
        public double MultiDelayTime
        {
            get
            {
                return _multiDelayTime;
            }
            set
            {
                if (value < 0.01)
                {
                    _multiDelayTime = 0.01;
                }
                else if (value > 900)
                {
                    _multiDelayTime = 900;
                }
                else
                {
                    _multiDelayTime = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true, StartAcquisition waits MultiDelayTime after each pass that does not leave the
        /// loop, in single and continuous mode as well as multi mode.
        /// </summary>
        public bool MultiDelay
        {
            get { return _multiDelay; }
            set
            {
                _multiDelay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only while a device that reports a profiler is present. ConnectDevice uses it to
        /// keep calibration disabled on profiler devices.
        /// </summary>
        public bool HasProfiler => Spectrometer != null && (Spectrometer.DeviceProfiler);

        /// <summary>
        /// Abort flag shared by the profiler loop, which polls it before the reference and before
        /// each position, and the dual-stepper loop, which polls it after each point. Both loops
        /// reset it to false in their finally blocks.
        /// </summary>
        public bool AbortProfilerAcquisition
        {
            get { return _abortProfilerAcquisition; }
            set { _abortProfilerAcquisition = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Shown while a profiler or dual-stepper run is active.
        /// </summary>
        public Visibility AbortButtonVisibility
        {
            get { return _abortButtonVisibility; }
            set { _abortButtonVisibility = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Falls back to a single "Uncalibrated" entry while no device is connected.
        /// </summary>
        public List<string> AcquisitionTypes
        {
            get
            {
                if (Spectrometer != null)
                {
                    return Spectrometer.DeviceData;
                }
                return new List<string> { "Uncalibrated" };
            }
        }

        public int DeviceWavelength
        {
            get
            {
                if (Spectrometer != null)
                {
                    return Spectrometer.DeviceWavelength;
                }
                return 0;
            }
        }

        /// <summary>
        /// The device reports these capabilities as integers. Only the value 1 counts as present,
        /// and a missing device counts as absent, so a dual-stepper device with raster value 2
        /// reads false here.
        /// </summary>
        public bool DeviceRaster => (Spectrometer != null ? Spectrometer.DeviceRaster : 0) == 1;

        public bool DeviceMatching => (Spectrometer != null ? Spectrometer.DeviceMatching : 0) == 1;

        public bool DeviceEng
        {
            get
            {
                return (Spectrometer != null ? Spectrometer.DeviceEng : 0) == 1;
            }
        }

        /// <summary>
        /// Falls back to the range 0 to 1000 without a device.
        /// </summary>
        public List<int> DeviceRange
        {
            get
            {
                if (Spectrometer != null)
                {
                    return Spectrometer.DeviceRange;
                }
                return new List<int> { 0, 1000 };
            }
        }

        /// <summary>
        /// Without a device the list is {0, 1}. The setter ignores an empty list and does nothing
        /// while disconnected, so the device's list is only ever replaced by a non-empty one.
        /// </summary>
        public List<int> DeviceLaserpwrs
        {
            get
            {
                if (Spectrometer != null)
                {
                    return Spectrometer.DeviceLaserpwrs;
                }
                return new List<int> { 0, 1 };
            }
            set
            {
                if (value.Count <= 0 || Spectrometer == null)
                {
                    return;
                }
                Spectrometer.DeviceLaserpwrs = value;
            }
        }

        public bool DeviceJson => (Spectrometer != null ? Spectrometer.DeviceJson : 0) == 1;
        /// <summary>
        /// When this is true and LockParameters is false, StartAcquisition re-initiates the device
        /// before every pass instead of only the first.
        /// </summary>
        public bool DeviceLibrary => (Spectrometer != null ? Spectrometer.DeviceDeviceLibrary : 0) == 1;
        public bool EncryptedLibrary => (Spectrometer != null ? Spectrometer.DeviceEncryptedLibrary : 0) == 1;
        /// <summary>
        /// Set to 1 by StartAutoAcquisition.
        /// </summary>
        public int Averages { get; set; }

        /// <summary>
        /// Output of the last terminal method: either the device's response text or "\nERROR: "
        /// followed by the error code.
        /// </summary>
        public string TerminalExecutionResponse
        {
            get { return _terminalExecutionResponse; }
            set { _terminalExecutionResponse = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Must be assigned before any acquisition runs, since every loop calls ClearAllSeries and
        /// AddSeries on it.
        /// </summary>
        public DataCharts AcquisitionDataChart { get; set; }
        /// <summary>
        /// Set by ListDeviceLibraries after a listing. Cleared by ConnectDevice, and by
        /// DisconnectDevice when it is given a library view.
        /// </summary>
        public bool ListedLibrariesFlag { get; set; }

        /// <summary>
        /// When true, later passes of StartAcquisition keep the parameters from the first
        /// InitiateAcquisition, even on devices with a library.
        /// </summary>
        public bool LockParameters
        {
            get { return _lockParameters; }
            set
            {
                _lockParameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These hold the results of the optional processing tests in StartAcquisition, and each
        /// Apply flag enables one test per spectrum. The normal loop exit resets
        /// AcetonitrileBalance, TolueneResolution and DoubletResolution to 0 but keeps
        /// CyclohexaneFwhm.
        /// </summary>
        public double AcetonitrileBalance
        {
            get { return _acetonitrileBalance; }
            set { _acetonitrileBalance = value; OnPropertyChanged(); }
        }

        public bool ApplyAcetonitrileBalance
        {
            get { return _applyAcetonitrileBalance; }
            set { _applyAcetonitrileBalance = value; OnPropertyChanged(); }
        }

        public double TolueneResolution
        {
            get { return _tolueneResolution; }
            set { _tolueneResolution = value; OnPropertyChanged(); }
        }
        public double DoubletResolution
        {
            get { return _doubletResolution; }
            set { _doubletResolution = value; OnPropertyChanged(); }
        }
        public bool ApplyTolueneResolution
        {
            get { return _applyTolueneResolution; }
            set { _applyTolueneResolution = value; OnPropertyChanged(); }
        }

        public bool ApplyCyclohexaneFwhm
        {
            get { return _applyCyclohexaneFwhm; }
            set { _applyCyclohexaneFwhm = value; OnPropertyChanged(); }
        }

        public double CyclohexaneFwhm
        {
            get { return _cyclohexaneFwhm; }
            set { _cyclohexaneFwhm = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Refreshed on the device by UploadZalvodexLibrary through GetStjLibraryVersion; empty
        /// while no device is connected.
        /// </summary>
        public string StjLibraryVersion
        {
            get
            {
                if (Spectrometer != null)
                {
                    return Spectrometer.StjLibraryVersion;
                }
                return "";
            }
        }

        /// <summary>
        /// Method code passed to every InitiateAcquisition call in StartAcquisition. It is 0 by
        /// default and 1 after StartAutoAcquisition matches one specific model name.
        /// </summary>
        private int Method { get; set; }

        #endregion

        #region [ Device Methods ]

        /// <summary>
        /// Checks the interlock before the laser fires; an error means it is open. Callers wait on
        /// Result on the UI thread, so the device is asked on the thread pool.
        /// </summary>
        public Task<ERR> CheckLaserSafety()
        {
            // The lambda both awaits the device and sets SafetyInterlock on a pool thread, so the
            // property change for the interlock is raised from that thread.
            return Task.Run(async () =>
            {
                var err = await Spectrometer.InterlockStatus(new ERR(false));
                SafetyInterlock = err.IsAnError;
                return err;
            });
        }

        /// <summary>
        /// Runs a predefined terminal method with an empty send text and shows either the device's
        /// response or an error line. A FlatLineIntensity error is not shown as an error; the
        /// device's response text is shown instead.
        /// </summary>
        public async Task TerminalExecuteMethod(TerminalMethods enumMethod)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            var terminalSendText = "";
            err = await Spectrometer.TerminalExecuteMethod(err, terminalSendText, enumMethod);
            IsDeviceBusy = false;
            if (err.IsAnError && err.ErrorCode != ErrorCodeEnum.FlatLineIntensity)
            {
                TerminalExecutionResponse = "\nERROR: " + err.ErrorCode;
            }
            else
            {
                TerminalExecutionResponse = Spectrometer.TerminalExecutionResponse;
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Appends one protected group per Stj library entry to libraryVm. The incoming err is
        /// returned only when libraryVm is null; otherwise the device call starts from a fresh ERR
        /// and its result replaces err.
        /// </summary>
        private async Task<ERR> ListStjLibraries(ERR err, SpectrumViewModel libraryVm)
        {
            if (libraryVm == null)
            {
                return err;
            }
            err = await Spectrometer.ListStjLibraries(new ERR(false));
            if (!err.IsAnError && Spectrometer.StjLibraryList.Count != 0)
            {
                foreach (var t in Spectrometer.StjLibraryList)
                {
                    // An entry counts as enabled when it contains the "(E)" marker text with its
                    // trailing control character.
                    var tempEnabled = t.Contains("(E)\u0016")?true:false;
                    string tempName;
                    if (_rxValidate.RxSubstring(t, 0, 4, out tempName, true))
                    {
                        // Protected groups whose Description is not the Zalvodex marker are routed
                        // by EnableDisableLibrary to the Stj call.
                        var tempgroup = new SpectrumGroup(-1, tempName.TrimEnd(), "c 2014 A.I.S.T; c 2014 STJapan Inc", false) { Protected = true, Enabled = tempEnabled };
                        libraryVm.AddChild(tempgroup);
                    }
                }
            }
            CommandManager.InvalidateRequerySuggested();
            return err;
        }

        /// <summary>
        /// Appends unprotected groups with an empty Description for the user libraries, enabled
        /// ones first and then disabled ones. An exception is logged into err and err is still
        /// returned, so ListDeviceLibraries receives the error instead of a throw.
        /// </summary>
        private async Task<ERR> ListUserLibraries(ERR err, SpectrumViewModel libraryVm)
        {
            if (libraryVm == null)
            {
                return err;
            }
            try
            {
                err = await Spectrometer.ListUserLibraries(new ERR(false));
                if (!err.IsAnError && (Spectrometer.EnabledUserLibraryList.Count != 0 || Spectrometer.DisabledUserLibraryList.Count != 0))
                {
                    foreach (var t in Spectrometer.EnabledUserLibraryList)
                    {
                        string tempName;
                        if (_rxValidate.RxSubstring(t, 0, 1, out tempName, true))
                        {

                            var tempgroup = new SpectrumGroup(-1, tempName.TrimEnd(), "", false) { Enabled = true };
                            libraryVm.AddChild(tempgroup);
                        }
                    }
                    foreach (var t in Spectrometer.DisabledUserLibraryList)
                    {
                        string tempName;
                        if (_rxValidate.RxSubstring(t, 0, 1, out tempName, true))
                        {
                            var tempgroup = new SpectrumGroup(-1, tempName.TrimEnd(), "", false) { Enabled = false };
                            libraryVm.AddChild(tempgroup);
                        }
                    }
                }
                else
                {
                    // With nothing listed, or on a device error, only the button states are
                    // refreshed.
                    CommandManager.InvalidateRequerySuggested();
                }

            }
            catch (Exception e)
            {
                err.LogException(e);
            }
            return err;
        }

        /// <summary>
        /// Clears libraryVm.Groups and then adds a protected group per Zalvodex entry, with the
        /// same enabled marker and name extraction as the Stj list. Unlike the other two listings,
        /// it passes the incoming err to the device call.
        /// </summary>
        private async Task<ERR> ListZalvodexLibraries(ERR err, SpectrumViewModel libraryVm)
        {
            if (libraryVm == null)
            {
                return err;
            }
            libraryVm.Groups.Clear();
            err = await Spectrometer.ListZalvodexLibraries(err);
            if (!err.IsAnError && Spectrometer.ZalvodexLibraryList.Count != 0)
            {
                foreach (var t in Spectrometer.ZalvodexLibraryList)
                {
                    var tempEnabled = t.Contains("(E)\u0016") ? true : false;
                    string tempName;
                    if (_rxValidate.RxSubstring(t, 0, 4, out tempName, true))
                    {
                        // The Description set here is the marker EnableDisableLibrary uses to
                        // route toggles to the Zalvodex call.
                        var tempgroup = new SpectrumGroup(-1, tempName.TrimEnd(), "c 2015 TorraTra", false){Description = "torratra", Protected = true, Enabled = tempEnabled };
                        libraryVm.AddChild(tempgroup);
                    }
                }
            }
            CommandManager.InvalidateRequerySuggested();
            return err;
        }

        /// <summary>
        /// Command entry point. A parameter that is not a SpectrumViewModel becomes null, which
        /// each listing step treats as nothing to list.
        /// </summary>
        public void ListDeviceLibraries(object param)
        {
            var spectrumVm = param as SpectrumViewModel;
            ListDeviceLibraries(spectrumVm);
        }

        /// <summary>
        /// Rebuilds the device library tree in libraryVm from the three device lists while
        /// IsDeviceBusy is set. It is async void, so callers such as DeleteUserLibrary and
        /// UploadNewLibrary continue without waiting for the listing. With a null libraryVm each
        /// step returns the incoming ERR(false), so ListedLibrariesFlag ends true without any
        /// device call.
        /// </summary>
        public async void ListDeviceLibraries(SpectrumViewModel libraryVm)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            try
            {
                // The Zalvodex listing must run first. ListZalvodexLibraries clears
                // libraryVm.Groups, while the Stj and user listings only append, so moving it
                // later would erase what was listed before it.
                err = await ListZalvodexLibraries(err, libraryVm);
                err = await ListStjLibraries(err, libraryVm);
                err = await ListUserLibraries(err, libraryVm);
                // When libraryVm is set, ListStjLibraries and ListUserLibraries each start from a
                // fresh ERR and replace the incoming one. This flag therefore reflects the
                // user-library listing, not a failure in the Zalvodex step.
                ListedLibrariesFlag = !err.IsAnError;
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            finally
            {
                IsDeviceBusy = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Imports the device's saved data into the local library as a group named
        /// "Import_from_Instrument" and then offers to delete it from the device. DeleteUserLibrary
        /// maps that name to ".recent" on the device.
        /// </summary>
        public void DownloadDeviceSavedData(object param)
        {
            var libraryVm = param as SpectrumViewModel;
            if (libraryVm == null) return;
            var spectrumGroup = new SpectrumGroup(-1, "Import_from_Instrument", "N/A", true);
            DownLoadLibrarySpectra(libraryVm, spectrumGroup, true);
        }

        /// <summary>
        /// Copies each spectrum of one device user library into a new local group with the same
        /// name, while showing progress. Entries containing a space are skipped, and failed entries
        /// are collected for one summary dialog at the end. The group is added to localLibraryVm
        /// before the downloads and removed again if nothing arrives.
        /// </summary>
        public async void DownLoadLibrarySpectra(SpectrumViewModel localLibraryVm, SpectrumGroup spectrumGroup, bool deleteDialog)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            try
            {
                // Progress is shown before the null check, so an early return still passes through
                // finally, which hides the progress and clears the busy flag.
                ProgressValue = 0;
                ProgressVisible = true;
                if (localLibraryVm == null)
                {
                    return;
                }
                var localGroup = new SpectrumGroup(-1, "New_Group", "N/A", true) { GroupName = spectrumGroup.GroupName };
                var groupName = spectrumGroup.GroupName;
                var failedList = new List<string>();

                err = await Spectrometer.ListUserLibraryContents(err, groupName, spectrumGroup.Enabled);
                if (!err.IsAnError && Spectrometer.CurrentUserLibraryContents != null)
                {
                    // Each list entry is worth 100 / count percent, added once for every
                    // downloaded spectrum. With 4 entries that each return one spectrum, progress
                    // climbs to 25, 50, 75 and 100.
                    var increment = 100.0 / Spectrometer.CurrentUserLibraryContents.Count;
                    localLibraryVm.AddChild(localGroup);
                    foreach (var spectra in Spectrometer.CurrentUserLibraryContents)
                    {
                        // Entries containing a space are never requested from the device.
                        if (!spectra.Contains(" "))
                        {
                            err = await Spectrometer.DownloadUserSpectra(err, groupName, spectra, spectrumGroup.Enabled);
                            if (err.IsAnError || Spectrometer.LastDownloadedSpectraList == null)
                            {
                                failedList.Add(spectra);
                                // Clearing the error lets the next entry be tried with the same
                                // ERR; the failure is reported only in the summary dialog.
                                err.CleanError();
                            }
                            else
                            {
                                foreach (var item in Spectrometer.LastDownloadedSpectraList)
                                {                                 
                                        localGroup.AddChild(item);
                                        ProgressValue += increment;                                
                                }
                            }
                        }
                    }
                    // A group that received nothing is removed again, so no empty group is left in
                    // the local tree.
                    if (localGroup.Count <= 0)
                    {
                        localLibraryVm.RemoveChild(localGroup.Id);
                    }
                    else
                    {
                        // The Delete or Keep dialog appears only when the caller asked for it and
                        // at least one spectrum was imported.
                        if (deleteDialog)
                        {
                            var mySettings = new MetroDialogSettings() { AnimateShow = false, AffirmativeButtonText = "Delete", NegativeButtonText = "Keep" };
                            var deleteResult = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Delete Data", "Delete data saved on device?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                            if (deleteResult == MessageDialogResult.Affirmative)
                            {
                                // A throwaway SpectrumViewModel receives the relisting that
                                // DeleteUserLibrary starts. ListZalvodexLibraries clears the groups
                                // of the view model it is given, so the caller's local tree is
                                // left alone.
                                DeleteUserLibrary(localGroup, new SpectrumViewModel(false));
                            }
                        }
                    }
                }

                if (failedList.Count > 0)
                {
                    // Joins the names with a trailing separator: failures "a" and "b" produce "a,
                    // b, ".
                    var failures = failedList.Aggregate("", (current, fail) => current + (fail + ", "));
                    var mySettings = new MetroDialogSettings() { AnimateShow = false };
                    await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Download Failure",
                        "The following items failed to download: \n\n" + failures, MessageDialogStyle.Affirmative,
                        mySettings);
                }
            }
            catch (Exception e)
            {
                err.LogException(e);
            }
            finally
            {
                ProgressVisible = false;
                IsDeviceBusy = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public async void RenameDeviceLibrary(SpectrumGroup oldGroup, string newName)
        {
            await Task.Run(() =>
            {

            });
        }

        /// <summary>
        /// Sends raw text with the given timeout extension and returns the device's response text,
        /// or null when that text is empty.
        /// </summary>
        public async Task<String> TerminalSendText(string terminalSendText, float timeoutExtension)
        {
            IsDeviceBusy = true;
            await Spectrometer.SendGenericCommand(terminalSendText, timeoutExtension);
            IsDeviceBusy = false;
            return !string.IsNullOrEmpty(Spectrometer.TerminalResponse) ? Spectrometer.TerminalResponse : null;
        }

        /// <summary>
        /// Toggles the enabled state of a device library. Protected groups carrying the Zalvodex
        /// Description go to the Zalvodex call, other protected groups to the Stj call, and
        /// unprotected groups to the user call. Enabled changes locally only when the device
        /// reports no error.
        /// </summary>
        private async void EnableDisableLibrary(object param)
        {
            // A null or disabled group yields Enable, and only an enabled group yields Disable. A
            // null group then sends nothing but still sets and clears the busy flag.
            SpectrumGroup group = param as SpectrumGroup;
            EnableDisable toggle;
            if (group != null && group.Enabled)
            {
                toggle = EnableDisable.Disable;
            }
            else
            {
                toggle = EnableDisable.Enable;
            }
            IsDeviceBusy = true;
            var err = new ERR(false);
            if (group != null)
            {
                if (group.Protected)
                {
                    if (group.Description == "torratra")
                    {
                        err = await Spectrometer.EnableDisableZalvodexLibrary(err, toggle, group.GroupName);
                    }
                    else
                    {
                        err = await Spectrometer.EnableDisableStjLibrary(err, toggle, group.GroupName);
                    }
                }
                else
                {
                    err = await Spectrometer.EnableDisableUserLibrary(err, toggle, group.GroupName);
                }
                if (!err.IsAnError)
                {
                    // For example, an enabled group sends Disable and, if the device accepts it,
                    // ends with Enabled false; on an error, Enabled keeps its old value.
                    group.Enabled = toggle == EnableDisable.Disable ? false : true;
                }
            }
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Deletes the named library on the device, passing the group's Enabled state with the
        /// name, and then relists into libraryVm. A param that is not a SpectrumGroup does nothing.
        /// </summary>
        public async void DeleteUserLibrary(object param, SpectrumViewModel libraryVm)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            try
            {
                var overwriteGroup = param as SpectrumGroup;
                if (overwriteGroup != null)
                {
                    var overWriteName = overwriteGroup.GroupName;
                    // The import group's name maps back to the device library ".recent"; any other
                    // name is deleted as given.
                    if (overWriteName == "Import_from_Instrument")
                    {
                        overWriteName = ".recent";
                    }
                    err = await Spectrometer.DeleteLibrary(err, overWriteName, overwriteGroup.Enabled);
                    ListDeviceLibraries(libraryVm);
                }
            }

            catch (Exception e)
            {
                err.LogException(e);
            }
            finally
            {
                IsDeviceBusy = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Asks the device for its log files, passing no ERR, with the busy flag set around the
        /// call.
        /// </summary>
        private async void DownloadLogFiles(object param)
        {
            IsDeviceBusy = true;
            await Spectrometer.DownloadLogFiles(null);
            IsDeviceBusy = false;
        }

        /// <summary>
        /// Lets the user pick an access file and uploads it if a path was chosen. On success it
        /// relists the libraries into the command parameter.
        /// </summary>
        private async void UploadAccessFile(object param)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            err = await LocalRecordHandler.AccessFileDialog(err);
            if (!string.IsNullOrEmpty(LocalRecordHandler.AccessFilePath))
            {
                err = await Spectrometer.UploadAccessFile(err, LocalRecordHandler.AccessFilePath);
                if (!err.IsAnError)
                {
                    ListDeviceLibraries(param);
                }
            }
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Asks for confirmation before anything else, so declining returns without marking the
        /// device busy. After the update, the device object's own IsConnected decides whether this
        /// view model also shows the device as disconnected.
        /// </summary>
        private async void UpdateDeviceFirmware(object param)
        {
            var mySettings = new MetroDialogSettings() { AnimateShow = true, AffirmativeButtonText = "Update" };
            var result = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Update Device Firmware", "Are you sure you want to update the device firmware?", MessageDialogStyle.AffirmativeAndNegative, mySettings);

            if (result != MessageDialogResult.Affirmative)
            {
                return;
            }
            IsDeviceBusy = true;
            var err = new ERR(false);
            err = await Spectrometer.UpdateDeviceFirmware(err);
            //clean port in case we have to "disconnect" for reset
            if (!Spectrometer.IsConnected)
            {
                IsConnected = false;
            }
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Transfers the software, runs the firmware update and, when no error is reported, cleans
        /// the session. Unless a call throws, the library tree is then cleared and Spectrometer is
        /// detached and set to null whatever the result, so the user must connect again.
        /// </summary>
        public async void UpLoadFirmware(SpectrumViewModel libraryVm)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            try
            {
                err = await Spectrometer.SoftwareTransfer(err, true);
                err = await Spectrometer.UpdateDeviceFirmware(err);
                if (!err.IsAnError)
                {
                    await Spectrometer.CleanSession();
                    //device should be disconnected as it is reset after firmware
                }
                libraryVm.Groups.Clear();
                Spectrometer.UsbDisconnected -= Spectrometer_UsbDisconnected;
                Spectrometer = null;
            }
            catch (Exception e)
            {
                err.LogException(e);
            }
            finally
            {
                IsDeviceBusy = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Uploads a local group to the device as a user library. Protected groups and the
        /// "Recent_Acquisitions" group are refused. A device group with the same name opens a
        /// dialog: accepting deletes the device copy first, and declining cancels the whole upload.
        /// </summary>
        public async void UploadNewLibrary(SpectrumViewModel libraryVm, SpectrumViewModel localLibraryViewModel, SpectrumGroup spectrumGroup)
        {
            if (libraryVm == null)
            {
                return;
            }
            if (spectrumGroup.Protected || spectrumGroup.GroupName == "Recent_Acquisitions")
            {
                return;
            }
            var err = new ERR(false);
            var okayToUpload = true;
            if (libraryVm.Groups.Count > 0)
            {
                foreach (var group in libraryVm.Groups)
                {
                    if (group.GroupName != spectrumGroup.GroupName) continue;
                    var mySettings = new MetroDialogSettings() { AnimateShow = true, AffirmativeButtonText = "Delete and Upload" };
                    if (await DialogManager.ShowMessageAsync( Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, 
                        "Duplicate Library Entry Found", "Delete and Upload Duplicate Library Entry?\n(Option: Cancel and Rename Library)", 
                        MessageDialogStyle.AffirmativeAndNegative, mySettings) == MessageDialogResult.Affirmative)
                    {
                        await Spectrometer.DeleteLibrary(err, group.GroupName, group.Enabled);
                    }
                    else
                    {
                        okayToUpload = false;
                    }
                }
            }
            if (okayToUpload)
            {
                try
                {
                    IsDeviceBusy = true;
                    ProgressValue = 0;
                    ProgressVisible = true;
                    // Progress advances once per spectrum whether or not its upload succeeded; 8
                    // spectra add 12.5 each.
                    var increment = 100.0 / spectrumGroup.Spectra.Count;
                    foreach (var specItem in spectrumGroup.Spectra)
                    {
                        err = await Spectrometer.UploadUserLibrarySpectra(err, specItem, spectrumGroup.GroupName);
                        ProgressValue += increment;
                        //ignore Dups
                        if (err.IsAnError)
                        {
                            err.CleanError();
                        }
                    }
                    // Relists so the tree shows the new library; this call is not awaited.
                    ListDeviceLibraries(libraryVm);
                }
                catch (Exception e)
                {
                    err.LogException(e);
                }
                finally
                {
                    ProgressVisible = false;
                    IsDeviceBusy = false;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Uploads one encrypted library file picked in a dialog and then refreshes the Stj library
        /// version. Anything other than exactly one selected file, including a cancelled dialog,
        /// ends the command without a device call.
        /// </summary>
        public async void UploadZalvodexLibrary(object param)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);

            LocalRecordHandler.OpenEncryptedLibraryDialog(err);

            if (LocalRecordHandler.OpenFileList == null || LocalRecordHandler.OpenFileList.Count != 1)
            {
                IsDeviceBusy = false; CommandManager.InvalidateRequerySuggested();
                return;
            }
            var localFile = LocalRecordHandler.OpenFileList[0];
            err = await Spectrometer.UploadZalvodexLibrary(err, localFile);
            err = await Spectrometer.GetStjLibraryVersion(err);
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Uploads a firmware package file and then sets IsConnected false, whether or not the
        /// upload reported an error. Exceptions are logged through SystemLogger rather than through
        /// an ERR.
        /// </summary>
        private async void UploadFirmwarePackage(object param)
        {
            IsDeviceBusy = true;
            var err = new ERR(false);
            try
            {
                var filepath = LocalRecordHandler.OpenFirmwarePackageDialog();
                if (!string.IsNullOrEmpty(filepath))
                {
                    err = await Spectrometer.UpdateVybridFirmwareWithPackage(err, filepath);
                    IsConnected = false;
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "UploadFirmwarePackage", e);
            }
            finally
            {
                IsDeviceBusy = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Creates a new Spectrometer for the port string, hooks its USB disconnect event and
        /// connects. On success it fits the acquisition settings to the device; on a firmware
        /// mismatch it disconnects the port but keeps the object. The capability flags after that
        /// are set whatever the outcome, from the device object even after a failed connect, and
        /// DeviceConnectionEvent is raised last.
        /// </summary>
        public async void ConnectDevice(object param)
        {
            var theport = param as string;
            IsDeviceBusy = true;
            
            ListedLibrariesFlag = false;
            Spectrometer = new Spectrometer() { ComPort = theport };
            Spectrometer.UsbDisconnected += Spectrometer_UsbDisconnected;
            var err = await Spectrometer.Connect(_specializedDevicesSettings, IsVelvivel);
            // Two error codes get no failure dialog: data collection already on, and firmware out
            // of sync; the second is handled below.
            if (err.IsAnError && err.ErrorCode != ErrorCodeEnum.DisableDataCollectionAlreadyOn && err.ErrorCode != ErrorCodeEnum.FirmwareOutOfSync)
            {
                var mySettings = new MetroDialogSettings() { AnimateShow = false };
                await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,"Connection Failed", "Please Try Again", MessageDialogStyle.Affirmative, mySettings);
            }
            if (!err.IsAnError)
            {
                // Devices reporting more than six laser power entries start with matching off.
                if (Spectrometer.DeviceLaserpwrs.Count > 6)
                {
                    CurrentMatching = false;
                }
                // A device without raster support, reporting 0, falls back to RasterPower.Top.
                if (Spectrometer.DeviceRaster == 0)
                {
                    RasterPower = RasterPower.Top;
                }

                // With IsVelvivel set, the first laser power entry is removed and the level is
                // read from the "laserpwr" response: the single character seven places after
                // "Level" is parsed. If "Level" is at index 10, the character at index 17 is read,
                // and a non-digit leaves LaserPower unchanged.
                if (IsVelvivel)
                {
                    Spectrometer.DeviceLaserpwrs.RemoveAt(0);
                    OnNamedPropertyChanged("DeviceLaserpwrs");
                    await Spectrometer.SendGenericCommand("laserpwr", 0);
                    var index = Spectrometer.TerminalResponse;
                    if (!string.IsNullOrEmpty(index))
                    {
                        var indexValue = index.IndexOf("Level", StringComparison.Ordinal);
                        var level = index.Substring(indexValue + 7, 1);
                        int value;
                        if (int.TryParse(level, out value))
                        {
                            LaserPower = value;
                        }
                    }
                }
                else if (Spectrometer.DeviceLaserpwrs.Last() < LaserPower)
                {
                    // Otherwise LaserPower is lowered to the last entry when it is above it: with
                    // entries {0, 1, 2, 3}, a stored 5 becomes 3 and a stored 2 stays.
                    LaserPower = Spectrometer.DeviceLaserpwrs.Last();
                }
            }
            else if (err.ErrorCode == ErrorCodeEnum.FirmwareOutOfSync)
            {
                await Spectrometer.Disconnect(false);
                //Clean port to prepare for firmware update!
            }
            // Calibration is offered only for interface types 1 and 2, and never on profiler
            // devices.
            CalibrationEnabled = ((Spectrometer.DeviceInterfaceType == 1) ||
                                  (Spectrometer.DeviceInterfaceType == 2)) && !HasProfiler;
            // This method only clears FirmwareUpdateEnabled; it never sets it back to true.
            if (Spectrometer.DeviceProcessor == DeviceProcessors.Linux)
            {
                FirmwareUpdateEnabled = false; // old processor
            }
            DualStepperAvailable = Spectrometer.DeviceRaster == 2;
            IsConnected = !err.IsAnError;
            LaserArmed = !Spectrometer.LaserClass3B;
            LaserClass3B = Spectrometer.LaserClass3B;
            IsDeviceBusy = false;
            // Recomputed now that a device may be connected, so a pane stored as open opens once
            // acquisition is possible.
            AcquisitionPaneExpanded = _settings.AcquisitionSettings.AcquisitionPaneExpanded && CanStartAcquisition(new object());
            CommandManager.InvalidateRequerySuggested();
            DeviceConnectionEvent.Raise();
        }

        /// <summary>
        /// Passes this view model rather than a SpectrumViewModel, so DisconnectDevice leaves the
        /// library tree and ListedLibrariesFlag as they are. The user is then told to reconnect.
        /// </summary>
        public void Spectrometer_UsbDisconnected(object sender, EventArgs e)
        {
            DisconnectDevice(this);
            MetroMesssageBox.OkBoxInvoke("USB Disconnected", "You have disconnected the instrument. You will need to connect again when you plug it back in.");
        }

        /// <summary>
        /// If the device still answers a heartbeat, it is first put in a safe state (raster off at
        /// power 0, laser off) and then disconnected; a device that does not answer is simply
        /// dropped. Unless a call throws, Spectrometer ends null, and finally always clears
        /// IsConnected and raises DeviceConnectionEvent. Passing a SpectrumViewModel also clears
        /// its library groups.
        /// </summary>
        public async void DisconnectDevice(object param)
        {
            LaserClass3B = false;
            var spectrumVm = param as SpectrumViewModel;
            IsDeviceBusy = true;
            try
            {
                if (spectrumVm != null)
                {
                    spectrumVm.Groups.Clear();
                    ListedLibrariesFlag = false;
                }

                var err = await Spectrometer.HeartBeat();
                if (!err.IsAnError)
                {
                    err = await Spectrometer.InitiateAcquisition(err, 0, RasterPower.Off.ToString(), true, true, true, true, 1, 1, .2, 5);
                    err = await Spectrometer.LaserPowerOff(err);
                    await Spectrometer.Disconnect(true);
                   
                }

                if (Spectrometer != null)
                {
                    Spectrometer.UsbDisconnected -= Spectrometer_UsbDisconnected;
                }
                Spectrometer = null;
                AcquisitionPaneExpanded = _settings.AcquisitionSettings.AcquisitionPaneExpanded &&
                                          CanStartAcquisition(new object());
                // Raises a change with no name, so bindings to Model, SerialNumber and the other
                // computed device properties re-read them as empty.
                OnPropertyChanged();
            }
            catch (Exception e)
            {
                var err = new ERR(false);
                err.SetError(ErrorCodeEnum.ExceptionDisconnect, "Exception during disconnect.", "DisconnectDevice");
                err.LogError(e.Message);
            }
            finally
            {
                IsDeviceBusy = false;
                IsConnected = false;
                CommandManager.InvalidateRequerySuggested();
                DeviceConnectionEvent.Raise();
            }
        }

        /// <summary>
        /// Runs its work only once. The first call cancels the window close passed as
        /// CancelEventArgs so the async shutdown can finish; it then powers the raster and laser
        /// down, disconnects and disposes the device, and shuts the application down.
        /// </summary>
        public async void CloseApplication(object param)
        {
            // A later call returns here at once and leaves its CancelEventArgs untouched.
            if (_shutdown) return;
            _shutdown = true;
            var cancelEventArgs = param as CancelEventArgs;
            if (cancelEventArgs != null)
            {
                cancelEventArgs.Cancel = true;
            }
            IsDeviceBusy = true;
            
            try
            {
                if (Spectrometer != null)
                {
                    var err = new ERR(false);
                    // Same power-down order as DisconnectDevice but without a heartbeat check; any
                    // exception is logged and the application still shuts down.
                    err = await Spectrometer.InitiateAcquisition(err, 0, RasterPower.Off.ToString(), true, true, true, true, 1, 0, .2,5);
                    err = await Spectrometer.LaserPowerOff(err);
                    await Spectrometer.Disconnect(true);
                    Spectrometer.UsbDisconnected -= Spectrometer_UsbDisconnected;
                    Spectrometer.Dispose();
                }
                Spectrometer = null;
                OnPropertyChanged();
            }
            catch (Exception e)
            {
                var err = new ERR(false);
                err.SetError(ErrorCodeEnum.ExceptionDisconnect, "Exception during disconnect.", "CloseApplication");
                err.LogError(e.Message);
            }
            finally
            {
                IsDeviceBusy = false;
                IsConnected = false;
                CommandManager.InvalidateRequerySuggested();
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs the standard acquisition loop into the first group of the given SpectrumViewModel,
        /// adding a "Recent_Acquisitions" group if it has none. Each pass checks the interlock,
        /// decides whether to stop, initiates and acquires, then stores, processes, draws and
        /// auto-saves the spectrum. Single mode takes one spectrum and multi mode takes MultiCount
        /// spectra; continuous mode runs until ContinuousState is switched off, the interlock opens
        /// or an error occurs.
        /// </summary>
        public async void StartAcquisition(object param)
        {
            try
            {
                var spectrumVm = param as SpectrumViewModel;
                if (spectrumVm == null)
                {
                    return;
                }
                SpectrometerErrorVisibility = Visibility.Collapsed;
                SpectrometerErrorMessage = "";
                int acquisitionCount = 0;
                IsLaserFiring = true; //visual cue
                IsDeviceBusy = true;
                SafetyInterlock = false;
                if (spectrumVm.Groups.Count <= 0)
                {
                    spectrumVm.AddChild(new SpectrumGroup(-1, "Recent_Acquisitions", "N/A", true));
                }
                var loopCount = 0;
                // On processor code 4, auto integration or matching turns referencing,
                // calibration, baseline and auto integration all on before the loop starts.
                if (Spectrometer.DeviceProcessor == 4)
                {
                    if (AutoIntegration || CurrentMatching)
                    {
                        Referencing = true;
                        Calibrated = true;
                        Baselined = true;
                        AutoIntegration = true;
                    }
                }
                // singleSave is fixed at the start. The stop test below re-reads ContinuousState
                // and MultiMode on every pass, so switching them off during a run ends it at the
                // next pass.
                var singleSave = !ContinuousState && !MultiMode;
                while (true)
                {
                    AcquisitionCount = String.Format(CultureInfo.InvariantCulture, "[{0}]", acquisitionCount);

                    // Each pass starts out holding the flat line, so that is what remains if no
                    // spectrum is acquired.
                    SpectrumItem spectrumItem = _interlockFlatLine;
                    ERR err = new ERR(false);
                    //Check the Interlock
                    err = await Spectrometer.InterlockStatus(err);
                    SafetyInterlock = err.IsAnError;

                    // Stop test. In single mode, the pass after one spectrum was taken exits. In
                    // multi mode, the pass where loopCount reaches MultiCount exits: MultiCount 3
                    // acquires with loopCount 0, 1 and 2 and exits at 3. Continuous mode never
                    // increments loopCount, so only the first condition can end it.
                    if ((!ContinuousState && !MultiMode && acquisitionCount != 0) || (loopCount == MultiCount))//if not a loop of one
                    {
                        //cleanup and exit
                        err.CleanError();
                        // Exit sequence: re-initiate at power 0 with raster off, switch the raster
                        // off, and reset this run's test results. The interlock result was cleared
                        // just before, so these calls start from a clean ERR.
                        Spectrometer.ReferenceFirst = false;
                        Spectrometer.Continuous = false;
                        await Spectrometer.InitiateAcquisition(err, 0, RasterPower.Off.ToString(), Referencing, Calibrated, Baselined, AutoIntegration, 1, Method, IntegrationTime, 5);
                        await Spectrometer.RasterOff();
                        AcetonitrileBalance = 0;
                        TolueneResolution = 0;
                        DoubletResolution = 0;
                        break;
                    }

                    if (!err.IsAnError)
                    {
                        Spectrometer.Continuous = (ContinuousState || MultiMode);

                        // The device is initiated on the first pass, and on every pass for devices
                        // with a library unless LockParameters holds; other passes reuse the
                        // device's current setup.
                        if ((acquisitionCount == 0) || (!LockParameters && DeviceLibrary))
                        {
                            Spectrometer.ReferenceFirst = false;
                            err = await Spectrometer.InitiateAcquisition(err, LaserPower, RasterPower.ToString(), Referencing, Calibrated, Baselined, AutoIntegration, 1, Method, IntegrationTime, 5);

                        }
                        else if ((Spectrometer.DeviceProcessor == 2) && SpecialEngineering && ContinuousState && (acquisitionCount == 1)) // older processor
                        {
                            // This special-engineering path runs only on the second pass of a
                            // continuous run, and it initiates with referencing off.
                            Spectrometer.ReferenceFirst = true;
                            err = await Spectrometer.InitiateAcquisition(err, LaserPower, RasterPower.ToString(), false, Calibrated, Baselined, AutoIntegration, 1, Method, IntegrationTime, 5);
                        }
                        // Runs on every pass that passed the interlock check, with matching
                        // following CurrentMatching.
                        err = await Spectrometer.StartAcquisition(err, CurrentMatching);

                        if (!err.IsAnError)
                        {
                            spectrumItem = Spectrometer.LastStoredAcquisition;
                            if (spectrumItem == null)
                            {
                                err.SetError(ErrorCodeEnum.NullObject, "No Spectrum set.", "StartAcquisition");
                                SystemLogger.Fatal(_logger, "No Spectrum set.");
                            }
                        }
                    }

                    // A flat-line intensity error is treated the same as an open interlock.
                    if (err.ErrorCode == ErrorCodeEnum.FlatLineIntensity)
                    {
                        SafetyInterlock = true;
                    }

                    // With the interlock open, the flat line is drawn. Single and continuous runs
                    // stop here without the exit sequence. A multi run clears the error, sends an
                    // empty command and continues without counting the pass, so it retries until
                    // MultiCount spectra succeed.
                    if (SafetyInterlock)
                    {
                        SafetyInterlock = true;
                        AcquisitionDataChart.ClearAllSeries();
                        AcquisitionDataChart.AddSeries(_interlockFlatLine, XaxisTitles.Wavenumbers);
                        MaxAmplitude = 1;
                        if (!MultiMode)
                        {
                            break;
                        }
                        err.CleanError();
                        await Spectrometer.SendGenericCommand("", 0);
                    }
                    else if (!SafetyInterlock)
                    {

                        // Any other failure shows the error code and returns straight to finally,
                        // which skips the exit sequence.
                        if ((spectrumItem == null) || (err.IsAnError))
                        {
                            SpectrometerErrorVisibility = Visibility.Visible;
                            SpectrometerErrorMessage = err.ErrorCode.ToString();
                            return;
                        }

                        // Spectra go into the view model's first group, whichever group that is.
                        var spectrumParentGroup = spectrumVm.Groups[0];


                        var resultSpectrumItem = spectrumItem;

                        // With AddToRecentAcquisitions off, the spectrum is still processed, drawn
                        // and saved, but it is not added to the group.
                        if (AddToRecentAcquisitions && (!err.IsAnError)) //catch all for any error_
                        {
                            // An injected name is used for one spectrum and then cleared;
                            // otherwise the name comes from the group's child counter, as in
                            // "Spectrum_12".
                            if (string.IsNullOrEmpty(AcquisitionInjectedName))
                            {
                              resultSpectrumItem.Name = "Spectrum_" + spectrumParentGroup.ChildIdentifierCounter;
                              
                            }


                            else
                            {
                                resultSpectrumItem.Name = AcquisitionInjectedName;
                                AcquisitionInjectedName = string.Empty;
                            }
                            spectrumParentGroup.AddChild(resultSpectrumItem);
                        }
                        //Processing start
                        if (ApplyAcetonitrileBalance)
                        {
                            AcetonitrileBalance = SpectralConvert.AcetonitrileBalanceTest(resultSpectrumItem);

                        }

                        // Only the first value returned by the toluene test is kept.
                        if (ApplyTolueneResolution)
                        {
                            TolueneResolution = SpectralConvert.TolueneResolutionTest(resultSpectrumItem)[0];


                        }
                        if (ApplyCyclohexaneFwhm)
                        {
                            CyclohexaneFwhm = SpectralConvert.FwHmSpline(resultSpectrumItem);


                        }
                        // MaxAmplitude takes the spectrum's largest intensity before the spectrum
                        // is drawn.
                        MaxAmplitude = resultSpectrumItem.Intensities.Max();
                        AcquisitionDataChart.ClearAllSeries();
                        AcquisitionDataChart.AddSeries(resultSpectrumItem, XaxisTitles.Wavenumbers);
                            
                            // acquisitionCount counts drawn spectra, continuous passes included,
                            // and feeds both the stop test and the auto-save index.
                            acquisitionCount++;

                            //saving if on  

                            if (_settings.AutoSaveSettings.AutoSaveOn )
                            {
                                // A single acquisition saves under the persisted
                                // AcquisitionAutoSaveCount and then increments it, so 7 saves as 7
                                // and leaves 8. Continuous and multi runs number files by the
                                // run's own count starting at 1 and pass isFirstFile true for the
                                // first spectrum.
                                var isFirstFile = ((ContinuousState || MultiMode) && acquisitionCount == 1);
                                var fileCountOnDevice = singleSave ? AcquisitionAutoSaveCount : acquisitionCount;
                                if (singleSave)
                                {
                                    AcquisitionAutoSaveCount++;
                                }
                                await LocalRecordHandler.AutoSaveFile(err, resultSpectrumItem, _settings.AutoSaveSettings, fileCountOnDevice, isFirstFile, singleSave);
                            }

                            // Continuous passes are not counted toward MultiCount.
                            if (!ContinuousState)
                            {
                                loopCount++;
                            }
                    }

                    // The delay runs on a pool thread so the UI thread is not blocked; a
                    // MultiDelayTime of 1.5 sleeps 1500 ms.
                    if (MultiDelay)
                    {
                        await Task.Run(() => { Thread.Sleep((int) (MultiDelayTime * 1000)); });
                    }
                }
            }
            catch (ArgumentNullException)
            {
                // An ArgumentNullException ends the run and switches continuous mode off; other
                // exceptions are not caught here.
                ContinuousState = false;
            }
            finally
            {
                IsDeviceBusy = false;
                IsLaserFiring = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public async void StartProfilerAcquisition(object param)
        {
            try
            {
                //gather profiler exp settings
                ProfilerExperiment currentExp = _specializedDevicesSettings.ProfilerSettings.CurrentExperiment;
                // Runs the current profiler experiment into a new group named after it. The
                // profiler is switched on and homed, a reference spectrum is taken, each position
                // is acquired, and the last counted position triggers the result algorithm.
                // Nothing runs, and no shutdown calls are made, unless a SpectrumViewModel is
                // passed, an experiment is set and the device has a profiler.
                AbortButtonVisibility = Visibility.Visible;
                var err = new ERR(false);
                SpectrometerErrorVisibility = Visibility.Collapsed;
                SpectrometerErrorMessage = "";
                IsDeviceBusy = true;
                AbortProfilerAcquisition = false;
                var spectrumVm = param as SpectrumViewModel;
                var referenceSpectrumItem = new SpectrumItem();

                var group = new SpectrumGroup(-1, "New_Group", "N/A", true);
                // err was just created, so this test depends on the other three conditions only.
                if (!err.IsAnError && (spectrumVm != null) && currentExp != null && HasProfiler)
                {
                    group.GroupName = currentExp.Name;
                    spectrumVm.AddChild(group);
                    int loopCount = currentExp.Positions.Count;
                    err = await Spectrometer.ProfilerAcquisition.ProfilerOn(err);
                    err = await Spectrometer.ProfilerAcquisition.ProfilerGimbalHome(err);
                    err = await Spectrometer.ProfilerAcquisition.InitiateExperiment(err, currentExp.LaserPower, currentExp.Threshold, currentExp.Calibrated);
                    // The reference uses the static integration time at the first position's
                    // gimbal, and it is skipped when an abort was already requested.
                    if (!AbortProfilerAcquisition)
                    {
                        err = await Spectrometer.ProfilerAcquisition.InitiateProfilerSettings(err, currentExp.StaticIntegrationTime, false, currentExp.Positions[0].Gimbal, false, 1);
                        err = await Spectrometer.StartAcquisition(err, false);
                        referenceSpectrumItem = new SpectrumItem(Spectrometer.LastStoredAcquisition);
                        AcquisitionDataChart.ClearAllSeries();
                        AcquisitionDataChart.AddSeries(referenceSpectrumItem, XaxisTitles.Wavenumbers);
                    }
                    for (var i = 0; i < loopCount; i++)
                    {
                        // An abort ends the loop before this position is acquired: i is set to
                        // loopCount, and the following test breaks on it.
                        if (AbortProfilerAcquisition)
                        {
                            i = loopCount;
                        }
                        //exit loop
                        if ((i != 0) && (i == loopCount))
                        {
                            break; //just terminate
                        }
                        //two acqs happening here one locks parameters if reference is true
                        if (currentExp.AboveBelow)
                        {
                            // Above/below experiments use only two positions: index 0 after a
                            // BELOW prompt and index 1 after an ABOVE prompt, and later indices
                            // are skipped. In the advanced variant the first position needs no
                            // prompt and loopCount drops by one, so with 3 positions the result
                            // step runs after index 1.
                            if (i == 0)
                            {
                                if (currentExp.AdvancedAboveBelow)
                                {
                                    loopCount--;
                                    //go ahead initial acq done
                                }
                                else
                                {
                                    await MetroMesssageBox.OKBox("Position Spectrometer BELOW", "Please place spectrometer where the container is filled with sample and then press 'Ok'.");
                                }
                            }
                            else if (i == 1)
                            {
                                await MetroMesssageBox.OKBox("Position Spectrometer ABOVE", "Please place spectrometer where the container has no sample and then press 'Ok'.");
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // With ReferenceOnce, every position uses the static integration time and
                        // has the reference subtracted; otherwise each position uses its own time.
                        var integrationtimeToUse = currentExp.ReferenceOnce ? currentExp.StaticIntegrationTime : currentExp.Positions[i].IntegrationTime;
                        err = await Spectrometer.ProfilerAcquisition.InitiateProfilerSettings(err, integrationtimeToUse, false, 
                            currentExp.Positions[i].Gimbal, true, currentExp.Averages);
                        err = await Spectrometer.StartAcquisition(err, true);
                        var spectrum = new SpectrumItem(Spectrometer.LastStoredAcquisition);
                        if (!err.IsAnError && spectrum.Intensities.Any())
                        {
                            if (currentExp.ReferenceOnce)
                            {
                                // The subtraction runs on double lists and is converted back to
                                // floats; the reference intensities are kept on the spectrum as
                                // RefIntensities.
                                spectrum.Intensities = (List<float>)(SpectrumItem)SpectralConvert.Subtract((List<double>)spectrum, (List<double>)referenceSpectrumItem);
                                spectrum.RefIntensities = referenceSpectrumItem.Intensities;
                            }

                            // Names record the index and gimbal, for example
                            // "Position_2_Gimbal_45".
                            spectrum.Name = String.Format(CultureInfo.InvariantCulture, "Position_{0}_Gimbal_{1}", i,
                                currentExp.Positions[i].Gimbal);
                            group.AddChild(spectrum);
                            AcquisitionDataChart.ClearAllSeries();
                            AcquisitionDataChart.AddSeries(spectrum, XaxisTitles.Wavenumbers);

                            if (_settings.AutoSaveSettings.AutoSaveOn)
                            {
                                var firstFile = i == 0;
                                // Auto-save uses the position index as the file number, and index
                                // 0 is marked as the first file.
                                await LocalRecordHandler.AutoSaveFile(err, spectrum, _settings.AutoSaveSettings, i, firstFile, false);
                            }
                        }
                        else
                        {
                            // An error or an empty spectrum sets EmptySpectrum on err and stops
                            // the loop.
                            err.SetError(ErrorCodeEnum.EmptySpectrum, "","StartProfilerAcquisition");
                            break;
                        }
                        //start algorithim
                        var isCarron = false;
                        // On the last counted position the result spectrum is built. Without
                        // above/below, CarronAlgorithm runs over the whole group. In the advanced
                        // variant, the result is the first spectrum minus its first correlation
                        // when that correlation's name contains "plastic_", and otherwise the
                        // first spectrum itself. By default, SubtractionAtAboveMax takes
                        // Spectra[1] and Spectra[0].
                        if (i == (loopCount - 1))
                        {
                            SpectrumItem resultSpectrumItem = null;
                            if (!currentExp.AboveBelow)
                            {
                                resultSpectrumItem = ProfilerAlgorithms.CarronAlgorithm(group, true);
                                }
                            else if (currentExp.AdvancedAboveBelow)
                            {
                                //prototype correlate first then dothis
                                if (group.Spectra[0].Correlations.Any() && group.Spectra[0].Correlations[0].Name.Contains("plastic_"))
                                {
                                var blankSpectrum = (SpectrumItem)group.Spectra[0].Correlations[0].Intensities;
                                resultSpectrumItem = ProfilerAlgorithms.SubtractionAtAboveMax(blankSpectrum, group.Spectra[0], true);
                                }
                                else
                                {
                                    resultSpectrumItem = group.Spectra[0];
                                    isCarron = true;
                                }
                            }
                            //subtraction default
                            else
                            {
                                resultSpectrumItem = ProfilerAlgorithms.SubtractionAtAboveMax(group.Spectra[1], group.Spectra[0], true);
                            }
                            if (resultSpectrumItem != null && resultSpectrumItem.IntensitiesCount > 0)
                            {
                                // isCarron is set only when the first spectrum is reused
                                // unchanged; it then skips the wavenumber copy, the
                                // post-processing and the correlation.
                                if (!isCarron)
                                {
                                    resultSpectrumItem.FirstWavenumber = group.Spectra[0].FirstWavenumber;
                                }

                                    if (!isCarron)
                                    {
                                        await Task.Run(() =>
                                        {
                                            // Lifts the result so that every value is at least
                                            // 100: non-negative values gain 100 and negative ones
                                            // become 100, so 5 becomes 105 and -3 becomes 100.
                                            for (int index = 0; index < resultSpectrumItem.Intensities.Count; index++)
                                            {
                                                var r1 = resultSpectrumItem.Intensities[index];
                                                if (r1 >= 0)
                                                {
                                                    resultSpectrumItem.Intensities[index] += 100;
                                                }
                                                else
                                                {
                                                    resultSpectrumItem.Intensities[index] =  100;
                                                }
                                            }
                                            // Smoothing, baselining and the upload for correlation
                                            // run on a pool thread in that order, each working on
                                            // the result of the step before.
                                            double[] spectrumToConvert = (double[])resultSpectrumItem;
                                            double[] result = Smoothing.SavitzkyGolay(spectrumToConvert, 15, 15, 0, 3, resultSpectrumItem.Intensities.Count);
                                            resultSpectrumItem.CopyDoubles(result);

                                            var resultSpectrumList = SpectralMath.BaselineSpectrumItem(resultSpectrumItem, 115, 100);
                                            resultSpectrumItem.Intensities = DeepClone.CloneObject<List<float>>(resultSpectrumList);
                                            Spectrometer.ProfilerAcquisition.UploadSpectrumItemToCorrelate(resultSpectrumItem);
                                        });

                                        // The downloaded correlations are reparented to the result
                                        // before the result is added to the group and drawn.
                                        var corSpec = await Spectrometer.ProfilerAcquisition.CorrelateAndDownload();
                                        resultSpectrumItem.Correlations.Clear();
                                        if (corSpec.Correlations.Any())
                                        {
                                            foreach (var item in corSpec.Correlations)
                                            {
                                                item.Parent = resultSpectrumItem;
                                                resultSpectrumItem.Correlations.Add(item);
                                            }
                                        }
                                        resultSpectrumItem.FirstWavenumber = group.Spectra[0].FirstWavenumber;
                                        group.AddChild(resultSpectrumItem);
                                        AcquisitionDataChart.ClearAllSeries();
                                        AcquisitionDataChart.AddSeries(resultSpectrumItem, XaxisTitles.Wavenumbers);
                                    }
                                }
                            else
                            {
                                // A missing or empty result shows the current error code.
                                SpectrometerErrorMessage = err.ErrorCode.ToString();
                                SpectrometerErrorVisibility = Visibility.Visible;
                            }
                        }

                    }
                    // A run that added nothing removes its empty group and clears the chart.
                    if (group.Count <= 0)
                    {
                        spectrumVm.RemoveChild(group.Id);
                        AcquisitionDataChart.ClearAllSeries();
                    }
                    // The shutdown calls use their own ERR, so they run whatever the run's result.
                    // err keeps the run's error, and the ProfilerOff result is reported only when
                    // the run itself had none.
                    var shutdownErr = new ERR(false);
                    await Spectrometer.TerminateAcquisition(shutdownErr);
                    shutdownErr = await Spectrometer.ProfilerAcquisition.ProfilerOff(shutdownErr);
                    if (!err.IsAnError)
                    {
                        err = shutdownErr;
                    }
                }
                // Error display after the run: a flat-line intensity draws the interlock line, and
                // in multi mode it also clears the error and sends an empty command; other errors
                // show their code.
                if (err.IsAnError)
                {
                    if (err.ErrorCode == ErrorCodeEnum.FlatLineIntensity)
                    {
                        SafetyInterlock = true;
                        AcquisitionDataChart.ClearAllSeries();
                        AcquisitionDataChart.AddSeries(_interlockFlatLine, XaxisTitles.Wavenumbers);

                        if (MultiMode)
                        {
                            err.CleanError();
                            await Spectrometer.SendGenericCommand("", 0);
                        }
                    }
                    else
                    {
                        SpectrometerErrorMessage = err.ErrorCode.ToString();
                        SpectrometerErrorVisibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "StartProfilerAcquisition", e);
            }
            finally
            {
                AbortButtonVisibility = Visibility.Collapsed;
                AbortProfilerAcquisition = false;
                IsDeviceBusy = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Scans two steppers over a grid into a "Dual_Raster" group, taking one spectrum per point
        /// through StandardAcquisition, and then powers down. Stepper one drives the outer loop i
        /// and stepper two the inner loop j. Spin modes turn a stepper continuously instead of
        /// stepping it, and jump mode goes straight to the end positions.
        /// </summary>
        public async void StartDualStepperAcquisition(object param)
        {
            try
            {
                SpectrumViewModel spectrumVm = param as SpectrumViewModel;
                if (spectrumVm == null)
                {
                    return;
                }
                var group = new SpectrumGroup(-1, "New_Group", "N/A", true);
                group.GroupName = "Dual_Raster";
                spectrumVm.AddChild(group);
                var drSettings = _specializedDevicesSettings.DualStepperSettings;

                AbortButtonVisibility = Visibility.Visible;
                SpectrometerErrorVisibility = Visibility.Collapsed;
                SpectrometerErrorMessage = String.Empty;
                IsLaserFiring = true; //visual cue
                IsDeviceBusy = true;
                SafetyInterlock = false;
                var continuousFlag = false;
                // Grid size: stepping covers start to end inclusive, so start 3 and end 7 give 5
                // steps. Jump mode and stepper-one spin mode leave both counts at 1, and
                // stepper-two spin mode leaves only jSteps at 1.
                int iSteps = 1, jSteps = 1;
                if (!drSettings.JumpToMode && !drSettings.StepperOneSpinMode)
                {
                    iSteps += (drSettings.StepperOneEndPosition - drSettings.StepperOneStartPosition);
                    if (!drSettings.StepperTwoSpinMode)
                    {
                        jSteps += (drSettings.StepperTwoEndPosition - drSettings.StepperTwoStartPosition);
                    }
                }
                var acquisitionReturn = new ERR(false);
                var currentPosOne = 0;
                var currentPosTwo = 0;
                // i advances only at the bottom of the loop, and never in continuous mode. There,
                // continuousFlag stops all homing and stepping after the first outer pass, so the
                // run repeats acquisitions at the last positions until an error or abort sets i to
                // iSteps.
                for (int i = 0; i < iSteps;)
                {
                    //spin stepper one and don't increment position
                    if (drSettings.StepperOneSpinMode)
                    {
                        if (i == 0)
                        {
                            // A spinning stepper one starts StepperDuo once, on the first pass.
                            await Task.Run(() => { Spectrometer.DualStepperAcquisition.StepperDuo(true); });
                        }                      
                    }
                        //step stepper
                    else
                    {
                        // The first pass homes stepper one and moves it to its start position, or
                        // to its end position in jump mode. Later passes step it by one and track
                        // the position in currentPosOne.
                        if ((i == 0) && !continuousFlag)
                        {
                            await Task.Run(() =>
                            {
                                Spectrometer.DualStepperAcquisition.HomeStepper(0);

                                if (drSettings.JumpToMode)
                                {
                                    currentPosOne = drSettings.StepperOneEndPosition;                
                                }
                                else
                                {
                                    currentPosOne = drSettings.StepperOneStartPosition;
                                }
                                Spectrometer.DualStepperAcquisition.StepStepper(0, currentPosOne);
                            });                                      
                        }
                        else if(!continuousFlag)
                        {
                            await Task.Run(() => {
                                Spectrometer.DualStepperAcquisition.StepStepper(0, 1);
                                currentPosOne++;    

                            });                         
                        }
                    }
                    for (int j = 0; j < jSteps; j++)
                    {
                        //spin stepper two and don't increment position or home the stepper
                        if (drSettings.StepperTwoSpinMode)
                        {
                            // SpinStepper for stepper two is skipped when stepper one is in spin
                            // mode, where StepperDuo was started instead.
                            if ((i == 0) && (j == 0))
                            {
                                if (!drSettings.StepperOneSpinMode)
                                {
                                    await Task.Run(() => { Spectrometer.DualStepperAcquisition.SpinStepper(1, true); });
                                }
                            }                                                               
                           
                        }
                            //step stepper
                        else
                        {
                            // Stepper two is homed and positioned at the start of every inner
                            // loop, so each row scans again from its start position.
                            if ((j == 0) && (!continuousFlag))
                            {
                                await Task.Run(() =>
                                {
                                    Spectrometer.DualStepperAcquisition.HomeStepper(1);
                                    if (drSettings.JumpToMode)
                                    {
                                        currentPosTwo = drSettings.StepperTwoEndPosition;
                                    }
                                    else
                                    {
                                        currentPosTwo = drSettings.StepperTwoStartPosition;
                                    }
                                    Spectrometer.DualStepperAcquisition.StepStepper(1, currentPosTwo);
                                });                               
                            }
                            else if (!continuousFlag)
                            {
                                await Task.Run(() => {

                                    Spectrometer.DualStepperAcquisition.StepStepper(1, 1);
                                    currentPosTwo++; 
                                });                              
                            }
                        }                   
                        // The shown counter is the point index i * jSteps + j: with 5 columns, i =
                        // 2 and j = 3 show "[13]".
                        AcquisitionCount = String.Format(CultureInfo.InvariantCulture, "[{0}]", (i*jSteps)+j);
                        acquisitionReturn = await StandardAcquisition(acquisitionReturn, i, j, jSteps, currentPosOne, currentPosTwo, group);
                        // Any error or an abort ends both loops by pushing i and j to their
                        // limits.
                        if (acquisitionReturn.ErrorCode != ErrorCodeEnum.NoError || AbortProfilerAcquisition)
                        {
                            //terminate inner loop
                            i = iSteps;
                            j = jSteps;
                        }
                    }
                    if (!drSettings.ContinuousMode)
                    {
                        i++;
                    }
                    else
                    {
                        continuousFlag = true;
                    }                   
                }
                    // A flat-line error draws the interlock line; any other error clears the chart
                    // and shows its code.
                    if (acquisitionReturn.ErrorCode != ErrorCodeEnum.NoError)
                    {
                        if (acquisitionReturn.ErrorCode == ErrorCodeEnum.FlatLineIntensity)
                        {
                            SafetyInterlock = true;
                            AcquisitionDataChart.ClearAllSeries();
                            AcquisitionDataChart.AddSeries(_interlockFlatLine, XaxisTitles.Wavenumbers);
                            MaxAmplitude = 1;
                        }
                        else
                        {
                            AcquisitionDataChart.ClearAllSeries();
                            SpectrometerErrorVisibility = Visibility.Visible;
                            SpectrometerErrorMessage = acquisitionReturn.ErrorCode.ToString();
                        }
                    }
                // The power-down runs after the loop however it ended, and it passes a fresh ERR
                // rather than acquisitionReturn.
                Spectrometer.ReferenceFirst = false;
                Spectrometer.Continuous = false;
                await Spectrometer.InitiateAcquisition(new ERR(false), 0, RasterPower.Off.ToString(), true, true, false, false, 1, 0, drSettings.IntegrationTime, 5);
                Spectrometer.DualStepperAcquisition.RasterOff();
            }
            catch (ArgumentNullException)
            {
                return;
            }
            finally
            {
                AbortButtonVisibility = Visibility.Collapsed;
                AbortProfilerAcquisition = false;
                IsDeviceBusy = false;
                IsLaserFiring = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Takes one dual-stepper spectrum. It checks the interlock, initiates with the
        /// dual-stepper laser power and integration time and the raster off, and acquires. It then
        /// names, stores, draws and optionally auto-saves the spectrum. err flows through each call
        /// and is returned to the loop, which stops on any error.
        /// </summary>
        private async Task<ERR> StandardAcquisition(ERR err, int iStep, int jStep, int jSteps, int currentPosOne, int currentPosTwo, SpectrumGroup group)
        {
            //Check the Interlock
            err = await Spectrometer.InterlockStatus(err);
            if (!err.IsAnError)
            {
                var laserPwr = _specializedDevicesSettings.DualStepperSettings.LaserPower;

                err = await Spectrometer.InitiateAcquisition(err, laserPwr, RasterPower.Off.ToString(), true, true, false, false, 1, 0, _specializedDevicesSettings.DualStepperSettings.IntegrationTime, 20);
                err = await Spectrometer.StartAcquisition(err, false);
                if (!err.IsAnError)
                {
                    if (Spectrometer.LastStoredAcquisition == null)
                    {
                        err.SetError(ErrorCodeEnum.NullObject, "No Spectrum set.", "StandardAcquisition");
                        Torratra.Common.SystemLogger.Fatal(_logger, "No Spectrum set.");
                    }
                    else
                    {
                        var spectrum = Spectrometer.LastStoredAcquisition;

                        //file name
                        if (_specializedDevicesSettings.DualStepperSettings.StepperOneSpinMode)
                        {
                            // Names record the stepper positions, with "Spin" for a spinning
                            // stepper: stepper one at 4 with stepper two spinning gives
                            // "Stepper_x:4_y:Spin".
                            spectrum.Name = "Stepper_x:Spin_y:Spin";
                        }
                        else if (_specializedDevicesSettings.DualStepperSettings.StepperTwoSpinMode)
                        {
                            spectrum.Name = String.Format("Stepper_x:{0}_y:Spin", currentPosOne);
                        }
                        else
                        {
                            spectrum.Name = String.Format("Stepper_x:{0}_y:{1}", currentPosOne, currentPosTwo);
                        }

                        group.AddChild(spectrum);
                        AcquisitionDataChart.ClearAllSeries();
                        AcquisitionDataChart.AddSeries(spectrum, XaxisTitles.Wavenumbers);

                        if (_settings.AutoSaveSettings.AutoSaveOn)
                        {
                            // The file index is the grid point number. In jump mode or stepper-one
                            // spin mode the single-save flag is passed; otherwise isFirstFile is
                            // passed as true for every point.
                            var modeOn = (_specializedDevicesSettings.DualStepperSettings.JumpToMode || _specializedDevicesSettings.DualStepperSettings.StepperOneSpinMode);

                            await LocalRecordHandler.AutoSaveFile(err, (SpectrumItem)spectrum, _settings.AutoSaveSettings, (iStep * jSteps) + jStep, !modeOn, modeOn);
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Name for the next spectrum that StartAcquisition stores; one spectrum uses it and it is
        /// then reset to empty.
        /// </summary>
        public string AcquisitionInjectedName
        {
            get { return _acq; }
            set { _acq = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Presets a single, calibrated, baselined, referenced auto-integration acquisition with
        /// matching and the Bot raster, then runs StartAcquisition with the same parameter. The
        /// presets overwrite the user's settings and stay in place after the run.
        /// </summary>
        public void StartAutoAcquisition(object param)
        {
            if (!(param is SpectrumViewModel))
            {
                return;
            }
            // Method becomes 1 only for one exact model name and 0 otherwise, and that value stays
            // in effect for later manual acquisitions.
            Method = (Spectrometer.DeviceModelName == "Mira M-2") ? 1 : 0;

            CurrentAcquisitionType = "Auto Integration";
            ContinuousState = false;
            RasterPower = RasterPower.Bot;
            Baselined = true;
            Averages = 1;
            Calibrated = true;
            Referencing = true;
            AutoIntegration = true;
            AddToRecentAcquisitions = true;
            CurrentMatching = true;
            MultiMode = false;
            MultiDelay = false;
            StartAcquisition(param as SpectrumViewModel);
        }

        #endregion

        #region [Commanding]

        public RelayCommand<object> UploadFirmwarePackageCommand { get; private set; }
        /// <summary>
        /// Needs a connected device that is not busy, with no operation in progress here.
        /// </summary>
        private bool CanUploadFirmwarePackage(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> StartAcquisitionCommand { get; set; }
        /// <summary>
        /// Standard acquisition is blocked while dual-stepper mode is on, and
        /// CanStartDualStepperAcquisition requires that mode on, so only one of the two commands
        /// can be enabled at a time.
        /// </summary>
        private bool CanStartAcquisition(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            if (_specializedDevicesSettings.DualStepperSettings.DualStepperOn)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> StartAutoAcquisitionCommand { get; set; }
        private bool CanStartAutoAcquisition(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> ListDeviceLibrariesCommand { get; set; }
        private bool CanListDeviceLibraries(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> ConnectDeviceCommand { get; set; }
        /// <summary>
        /// Needs a port string and no operation in progress. It is allowed when no device object
        /// exists yet, or when one exists that is neither connected nor busy, as after a failed
        /// connect.
        /// </summary>
        private bool CanConnectDevice(object o)
        {
            if (IsDeviceBusy)
            {
                return false;
            }
            if (o as string == null)
            {
                return false;
            }
            if (Spectrometer == null)
            {
                return true;
            }
            return !Spectrometer.IsConnected && !Spectrometer.IsBusy;
        }

        public RelayCommand<object> DisconnectDeviceCommand { get; set; }
        /// <summary>
        /// Checks only the device's own busy state, not IsDeviceBusy, so disconnect can be enabled
        /// while this view model is in the middle of an operation.
        /// </summary>
        private bool CanDisconnectDevice(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            return Spectrometer.IsConnected && !Spectrometer.IsBusy;
        }

        public RelayCommand<object> CloseApplicationCommand { get; set; }

        public RelayCommand<object> UpdateDeviceFirmwareCommand { get; set; }
        private bool CanUpdateDeviceFirmware(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> EnableDisableLibraryCommand { get; set; }
        /// <summary>
        /// Library toggles are refused for the "Saved_On_Device" group and for local groups.
        /// </summary>
        private bool CanEnableDisableLibrary(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            SpectrumGroup group = o as SpectrumGroup;
            if (group == null)
            {
                return false;
            }
            if (group.GroupName == "Saved_On_Device")
            {
                return false;
            }
            if (group.Local)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> UploadAccessFileCommand { get; set; }
        private bool CanUploadAccessFile(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> UploadZalvodexLibraryCommand { get; set; }
        private bool CanUploadZalvodexLibrary(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> DownloadLogFilesCommand { get; set; }
        private bool CanDownloadLogFiles(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy;
        }

        public RelayCommand<object> DownloadDeviceSavedDataCommand { get; set; }

        public RelayCommand<object> StartProfilerAcquisitionCommand { get; set; }

        /// <summary>
        /// Profiler runs also need ProfilerSettings.IsOn.
        /// </summary>
        private bool CanStartProfilerAcquisition(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy && _specializedDevicesSettings.ProfilerSettings.IsOn;
        }

        public RelayCommand<object> StartDualStepperAcquisitionCommand { get; set; }
        private bool CanStartDualStepperAcquisition(object o)
        {
            if (Spectrometer == null)
            {
                return false;
            }
            if (!Spectrometer.IsConnected)
            {
                return false;
            }
            return !Spectrometer.IsBusy && !IsDeviceBusy && _specializedDevicesSettings.DualStepperSettings.DualStepperOn;
        }
        #endregion

        #region [ OnProperty Changed ]

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument, propertyName stays null because no caller-name attribute
        /// fills it in. WPF bindings treat a null name as a change to every property of this
        /// object, so each setter that calls it refreshes all bindings, including the computed
        /// device properties.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises a change for one named property; the mode setters use it to report the other mode
        /// they switched off.
        /// </summary>
        protected virtual void OnNamedPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
