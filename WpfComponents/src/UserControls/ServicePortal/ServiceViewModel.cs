/*
 * Drives a service screen for a connected spectrometer: it shows device details, supply and
 * temperature gauges, interlock state and calibration checks, and runs service actions on the
 * device. The constructor binds each command to a handler, and most commands are enabled only
 * while a device is present or connected and IsDeviceBusy is false. Initialize must run first: it
 * takes the controller from SpectrometerController.Current and fills the nested BasicParameters,
 * Gauges and SmartTip state that the view binds to. Handlers run blocking device calls through
 * Task.Run, raise IsDeviceBusy around many of them and then call
 * CommandManager.InvalidateRequerySuggested so button states are checked again. CalibrationDebug
 * runs a fixed series of acquisitions, writes them with two text reports to a temporary folder,
 * zips that folder's files to the desktop and deletes the temporary copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Helpers;
using Torratra.Instruments.Controller;
using Torratra.DataTypes;
using Torratra.Instruments.Connections;
using Torratra.Instruments.Devices;
using System.Text;
using Torratra.Records;

namespace WpfComponents.UserControls.ServicePortal
{
    /// <summary>
    /// Holds two device references. _spectrometer comes from the constructor and is used for
    /// connection state, acquisitions and the serial number in event records. _device is read from
    /// SpectrometerController.Current in Initialize, and most handlers send their commands through
    /// it.
    /// </summary>
    public class ServiceViewModel : ViewModelBase
    {
        #region Member Variables
        /// <summary>
        /// Stays null until Initialize runs. Most handlers call it without a null check, so they
        /// depend on Initialize having found a controller first.
        /// </summary>
        private SpectrometerController _device;
        /// <summary>
        /// When this is non-null, its IsConnected value alone decides whether CanSendCommand
        /// reports a device. It also supplies the acquisitions in CalibrationDebug and the serial
        /// number written to event records.
        /// </summary>
        private Spectrometer _spectrometer;

        /// <summary>
        /// Writes each stored acquisition in CalibrationDebug to an .rmn file in the temporary
        /// folder.
        /// </summary>
        private RecordHandler _fileHandler;

        /// <summary>
        /// Called by ExitServicePortalCommand with the command parameter. That command has no
        /// CanExecute predicate, so it stays enabled while the device is busy or disconnected.
        /// </summary>
        private Action<object> _exit;

        /// <summary>
        /// Receives one DbEvents record after each Y calibration tune or store attempt. The bool it
        /// returns is never read here.
        /// </summary>
        private Func<DbEvents, bool> _eventLog;

        /// <summary>
        /// Set once by the constructor and used only as the user in event records. It is separate
        /// from the public UserName field, which decides IsVelvivelService.
        /// </summary>
        private string _userName;

        private bool _isDeviceBusy;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the Calibration, InstrumentParameters and InstrumentGauges objects before the
        /// view can bind, so bindings never see null. Three command groups differ from the rest:
        /// the exit command has no CanExecute predicate, ChangeSerial is gated by CanChangeSerial,
        /// and the three Y calibration commands have no predicate at all. The Y calibration
        /// handlers therefore check _device themselves. The constructor does not set the public
        /// UserName field.
        /// </summary>
        public ServiceViewModel(Action<object> exit, Spectrometer spectrometer, Func<DbEvents, bool> eventLog, string userName)
        {
            _exit = exit;
            _spectrometer = spectrometer;
            _eventLog = eventLog;
            _userName = userName;
            Calibration = new CalibrationPeaks();
            InstrumentParameters = new BasicParameters();
            InstrumentGauges = new Gauges();
            IsDeviceBusy = false;

            _fileHandler = new RecordHandler();

            // Exit simply forwards to the caller's action.
            ExitServicePortalCommand = new RelayCommand<object>(_exit);

            VerifyBasicParametersCommand = new RelayCommand<object>(VerifyBasicParameters, CanSendCommand);
            CalibrateScreenCommand = new RelayCommand<object>(CalibrateScreen, CanSendCommand);
            FactoryResetCommand = new RelayCommand<object>(FactoryReset, CanSendCommand);

            CheckInterlockStatusCommand = new RelayCommand<object>(CheckInterlockStatus, CanSendCommand);
            VerifyCalibrationCommand = new RelayCommand<object>(VerifyCalibration, CanSendCommand);
            CalibrationDebugCommand = new RelayCommand<object>(CalibrationDebug, CanSendCommand);

            ChangeLaserClassCommand = new RelayCommand<object>(ChangeLaserClass, CanSendCommand);

            QCReportCommand = new RelayCommand<object>(QCReport, CanSendCommand);

            // CanChangeSerial adds a serial number rule on top of CanSendCommand.
            ChangeSerialCommand = new RelayCommand<object>(ChangeSerial, CanChangeSerial);

            ReadBarcodeCommand = new RelayCommand<object>(ReadBarcode, CanSendCommand);

            UploadFactorySettingsCommand = new RelayCommand<object>(UploadFactorySettings, CanSendCommand);

            // Without a CanExecute predicate these three stay enabled while busy or disconnected.
            // Their handlers return early when _device is null.
            YCalTuneCommand = new RelayCommand<object>(TuneYcal);
            YCalStoreCommand = new RelayCommand<object>(YCalStore);
            CheckYcalRatiosCommand = new RelayCommand<object>(CheckYCalRatios);

            // Makes sure the diagnostics folder exists each time a view model is built.
            // DataLocations.Load() is evaluated separately for the check and for the create.
            if (Directory.Exists(DataLocations.Load().Diagnostics) == false)
            {
                Directory.CreateDirectory(DataLocations.Load().Diagnostics);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; it returns to them at the first await
        /// while the interlock read is still running. When a controller is present, device must be
        /// non-null because Configure reads it directly. A null voltages value leaves the gauges as
        /// they were. With no controller nothing is configured, and only the command requery
        /// happens.
        /// </summary>
        public async void Initialize(DeviceInformation device, DeviceVoltages voltages)
        {
            _device = SpectrometerController.Current;
            

            if (_device != null)
            {
                InstrumentParameters.Configure(device);
                if (voltages != null)
                {
                    // The model string is mapped to a SpectrometerType, and that type decides
                    // which gauges Configure makes visible.
                    InstrumentGauges.Configure(voltages, device.Model.GetSpectrometerType());
                }
                
                // Starting value only. It is replaced by CheckInterlock's result once the
                // background call returns.
                var status = new StringResponse(new ERR(), "Unknown");
                // The device call runs on the thread pool. Because await resumes on the captured
                // WPF context, the property updates after it happen on the UI thread.
                await Task.Run(() => status = _device.CheckInterlock());

                InstrumentParameters.SetInterlockStatus(status);

                SmartTip = _device.GetSmartTip();
            }
            // Command availability depends on _device and IsDeviceBusy, and neither raises a UI
            // input event when it changes. Forcing a requery makes the buttons reflect the new
            // state.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command property is assigned once in the constructor. The setters that stay public
        /// do not raise a change notification, so replacing a command later would not reach an
        /// existing binding.
        /// </summary>
        public RelayCommand<object> ExitServicePortalCommand { get; private set; }
        public RelayCommand<object> VerifyBasicParametersCommand { get; private set; }
        public RelayCommand<object> CalibrateScreenCommand { get; set; }
        public RelayCommand<object> FactoryResetCommand { get; set; }
        public RelayCommand<object> CheckYcalRatiosCommand { get; set; }
        public RelayCommand<object> QCReportCommand { get; private set; }
        public RelayCommand<object> CheckInterlockStatusCommand { get; private set; }
        public RelayCommand<object> ChangeLaserClassCommand { get; private set; }
        public RelayCommand<object> ChangeSerialCommand { get; private set; }
        public RelayCommand<object> YCalTuneCommand { get; private set; }
        public RelayCommand<object> YCalStoreCommand { get; private set; }
        public RelayCommand<object> ReadBarcodeCommand { get; private set; }
        public RelayCommand<object> VerifyCalibrationCommand {get; private set; }
        public RelayCommand<object> CalibrationDebugCommand { get; private set; }
        public RelayCommand<object> UploadFactorySettingsCommand { get; private set; }

        /// <summary>
        /// CanSendCommand reads this flag. After changing it, handlers call
        /// CommandManager.InvalidateRequerySuggested so the command states are evaluated again.
        /// </summary>
        public bool IsDeviceBusy
        {
            get { return _isDeviceBusy; }
            set
            {
                _isDeviceBusy = value;
                OnPropertyChanged("IsDeviceBusy");
            }
        }

        /// <summary>
        /// Returns null when no controller was captured by Initialize. Otherwise it runs
        /// LoadInformation on the thread pool and hands back its result.
        /// </summary>
        private async Task<DeviceInformation> LoadDeviceInfo()
        {
            DeviceInformation device = null;
            if (_device != null)
            {
                await Task.Run(() => { device = _device.LoadInformation();});
            }

            return device;
        }

        /// <summary>
        /// Same pattern as LoadDeviceInfo, for the voltage readings: null without a controller,
        /// otherwise the LoadVoltages result from the thread pool.
        /// </summary>
        private async Task<DeviceVoltages> LoadDeviceVoltage()
        {
            DeviceVoltages device = null;
            if (_device != null)
            {
                await Task.Run(() => { device = _device.LoadVoltages(); });
            }

            return device;
        }

        public CalibrationPeaks Calibration { get; set; }

        /// <summary>
        /// Filled by ReadBarcode with the device's response text.
        /// </summary>
        public string Barcode
        {
            get { return _barcode; }
            set
            {
                _barcode = value;
                OnPropertyChanged("Barcode");
            }
        }

        public BasicParameters InstrumentParameters { get; set; }

        /// <summary>
        /// Refreshed from _device.GetSmartTip() by Initialize, VerifyBasicParameters and
        /// CheckInterlockStatus.
        /// </summary>
        public SmartTip SmartTip
        {
            get { return _smartTip; }
            set
            {
                _smartTip = value;
                OnPropertyChanged("SmartTip");
            }
        }

        /// <summary>
        /// Set by CheckYCalRatios to the device's ratio text, with a factory-set verdict in front
        /// of it.
        /// </summary>
        public string YCalRatiosString
        {
            get { return _yCalRatiosString; }
            set
            {
                _yCalRatiosString = value;
                OnPropertyChanged("YCalRatiosString");
            }
        }

        /// <summary>
        /// Compares the upper-cased public UserName field with a fixed name. UserName starts empty
        /// and the constructor never assigns it, so this stays false until a caller sets the field.
        /// It is read each time it is called and raises no change notification.
        /// </summary>
        public bool IsVelvivelService
        {
            get { return UserName.ToUpper() == "VELVIVELSERVICE"; }
        }

        /// <summary>
        /// The report label follows the same user check: "QC Report" for that user and "Settings
        /// Report" for everyone else.
        /// </summary>
        public string QcReportName
        {
            get
            {
                if (IsVelvivelService)
                {
                    return "QC Report";
                }
                return "Settings Report";
            }
        }

        public Gauges InstrumentGauges { get; set; }

        #endregion

        /// <summary>
        /// A public field rather than a property, so a binding would not see later changes.
        /// </summary>
        public string UserName = string.Empty;
        private SmartTip _smartTip;
        private string _barcode;

        #region Command Handlers
        /// <summary>
        /// When a _spectrometer was supplied, its IsConnected replaces the controller check
        /// entirely. For example, with Current set but IsConnected false the result is false, and
        /// with Current null but IsConnected true it is true while not busy. Without a
        /// _spectrometer, the result depends only on SpectrometerController.Current being non-null.
        /// </summary>
        private bool CanSendCommand(object o)
        {
            var hasDevice = SpectrometerController.Current != null;
            if (_spectrometer != null)
            {
                hasDevice = _spectrometer.IsConnected;
            }
            return hasDevice && IsDeviceBusy == false;
        }

        /// <summary>
        /// Reloads device information and voltages and passes them to Initialize, which also reads
        /// the interlock and the smart tip. Initialize returns at its first await, so the second
        /// interlock read here starts without waiting for the first one. This handler never sets
        /// IsDeviceBusy.
        /// </summary>
        private async void VerifyBasicParameters(object param)
        {
            var device = await LoadDeviceInfo();
            var voltages = await LoadDeviceVoltage();
            Initialize(device, voltages);
            var status = new StringResponse(new ERR(), "Unknown");
            await Task.Run(() => status = _device.CheckInterlock());

            InstrumentParameters.SetInterlockStatus(status);

            SmartTip = _device.GetSmartTip();
            CommandManager.InvalidateRequerySuggested();
        }
        
        /// <summary>
        /// IsDeviceBusy is raised before the background interlock read, which disables the other
        /// gated commands until the results are shown.
        /// </summary>
        private async void CheckInterlockStatus(object param)
        {
            IsDeviceBusy = true;
            var status = new StringResponse(new ERR(), "Unknown");
            await Task.Run(() => status = _device.CheckInterlock());

            InstrumentParameters.SetInterlockStatus(status);

            SmartTip = _device.GetSmartTip();
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        private string _yCalRatiosString;
        

        /// <summary>
        /// The command parameter must be a boxed int, otherwise the cast throws. The value picks
        /// the class to send: 0 sends 1 and 1 sends 3. Any other value skips the prompt and only
        /// clears the busy flag. For example, parameter 1 shows "Change the Laser Class of this
        /// device to 3." and, if confirmed, sends 3.
        /// </summary>
        private async void ChangeLaserClass(object param)
        {
            IsDeviceBusy = true;
            var user = (int)param;
            if (user >= 0 && user < 2)
            {
                int classToSend;
                switch (user)
                {
                    case 0:
                        classToSend = 1;
                        break;
                    case 1:
                        classToSend = 3;
                        break;
                    // The range check above excludes this branch. It exists so classToSend is
                    // definitely assigned for the compiler.
                    default:
                        classToSend = 0;
                        break;
                }
                
                var result = await MetroMesssageBox.YesNoBox("Change Device Laser Class", "Change the Laser Class of this device to " + classToSend + ".");
                
                if (result)
                {
                    bool status = false;
                    IsDeviceBusy = true;
                    // The interlock is read on the thread pool, and the result is reduced to
                    // whether the response contains UNSAFE.
                    await Task.Run(() => status = _device.CheckInterlock().Response.ToUpper().Contains("UNSAFE"));
                    IsDeviceBusy = false;
                    // SetLaserClass runs on the UI thread after the busy flag has already been
                    // cleared. Information and voltages are then reloaded so the Class field shows
                    // the new value.
                    _device.SetLaserClass(classToSend);
                    var device = await LoadDeviceInfo();
                    var voltages = await LoadDeviceVoltage();
                    Initialize(device, voltages);
                }
            }
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The result goes to Calibration.Configure even when it is null. Configure treats null, or
        /// any peak count other than nine, as a failed validation.
        /// </summary>
        private async void VerifyCalibration(object param)
        {
            IsDeviceBusy = true;
            CalibrationInformation validation = null;
            await Task.Run(() => validation = _device.VerifyCalibration());
            Calibration.Configure(validation);
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Runs only after the user confirms the calibration standard is in place. It reads the
        /// interlock, then gathers the QC report, the calibration validation, the laser power level
        /// and the integration time in one background task. It then takes fourteen acquisitions in
        /// a fixed order. Each stored spectrum is written to a temporary .rmn file, and the two
        /// text reports are added. Everything is zipped to the desktop and the temporary files are
        /// deleted. IsDeviceBusy is cleared at the end whether or not the user confirmed.
        /// </summary>
        private async void CalibrationDebug(object param)
        {

            // One ERR value is passed into, and reassigned from, every acquisition call, and
            // missing spectra record SpectrumEmpty on it. Its message is shown only in the final
            // else branch.
            var err = new ERR();
            var result = await MetroMesssageBox.ContinueCancelBox("Dump debug calibration", "Insert the Calibration Standard...");
            if (result)
            {
                IsDeviceBusy = true;
                // Treated as open until the background read replaces it. The acquisition series
                // runs only when the response does not contain UNSAFE.
                var interlock = true;
                string directory = DataLocations.Load().CommonData;
                // Files are collected under a Temp folder in the common data location before
                // zipping. CreateDirectory does nothing if the folder already exists.
                string tempDirectory = Path.Combine(directory, @"Temp");

                Directory.CreateDirectory(tempDirectory);
                string report = string.Empty;
                await Task.Run(() => interlock = _device.CheckInterlock().Response.ToUpper().Contains("UNSAFE"));
                StringResponse calValidate = null;
                int laserPwr = 0;
                double standardIntegration = 0.0;

                // Gets the full path of every file written, in order, and is used both as the zip
                // input and as the delete list.
                var files = new List<string>();
                if ((_device != null) && (!interlock))
                {
                    // The transfer message mode is turned on for the whole series and turned off
                    // again after either branch.
                    _device.SetTransferMessage(true);
                    // These four reads share one background task. laserPwr and standardIntegration
                    // set the power and duration of most of the acquisitions that follow, and
                    // report and calValidate are written out at the end.
                    await Task.Run(() =>
                    {
                        report = _device.BuildQCReport(!IsVelvivelService);
                        calValidate = _device.CalValidate();
                        laserPwr = _device.GetLaserPwrLevels();
                        standardIntegration = _device.GetIntTime();
                    });

                    //Standard integration time
                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", false, true, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    string fileName;
                    // When no spectrum was stored, SpectrumEmpty is set on err and no file is
                    // added, but the series still goes on to the next step.
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        // Model and serial come from the last Configure. For example, model "A"
                        // with serial "123" gives
                        // "Spectra_Cal_StandardIntTime_RefOff_A_(123).rmn".
                        fileName = string.Format("Spectra_Cal_StandardIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        // The acquisition's stored name is the file name without its .rmn
                        // extension.
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    // Same settings as the first step except the fourth boolean after "On", which
                    // is now true. The file name marks this as the automatic integration time
                    // variant.
                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", false, true, false, true, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Cal_AutoIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //Auto integration time reflector offset
                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", true, true, false, true, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Cal_AutoIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", true, true, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Cal_StandardIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }


                    //Standard integration time offset references
                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", false, false, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_StandardIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //Auto integration time offset references
                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", false, false, false, true, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_AutoIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    } 

                    // The first boolean after "On" is true here, and the file name marks the
                    // reference as on.
                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", true, false, false, true, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_AutoIntTime_ReffOn_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", true, false, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_StandardIntTime_RefOn_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    err = await _spectrometer.InitiateAcquisition(err, laserPwr, "On", false, false, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_StandardIntTime_RefOff_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //Standard integration time laser power off
                    err = await _spectrometer.InitiateAcquisition(err, 0, "On", false, true, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Cal_StandardIntTime_NoLaserPwr_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //Standard integration time laser power off
                    err = await _spectrometer.InitiateAcquisition(err, 0, "On", false, false, false, false, 1, 0, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_StandardIntTime_NoLaserPwr_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //5s integration time laser power off
                    err = await _spectrometer.InitiateAcquisition(err, 0, "On", false, true, false, false, 1, 0, 5.0, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Cal_5sIntTime_NoLaserPwr_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //5s integration time laser power off
                    err = await _spectrometer.InitiateAcquisition(err, 0, "On", false, false, false, false, 1, 0, 5.0, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_Eng_5sIntTime_NoLaserPwr_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    //Auto method offset default
                    err = await _spectrometer.InitiateAcquisition(err, 0, "On", true, true, true, true, 1, 1, standardIntegration, 5.0, false);
                    err = await _spectrometer.StartAcquisition(err);
                    if (_spectrometer.LastStoredAcquisition != null)
                    {
                        fileName = string.Format("Spectra_AutoRoutine_Method_{0}_({1}).rmn", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                        _spectrometer.LastStoredAcquisition.Name = fileName.Replace(".rmn", "");
                        await _fileHandler.RmnFileSave(err, Path.Combine(tempDirectory, fileName), _spectrometer.LastStoredAcquisition);
                        files.Add(Path.Combine(tempDirectory, fileName));
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.SpectrumEmpty, CallStack.NS(), CallStack.MN(), CallStack.FPath(), CallStack.LN());
                    }

                    // A closing InitiateAcquisition with "Off", a 0.2 first double and a fresh
                    // ERR. It is not followed by StartAcquisition, and its result is discarded, so
                    // it cannot change err.
                    await _spectrometer.InitiateAcquisition(new ERR(), 0, "Off", true, true, true, true, 1, 0, 0.2, 5.0, false);

                    // The report text from the background task is saved next to the spectra so it
                    // goes into the same archive.
                    fileName = string.Format("QC_Report_{0}_({1}).txt", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                    File.WriteAllText(Path.Combine(tempDirectory, fileName), report);
                    files.Add(Path.Combine(tempDirectory, fileName));

                    fileName = string.Format("Cal_Validate_{0}_({1}).txt", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                    // calValidate was assigned inside the background task, and its Raw text is
                    // written out unchanged.
                    File.WriteAllText(Path.Combine(tempDirectory, fileName), calValidate.Raw);
                    files.Add(Path.Combine(tempDirectory, fileName));

                   // The archive goes to the current user's desktop, named from the model, the
                   // serial number and a timestamp formatted down to seconds, for example "A_123_"
                   // followed by the timestamp and ".zip".
                   ZippingTools.ZipFiles(files, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), string.Format("{0}_{1}_{2}.zip", InstrumentParameters.Model, InstrumentParameters.SerialNumber, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"))), true, "Debug Data", true);
                    
                    // Temporary copies are removed after zipping, so only the desktop archive
                    // remains.
                    foreach (var file in files)
                    {
                        File.Delete(file);
                    }
                }
                else if (interlock)
                {
                    await MetroMesssageBox.OKBox("Error dumping debug calibration", "Close the Interlock mechanism.");
                }
                else
                {
                    await MetroMesssageBox.OKBox("Error dumping debug calibration", string.Format("{0}.", err.ErrorMessage));
                }
                _device.SetTransferMessage(false);
            }
            IsDeviceBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The busy flag disables the gated commands during the call, and the returned value is
        /// dropped. This handler does not force a requery, so buttons refresh on WPF's next own
        /// requery.
        /// </summary>
        private async void CalibrateScreen(object obj)
        {
            IsDeviceBusy = true;
            await Task.Run(() => { return _device.CalibrateScreen(); });
            IsDeviceBusy = false;
        }

        /// <summary>
        /// The EEPROM reset runs only after a Yes answer, with the busy flag set around it. The
        /// device's return value is not inspected.
        /// </summary>
        private async void FactoryReset(object obj)
        {
            var result = await MetroMesssageBox.YesNoBox("Factory Reset", "Are you sure you would like to perform a factory rest?  This process cannot be undo. ");
            if (result == true)
            {
                IsDeviceBusy = true;
                await Task.Run(() => { return _device.FactoryEeprom(); });
                IsDeviceBusy = false;
            }
        }


        /// <summary>
        /// Uses the Windows Forms folder picker. Cancelling leaves directory empty, which skips the
        /// device call and writes nothing.
        /// </summary>
        private async void QCReport(object param)
        {
            var directory = string.Empty;
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                directory = dialog.SelectedPath;
            }

            if (string.IsNullOrEmpty(directory) == false)
            {
                IsDeviceBusy = true;
                var report = String.Empty;
                // The flag passed to BuildQCReport is the negation of IsVelvivelService, so the
                // two user kinds receive different reports.
                await Task.Run(() => { report = _device.BuildQCReport(!IsVelvivelService); });
                // The busy flag is cleared as soon as the report text arrives, before the file is
                // written.
                IsDeviceBusy = false;
                
                // Model "A" and serial "123" give "QC_Report A (123).txt". File.WriteAllText
                // replaces any existing file of that name in the chosen folder.
                var fileName = string.Format("QC_Report {0} ({1}).txt", InstrumentParameters.Model, InstrumentParameters.SerialNumber);
                File.WriteAllText(System.IO.Path.Combine(directory, fileName), report);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The parameter is read with as, so anything other than a string reaches SetSerialNumber
        /// as null. After the write, information is reloaded so SerialNumber updates. Once it is no
        /// longer "0", CanChangeSerial disables this command.
        /// </summary>
        private async void ChangeSerial(object param)
        {
            var result = await MetroMesssageBox.YesNoBox("Change Serial Number", "Are you sure you would like to change the serial number?");
            if (result)
            {
                string serial = param as string;
                await Task.Run(() => { return _device.SetSerialNumber(serial); });
                var device = await LoadDeviceInfo();
                var voltages = await LoadDeviceVoltage();
                Initialize(device, voltages);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Tuning and saving share one ERR. The save runs only if the tune reported no error, and
        /// whichever call ran last decides the message and the event. For example, a failed tune
        /// skips the save and logs Y_CAL_TUNING_FAILED. The event uses the serial number from
        /// _spectrometer, not from _device.
        /// </summary>
        private async void TuneYcal(object param)
        {
            if (_device != null)
            {
                var inter = await MetroMesssageBox.YesNoBox("Tune ", "The calibration standard must be attached in order to perform the Y Calibration Tuning. Are you sure you would like to change the Y Calibration Tuning?");
                if (inter)
                {
                    var err = new ERR();
                    await Task.Run(() => { err = _device.YCalTune();});
                    if (!err.IsAnError)
                    {
                        await Task.Run(() => { err = _device.YCalTuneSave();});
                    }

                    if (err.IsAnError)
                    {
                        await MetroMesssageBox.OKBox("Y Calibration Tune", "Y Calibration Tuning failed.");
                        _eventLog.Invoke(new DbEvents(EventType.SERVICE, EventAction.Y_CAL_TUNING_FAILED, _userName, _spectrometer.DeviceSerialNumber, "Y Calibration Tuning failed."));
                    }
                    else
                    {
                        await MetroMesssageBox.OKBox("Y Calibration Tune", "Y Calibration Tuning succeded.");
                        _eventLog.Invoke(new DbEvents(EventType.SERVICE, EventAction.Y_CAL_TUNING_SUCCESS, _userName, _spectrometer.DeviceSerialNumber, "Y Calibration Tuning succeded."));
                    }
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// A single YCalStore call decides the outcome, and each outcome shows a message and logs a
        /// matching success or failure event.
        /// </summary>
        private async void YCalStore(object obj)
        {
            if (_device != null)
            {
                var inter = await MetroMesssageBox.YesNoBox("Save Current Y Calibration Ratios ", "The existing calibration standard must be attached in order to determine and set the Y Calibration Factory Ratios.");
                if (inter)
                {
                    var err = new ERR();
                    await Task.Run(() => { err = _device.YCalStore(); });
                    if (err.IsAnError)
                    {
                        await MetroMesssageBox.OKBox("Y Calibration Ratios Store", "Y Calibration Set Ratios Failed.");
                        _eventLog.Invoke(new DbEvents(EventType.SERVICE, EventAction.Y_CAL_RATIOS_FAILED, _userName, _spectrometer.DeviceSerialNumber, "Y Calibration Set Ratios Failed."));
                    }
                    else
                    {
                        await MetroMesssageBox.OKBox("Y Calibration Ratios Store", "Y Calibration Set Ratios succeeded.");
                        _eventLog.Invoke(new DbEvents(EventType.SERVICE, EventAction.Y_CAL_RATIOS_SUCEESS, _userName, _spectrometer.DeviceSerialNumber, "Y Calibration Set Ratios succeeded."));
                    }
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Shows "Error" when no controller was captured. Otherwise the device's ratio text is
        /// checked for one fixed ratios line, including its exact spacing. A match is reported as
        /// not set in the factory, and any other text as set.
        /// </summary>
        private async void CheckYCalRatios(object obj)
        {
            var displayString = "Error";
            if (_device != null)
            {
                await Task.Run(() => { displayString = _device.YCalRatios(); });
                if (displayString.Contains("YCal Factory Ratios:     0.16    0.66    0.30    1.00    0.24    0.20    0.15    0.69"))
                {
                    displayString = string.Format("Ratios NOT Set in Factory. {0}", displayString);

                }
                else
                {
                    displayString = string.Format("Ratios Set in Factory. {0}", displayString);
                }

                CommandManager.InvalidateRequerySuggested();
            }
            YCalRatiosString = displayString;
        }

        /// <summary>
        /// Cancelling the dialog leaves FileName empty, and nothing happens. The archive is
        /// unpacked with SecurityStrings.FirmwarePackage, and only the second entry is used, so the
        /// package needs at least two entries. Its bytes are decoded as UTF-8 and encoded again
        /// before being written to the EEPROM. If any step throws, the busy flag is not cleared.
        /// </summary>
        private async void UploadFactorySettings(object param)
        {
            var openFile = new System.Windows.Forms.OpenFileDialog();
            openFile.ShowDialog();
            if (!string.IsNullOrEmpty(openFile.FileName))
            {
                IsDeviceBusy = true;
                var package = ZippingTools.ExtractZipFileToListOfTuples(openFile.FileName, SecurityStrings.FirmwarePackage);
                var dataString = Encoding.UTF8.GetString(package[1].Item2);
                if (!string.IsNullOrEmpty(dataString))
                {
                    var eePromData = Encoding.UTF8.GetBytes(dataString);
                    if (eePromData != null)
                    {
                        await Task.Run(() => { return _device.UpdateEeprom(eePromData); });
                    }
                }
                IsDeviceBusy = false;
            }
        }

        /// <summary>
        /// Runs without setting the busy flag and stores the raw response text in Barcode.
        /// </summary>
        private async void ReadBarcode(object obj)
        {
            var value = await Task.Run(() => { return _device.ReadBarcode(); });
            Barcode = value.Response;
            CommandManager.InvalidateRequerySuggested();

        }

        #endregion Command Handlers

        /// <summary>
        /// Allows the serial change only when the device can take commands and the shown serial is
        /// exactly "0". For example, "0" enables it, while "00", "" or null do not.
        /// </summary>
        private bool CanChangeSerial(object o)
        {
            return CanSendCommand(o) && InstrumentParameters.SerialNumber != null && InstrumentParameters.SerialNumber.Equals("0");
        }

        #region Internal Class
        /// <summary>
        /// Holds the device details as display strings, each raising PropertyChanged. Configure
        /// fills most fields from DeviceInformation, and SetInterlockStatus fills the three
        /// interlock fields.
        /// </summary>
        public class BasicParameters : ViewModelBase
        {
            private string _serialNumber;
            private string _model;
            private string _firmware;
            private string _wavelength;
            private string _class;
            private string _range;
            private string _corrThreshold;
            private string _factoryMode;
            private string _calParameters;
            private string _deviceDateTime;
            private string _interlockStatus;
            private string _interlock1;
            private string _interlock2;

            /// <summary>
            /// Firmware joins the two version strings with a space, and Range reads "lower -
            /// upper". Class becomes "3B" whenever the laser class text contains 3B, and "1"
            /// otherwise, so "Class 3B" gives "3B" and "Class 1M" gives "1". InterlockStatus gets
            /// SAFE or UNSAFE here. In Initialize, SetInterlockStatus then replaces it with PRESSED
            /// or UNPRESSED.
            /// </summary>
            public void Configure(DeviceInformation device)
            {
                SerialNumber = device.SerialNumber;
                Model = device.Model;
                Firmware = string.Format("{0} {1}", device.MqxFoxCreekVersion, device.VcommNorthForkVersion);
                Wavelength = device.Wavelength;
                Class = device.LaserClass.Contains("3B") ? "3B" : "1";
                Range = string.Format("{0} - {1}", device.LowerRange, device.UpperRange);
                CorrThreshold = device.CorrThreshold;
                FactoryMode = device.FactoryMode;
                CalParameters = device.CalParameters;
                DeviceDateTime = device.DeviceDateTime;
                InterlockStatus = device.InterlockStatus ? "UNSAFE" : "SAFE";
            }

            public string SerialNumber
            {
                get { return _serialNumber; }
                set
                {
                    _serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }

            public string Model
            {
                get { return _model; }
                set
                {
                    _model = value;
                    OnPropertyChanged("Model");
                }
            }

            public string Firmware
            {
                get { return _firmware; }
                set
                {
                    _firmware = value;
                    OnPropertyChanged("Firmware");
                }
            }

            public string Wavelength
            {
                get { return _wavelength; }
                set
                {
                    _wavelength = value;
                    OnPropertyChanged("Wavelength");
                }
            }

            public string Class
            {
                get { return _class; }
                set
                {
                    _class = value;
                    OnPropertyChanged("Class");
                }
            }

            public string Range
            {
                get { return _range; }
                set
                {
                    _range = value;
                    OnPropertyChanged("Range");
                }
            }

            public string CorrThreshold
            {
                get { return _corrThreshold; }
                set
                {
                    _corrThreshold = value;
                    OnPropertyChanged("CorrThreshold");
                }
            }

            public string FactoryMode
            {
                get { return _factoryMode; }
                set
                {
                    _factoryMode = value;
                    OnPropertyChanged("FactoryMode");
                }
            }

            public string CalParameters
            {
                get { return _calParameters; }
                set
                {
                    _calParameters = value;
                    OnPropertyChanged("CalParameters");
                }
            }

            public string DeviceDateTime
            {
                get { return _deviceDateTime; }
                set
                {
                    _deviceDateTime = value;
                    OnPropertyChanged("DeviceDateTime");
                }
            }

            public string InterlockStatus
            {
                get { return _interlockStatus; }
                set
                {
                    _interlockStatus = value;
                    OnPropertyChanged("InterlockStatus");
                }
            }

            public string Interlock1
            {
                get { return _interlock1; }
                set
                {
                    _interlock1 = value;
                    OnPropertyChanged("Interlock1");
                }
            }

            public string Interlock2
            {
                get { return _interlock2; }
                set
                {
                    _interlock2 = value;
                    OnPropertyChanged("Interlock2");
                }
            }

            /// <summary>
            /// Upper-cases the response, splits on CR and LF and drops empty pieces, leaving one
            /// entry per line. For example, "Interlock1 safe\r\nInterlock2 unsafe" gives Interlock1
            /// PRESSED, Interlock2 UNPRESSED and overall UNPRESSED, because only the full text
            /// UNSAFE counts as open. A response with fewer than two lines, or a null one, throws
            /// inside the try. The exception is logged, and fields assigned before the failure keep
            /// their new values.
            /// </summary>
            public void SetInterlockStatus (StringResponse isUnSafe)
            {
                try
                {
                    var results = isUnSafe.Response.ToUpper().Split(new []{'\r', '\n'}).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                    Interlock1 = results[0].Contains("UNSAFE") ? "UNPRESSED" : "PRESSED";
                    Interlock2 = results[1].Contains("UNSAFE") ? "UNPRESSED" : "PRESSED";
                    InterlockStatus = isUnSafe.Response.ToUpper().Contains("UNSAFE") ? "UNPRESSED" : "PRESSED";
                }
                catch (Exception e)
                {
                    SystemLogger.Exception("ServiceViewModel", "Interlock Set Failed", e);
                }
            }


        }

        /// <summary>
        /// Holds three peak positions and their deltas taken from a calibration validation, plus a
        /// pass or fail message for the view.
        /// </summary>
        public class CalibrationPeaks : ViewModelBase
        {

            private float _calPeak448;
            private float _peakDiff448;
            private float _calPeak1001;
            private float _peakDiff1001;
            private float _calPeak2240;
            private float _peakDiff2240;
            private string _passFailCalValidate;

            /// <summary>
            /// Needs exactly nine peaks. Entries 0, 2 and 8 fill the 448, 1001 and 2240 properties.
            /// The result passes only if all three deltas pass CheckDelta, so deltas of 1.2, 2.51
            /// and 0.4 pass, while 2.6 on any one of them fails.
            /// </summary>
            public void Configure(CalibrationInformation validation)
            {
                if (validation != null && validation.Peaks.Count == 9)
                {
                    CalPeak448 = validation.Peaks[0].Found;
                    PeakDiff448 = validation.Peaks[0].Delta;

                    CalPeak1001 = validation.Peaks[2].Found;
                    PeakDiff1001 = validation.Peaks[2].Delta;

                    CalPeak2240 = validation.Peaks[8].Found;
                    PeakDiff2240 = validation.Peaks[8].Delta;

                    if (CheckDelta(PeakDiff448) && CheckDelta(PeakDiff1001) && CheckDelta(PeakDiff2240))
                    {
                        PassFailCalValidate = "PASSED - Okay";
                    }
                    else
                    {
                        PassFailCalValidate = "FAILED - Outside Tolerances";
                    }

                }
                else
                {
                    // Clear empties the message, and the next line replaces it with the failure
                    // text, so the view shows zeros with that message.
                    Clear();
                    PassFailCalValidate = "FAILED - Check for correct calibration standard.";
                }
            }

            public void Clear()
            {
                CalPeak448 = 0.0f;
                PeakDiff448 = 0.0f;

                CalPeak1001 = 0.0f;
                PeakDiff1001 = 0.0f;

                CalPeak2240 = 0.0f;
                PeakDiff2240 = 0.0f;

                PassFailCalValidate = string.Empty;
            }

            /// <summary>
            /// Only an upper limit is checked, and a delta equal to 2.51 still passes.
            /// </summary>
            private static bool CheckDelta(float delta)
            {
                return delta <= 2.51f;
            }

            public float CalPeak448
            {
                get { return _calPeak448; }
                set
                {
                    _calPeak448 = value;
                    OnPropertyChanged("CalPeak448");
                }
            }

            public float PeakDiff448
            {
                get { return _peakDiff448; }
                set
                {
                    _peakDiff448 = value;
                    OnPropertyChanged("PeakDiff448");
                }
            }

            public float CalPeak1001
            {
                get { return _calPeak1001; }
                set
                {
                    _calPeak1001 = value;
                    OnPropertyChanged("CalPeak1001");
                }
            }

            public float PeakDiff1001
            {
                get { return _peakDiff1001; }
                set
                {
                    _peakDiff1001 = value;
                    OnPropertyChanged("PeakDiff1001");
                }
            }

            public float CalPeak2240
            {
                get { return _calPeak2240; }
                set
                {
                    _calPeak2240 = value;
                    OnPropertyChanged("CalPeak2240");
                }
            }

            public float PeakDiff2240
            {
                get { return _peakDiff2240; }
                set
                {
                    _peakDiff2240 = value;
                    OnPropertyChanged("PeakDiff2240");
                }
            }

            public string PassFailCalValidate
            {
                get { return _passFailCalValidate; }
                set
                {
                    _passFailCalValidate = value;
                    OnPropertyChanged("PassFailCalValidate");
                }
            }
        }

        /// <summary>
        /// Holds one gauge per temperature or supply reading, plus a pass or fail string for the
        /// laser power check. The gauges are created once in the constructor, and Configure changes
        /// their values and visibility in place.
        /// </summary>
        public class Gauges : ViewModelBase
        {
            private string _laserPowerChanged;
            /// <summary>
            /// V1_5 is the only gauge property with a backing field and a change notification. The
            /// others are auto-properties.
            /// </summary>
            private LinearGaugeViewModel _v1_5;

            public Gauges()
            {
                // Each gauge gets a label, four ascending limit values and a unit. Main_M1 and
                // Main_M2 share the "Main Power" label, but Configure never shows both at once.
                AmbientTemperature = new LinearGaugeViewModel("Ambient Temperature", -40, -20, 40, 60, "C");
                LaserTemperature = new LinearGaugeViewModel("Laser Temperature", 27, 28, 36, 37, "C");
                ImagerTemperature = new LinearGaugeViewModel("Imager Temperature", -20, -10, 10, 20, "C");

                V1_5 = new LinearGaugeViewModel("1.5 V", 1.30f, 1.35f, 1.65f, 1.70f, "V");
                V3_3 = new LinearGaugeViewModel("3.3 V", 2.90f, 3.10f, 3.50f, 3.70f, "V");
                V5_8 = new LinearGaugeViewModel("5.8 V", 5.00f, 5.20f, 6.40f, 6.60f, "V");
                V6 = new LinearGaugeViewModel("6 V", 5.20f, 5.40f, 6.60f, 6.80f, "V");
                V12 = new LinearGaugeViewModel("12 V", 10.50f, 11.00f, 13.00f, 13.50f, "V");
                V26 = new LinearGaugeViewModel("26 V", 24.00f, 24.50f, 27.50f, 28.00f, "V");
                Main_M1 = new LinearGaugeViewModel("Main Power", 2.00f, 2.20f, 2.80f, 3.00f, "V");
                Main_M2 = new LinearGaugeViewModel("Main Power", 4.60f, 4.80f, 5.80f, 6.00f, "V");
                Laser_Power = new LinearGaugeViewModel("Laser Power", 1.60f, 1.80f, 2.60f, 2.80f, "V");
            }

            /// <summary>
            /// LaserVoltageChange true shows "Passed", and false shows "Failed". Ambient
            /// temperature, laser temperature, 1.5 V and 3.3 V are always visible. 6 V, 26 V and
            /// Main_M1 appear only for non-Raman types. Imager temperature, 5.8 V, Main_M2, laser
            /// power and 12 V appear only for Raman. A Raman device therefore shows nine gauges and
            /// any other type shows seven.
            /// </summary>
            public void Configure(DeviceVoltages voltages, SpectrometerType type)
            {
                LaserPowerChanged = voltages.LaserVoltageChange ? "Passed" : "Failed";
                AmbientTemperature.GaugeValue = voltages.AmbientTemperature;
                LaserTemperature.GaugeValue = voltages.LaserTemperature;
                ImagerTemperature.GaugeValue = voltages.ImagerTemperature;
                V1_5.GaugeValue = voltages.V1_5;
                V3_3.GaugeValue = voltages.V3_3;
                V5_8.GaugeValue = voltages.V5_8;
                V6.GaugeValue = voltages.V6;
                V12.GaugeValue = voltages.V12;
                V26.GaugeValue = voltages.V26;
                Main_M1.GaugeValue = voltages.Main_M1;
                Main_M2.GaugeValue = voltages.Main_M2;
                Laser_Power.GaugeValue = voltages.Laser_Power;
                AmbientTemperature.IsVisible = LaserTemperature.IsVisible = V1_5.IsVisible = V3_3.IsVisible = true;
                V6.IsVisible = V26.IsVisible = Main_M1.IsVisible = type != SpectrometerType.Raman;
                ImagerTemperature.IsVisible = V5_8.IsVisible = Main_M2.IsVisible = Laser_Power.IsVisible = V12.IsVisible = type == SpectrometerType.Raman;
            }

            public string LaserPowerChanged
            {
                get { return _laserPowerChanged; }
                set
                {
                    _laserPowerChanged = value;
                    OnPropertyChanged("LaserPowerChanged");
                }
            }

            public LinearGaugeViewModel AmbientTemperature { get; set; }
            public LinearGaugeViewModel LaserTemperature { get; set; }
            public LinearGaugeViewModel ImagerTemperature { get; set; }
            public LinearGaugeViewModel V1_5
            {
                get { return _v1_5; }
                set
                {
                    _v1_5 = value;
                    OnPropertyChanged("V1_5");
                }
            }
            public LinearGaugeViewModel V3_3 { get; set; }
            public LinearGaugeViewModel V5_8 { get; set; }
            public LinearGaugeViewModel V6 { get; set; }
            public LinearGaugeViewModel V12 { get; set; }
            public LinearGaugeViewModel V26 { get; set; }
            public LinearGaugeViewModel Main_M1 { get; set; }
            public LinearGaugeViewModel Main_M2 { get; set; }
            public LinearGaugeViewModel Laser_Power { get; set; }
        }
        #endregion
    }
}
