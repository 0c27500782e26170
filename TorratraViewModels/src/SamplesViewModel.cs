/*
 * Backs the samples screen. It holds the samples read from the compliance sample controller, draws
 * the selected ones on the viewer control's chart, and exposes commands to acquire, sync from the
 * instrument, import, export, delete, sign and build reports. A login reloads the whole list on a
 * worker task and hands the results to the UI thread through the main window's dispatcher. Later
 * changes (saves, signatures, deletes, refresh events) go through UpdateSample, which reloads one
 * sample by Guid and rebuilds the grid collection newest first. The chart, the enable flags and
 * the grid highlight all read the selection held in _selectedSamples and _selectedSample, so
 * updateCommandsEnabled follows each selection change to make bindings re-read those flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ComplianceWpf.ViewModels;
using ComplianceWpf.WpfObjects;
using GalaSoft.MvvmLight.Ioc;
using Infragistics.Windows.DataPresenter;
using MahApps.Metro.Controls.Dialogs;
using MvvmDialogs;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Records;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using Torratra.Instruments.Controller;
using Torratra.Instruments.Devices;
using Torratra.Records;
using Torratra.Records.Resources;
using WpfComponents;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.Menus;
using WpfComponents.UserControls;
using WpfComponents.UserControls.Login;

namespace Torratra.ViewModels
{
    public class SamplesViewModel : ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private ProgressStatus _progressStatusMenuVm;
        /// <summary>
        /// Counts acquisitions over this view model's lifetime and never resets, so names keep
        /// growing. For example, the third acquisition under a procedure with prefix "AB" is named
        /// "AB_3".
        /// </summary>
        private int _acquireCounter;
        private SpectrometerViewModel _spectrometerViewModel;
        /// <summary>
        /// Working set that UpdateSample edits in place. The grid collection below is rebuilt from
        /// it as a sorted copy, except in Sync, which adds to both directly.
        /// </summary>
        private ObservableCollection<SampleAdapter> _samples;
        /// <summary>
        /// Bound to the grid. UpdateSample and UpdateSamplesAsync replace this collection instead
        /// of editing it, so the setter's change notification is what refreshes the grid.
        /// </summary>
        private ObservableCollection<SampleAdapter> _dataGridSamples;
        private UserControl _content;
        private readonly Window _mainWindow;
        private readonly MessageWindows _messageWindows;
        private SampleInfoViewModel _sampleInfoVm;
        private string _coordinatesXText;
        private string _coordinatesYText;
        /// <summary>
        /// Viewer control built in the full constructor. Its chart and grid are driven directly
        /// from this class, so almost every method expects it to exist.
        /// </summary>
        private SamplesViewerUc _svUc;
        /// <summary>
        /// Samples currently drawn on the chart. Some paths replace the list through the setter,
        /// others clear and refill the same instance.
        /// </summary>
        private List<SampleAdapter> _selectedSamples;
        /// <summary>
        /// Single focus sample. The info window and the signing enable flags use it, and
        /// UpdateSample uses it to restore the grid highlight after a reload. It is taken from the
        /// first item of the multi-selection or from a right click.
        /// </summary>
        private SampleAdapter _selectedSample;
        private List<OpAdapter> _operatingProcedures;
        private OpAdapter _selectedOperatingProcedure;
        private bool _operatingProcedureAcquisitionListEnabled;
        private ObservableCollection<OpAdapter> _availableOperatingProcedures;
        private WpfCheckBoxWithLabelDecorator _interpolateCheckBox;

        /// <summary>
        /// Parameterless constructor chosen by the IoC container through PreferredConstructor. It
        /// sets nothing, so collections, commands and the viewer control exist only when the other
        /// constructor runs.
        /// </summary>
        [PreferredConstructor]
        public SamplesViewModel()
        {
        }

        public SamplesViewModel(
            Window mainWindow, 
            MessageWindows messageWindows, 
            SpectrometerViewModel spectrometerViewModel,
            ProgressStatus progressStatusMenuVm,
            IDialogService dialogService)
        {
            _mainWindow = mainWindow;
            _messageWindows = messageWindows;
            _spectrometerViewModel = spectrometerViewModel;
            _progressStatusMenuVm = progressStatusMenuVm;
            _dialogService = dialogService;
            
            // Both collections are created before the viewer control and the event subscriptions,
            // because the chart callbacks and the login and logout handlers read them.
            Samples = new ObservableCollection<SampleAdapter>();
            DataGridSamples= new ObservableCollection<SampleAdapter>();
            _svUc = new SamplesViewerUc(this)
            {
                Margin = new System.Windows.Thickness(-2,-2,-4,-4),
                BorderThickness = new System.Windows.Thickness(0)
            };
            // Overlay is switched on and its checkbox hidden, so the user cannot turn overlay off
            // on this screen. The overlay and normalize callbacks both simply redraw the current
            // selection.
            _svUc.DataChart.ViewModel.OverlayCheckbox.Visible = false;
            _svUc.DataChart.ViewModel.OverlayFunc = UpdateChart;
            _svUc.DataChart.ViewModel.OverlayCheckbox.CheckBoxDecorator.IsChecked = true;
            _svUc.DataChart.ViewModel.NormalizeFunc = UpdateChart;
            Content = _svUc;

            InitRelayCommands();
            // The login handler reloads everything and the logout handler clears the screen; both
            // are subscribed weakly through the listener helpers below.
            UserLoginListener(Controllers.ComplianceController.Singleton().UsersController.LoginEvent);
            UserLogoutListener(Controllers.ComplianceController.Singleton().UsersController.LogoutEvent);

            _acquireCounter = 0;
            AvailableOperatingProcedures = new ObservableCollection<OpAdapter>();
            // Starts empty rather than null, so ExportSampleEnable can read Count before any
            // selection has been made.
            SelectedSamples = new List<SampleAdapter>();
        }

        #region ICommands

        public RelayCommand<object> SyncCommand { get; set; }
        public RelayCommand<object> AcquireCommand { get; set; }

        /// <summary>
        /// Shared by the Acquire and Sync commands. It is true only when samples are loaded, a
        /// spectrometer is connected and not busy, a user is logged in and a procedure is selected.
        /// For example, during an acquisition IsDeviceBusy is true, so both buttons disable until
        /// the busy flag is cleared.
        /// </summary>
        private bool CanAcquire(object obj)
        {
            return (_samples != null &&  _spectrometerViewModel.Spectrometer != null
                    && _spectrometerViewModel.Spectrometer.IsConnected && !_spectrometerViewModel.IsDeviceBusy) 
                   && SampleController?.CurrentUser != null
                   && SelectedOperatingProcedure != null;
        }

        public RelayCommand<object> ChartCoordinatesCommand { get; set; }
        public RelayCommand<object> SelectedSamplesChangedCommand { get; set; }
        public RelayCommand<object> SelectedRightClickChangedCommand { get; set; }
        public RelayCommand<object> ImportCommand { get; set; }
        public RelayCommand<object> ExportCommand { get; set; }
        public RelayCommand<object> DeleteCommand { get; set; }
        public RelayCommand<object> SignSample1Command { get; set; }
        public RelayCommand<object> SignSample2Command { get; set; }
        public RelayCommand<object> WithdrawSignaturesCommand { get; set; }
        public RelayCommand<object> InfoCommand { get; set; }
        /// <summary>
        /// Null whenever the compliance controller singleton is not valid. Handlers that call it
        /// without a null check rely on a valid controller being present by the time the user can
        /// reach them.
        /// </summary>
        private Controllers.SampleController SampleController =>
                Controllers.ComplianceController.SingletonValid() 
                && Controllers.ComplianceController.Singleton().SampleController != null 
                    ? Controllers.ComplianceController.Singleton().SampleController 
                    : null;
        public RelayCommand<object> GenerateMultiReportCommand { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises change notification only when the whole collection is replaced;
        /// in-place Add and Remove rely on the collection's own events.
        /// </summary>
        public ObservableCollection<SampleAdapter> Samples
        {
            get => _samples;
            set
            {
                _samples = value;
                OnPropertyChanged(nameof(Samples));
            }
        }

        public ObservableCollection<SampleAdapter> DataGridSamples
        {
            get => _dataGridSamples;
            set
            {
                _dataGridSamples = value;
                OnPropertyChanged(nameof(DataGridSamples));
            }
        }
        public List<SampleAdapter> SelectedSamples
        {
            get => _selectedSamples;
            set
            {
                _selectedSamples = value;
                OnPropertyChanged(nameof(SelectedSamples));
            }
        }

        public UserControl Content
        {
            get => _content;
            set
            {
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// Progress of the Recent Acquisitions download, shown on the samples screen.
        /// </summary>
        public ProgressStatus ProgressStatusVm => _progressStatusMenuVm;

        public List<OpAdapter> OperatingProcedures
        {
            get => _operatingProcedures;
            set
            {
                _operatingProcedures = value;
                OnPropertyChanged(nameof(OperatingProcedures));
            }
        }
        public ObservableCollection<OpAdapter> AvailableOperatingProcedures
        {
            get => _availableOperatingProcedures;
            set
            {
                _availableOperatingProcedures = value;
                OnPropertyChanged(nameof(AvailableOperatingProcedures));
            }
        }
        public OpAdapter SelectedOperatingProcedure
        {
            get => _selectedOperatingProcedure;
            set
            {
                _selectedOperatingProcedure = value;
                OnPropertyChanged(nameof(SelectedOperatingProcedure));
            }
        }
        public bool OpAcquireVisible => _spectrometerViewModel.EngJsonAvailable;

        public bool OperatingProcedureAcquisitionListEnabled
        {
            get => _operatingProcedureAcquisitionListEnabled;
            set
            {
                _operatingProcedureAcquisitionListEnabled = value;
                OnPropertyChanged(nameof(OperatingProcedureAcquisitionListEnabled));
            }
        }
  
        /// <summary>
        /// Enabled only with a controller and at least one selected sample. No notification is
        /// raised on its own, so updateCommandsEnabled refreshes it.
        /// </summary>
        public bool ExportSampleEnable => SampleController != null && SelectedSamples.Count > 0;

        /// <summary>
        /// Any signed sample in the selection blocks deletion. For example, with three samples
        /// selected where one has SignatureLevel 1, the result is false.
        /// </summary>
        public bool CanDeleteSample => (SampleController != null && _selectedSamples != null && _selectedSamples.Any())
                   && !_selectedSamples.Any(n => n.SignatureLevel > 0);
        /// <summary>
        /// Level‑one signing stays available until a sample reaches level two. Level‑two signing
        /// needs at least one signature already, so level two can only follow level one.
        /// </summary>
        public bool SignSample1Enabled => (_selectedSample != null) && _selectedSample.SignatureLevel != (uint)ESignatureLevel.Level2;
        public bool SignSample2Enabled => (_selectedSample != null) && _selectedSample.SignatureLevel > 0;
        /// <summary>
        /// Created in InitRelayCommands. Its checked callback is InterpolatePeaks.
        /// </summary>
        public WpfCheckBoxWithLabelDecorator InterpolateCheckBox
        {
            get => _interpolateCheckBox;
            set
            {
                _interpolateCheckBox = value;
                OnPropertyChanged(nameof(InterpolateCheckBox));
            }
        }

        #endregion

        #region Listeners and Ticks

        /// <summary>
        /// Subscribes DatabaseUpdatedHandler to the save event of the info window's sample data.
        /// LaunchInfoWindow calls it each time a sample is opened.
        /// </summary>
        private void SaveEventListener(TypedEventSource saveEvent)
        {
            WeakEventManager<TypedEventSource, TypedEventArgs<object>>.AddHandler(saveEvent, "Event", DatabaseUpdatedHandler);
        }
        private void UserLoginListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", UserLoginHandler);
        }
        /// <summary>
        /// If no controller exists, nothing is loaded and SuccessfulLogin is not raised.
        /// </summary>
        private async void UserLoginHandler(object sender, EventArgs e)
        {
            if (SampleController != null)
            {
                // UpdateSamplesAsync is synchronous, so awaiting this task waits for the whole
                // reload, including its dispatcher Invoke. SuccessfulLogin is therefore raised
                // only after the list is on screen.
                await Task.Factory.StartNew(UpdateSamplesAsync);

                Controllers.ComplianceController.Singleton().UsersController.SuccessfulLogin.Raise();
            }
        }
        /// <summary>
        /// The save event may arrive off the UI thread, so the reload is posted to the main
        /// window's dispatcher. e.Data is cast directly to Guid, so the event must carry the saved
        /// sample's id. The info window is closed after the reload.
        /// </summary>
        private void DatabaseUpdatedHandler(object sender, TypedEventArgs<Object> e)
        {
            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (SampleController != null)
                {
                    UpdateSample((Guid)e.Data);
                }
                _sampleInfoVm?.CloseInfoWindow(new object());
            }));
        }
        private void UserLogoutListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", UserLogoutHandler);
        }
        /// <summary>
        /// Clears the grid and the selection, then redraws, which leaves an empty chart. Samples
        /// itself is not cleared here; the next login rebuilds it.
        /// </summary>
        private void UserLogoutHandler(object sender, EventArgs e)
        {
            DataGridSamples?.Clear();
            SelectedSamples?.Clear();
            _sampleInfoVm?.CloseInfoWindow(new object());
            UpdateChart();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves an acquired spectrum as a new sample; with a procedure, the sample keeps that
        /// procedure's Guid, name and version.
        /// </summary>
        public void AddSample(SpectrumItem spectrumItem, OperatingProcedure op = null)
        {
            // With no logged-in user, nothing is saved.
            var user = SampleController?.CurrentUser;
            if (user == null)
            {
                return;
            }
            var sample = spectrumItem.ToSample();
            // The author is copied from the compliance controller's current user, not from the
            // sample controller's user checked above.
            sample.ComplianceMetaData.Author = new User()
            {
                UserGuid = Controllers.ComplianceController.Singleton().CurrentUser.UserId.ToString(),
                UserName = Controllers.ComplianceController.Singleton().CurrentUser.UserName,
                FullName = Controllers.ComplianceController.Singleton().CurrentUser.FullName,
                GroupId = Controllers.ComplianceController.Singleton().CurrentUser.GroupId
            };
            if (sample != null)
            {
                // Firmware versions and model are stamped from the connected spectrometer, so this
                // needs Spectrometer to be set.
                sample.SampleVersionData.MqxFoxCreekVersion = _spectrometerViewModel.Spectrometer.MqxVersion.ToString();
                sample.SampleVersionData.VcommNorthForkVersion = _spectrometerViewModel.Spectrometer.VcommVersion.ToString();
                sample.SampleVersionData.WagonHoundVersion = _spectrometerViewModel.Spectrometer.WagonHoundVersion.ToString();
                
                sample.SampleSpectrometerData.Model = _spectrometerViewModel.Model;
                // With a procedure, the sample records its Guid, name and version. Without one,
                // those fields keep whatever ToSample produced.
                if (op != null)
                {
                    sample.OperatingProcedure.Guid = op.Guid;
                    sample.OperatingProcedure.Name = op.Name;
                    sample.OperatingProcedure.Version = op.Version;
                }

                // Saved as a new, unsigned sample. Only on success is it reloaded by id, made the
                // sole selection and drawn. The Where filter yields an empty selection if the
                // reload did not add it.
                if (SampleController.Save(sample, existingSample: false,
                    signAction: ESignedOptions.None))
                {
                    UpdateSample(sample.SampleId);
                    SelectedSamples = new List<SampleAdapter>(Samples.Where(x => x.SampleId == sample.SampleId));
                    UpdateChart();
                }
            }
        }
        
        private void InitRelayCommands()
        {
            // The acquire button runs the procedure-based OPAcquire. CanAcquire guarantees a
            // procedure is selected before OPAcquire dereferences it.
            AcquireCommand = new RelayCommand<object>(OPAcquire, CanAcquire);
            SelectedSamplesChangedCommand = new RelayCommand<object>(SelectedSamplesChanged);
            SelectedRightClickChangedCommand = new RelayCommand<object>(RightClickSelectionChanged);
            ExportCommand = new RelayCommand<object>(ExportSample);
            ImportCommand = new RelayCommand<object>(ImportSample);
            DeleteCommand = new RelayCommand<object>(DeleteSample);
            SignSample1Command = new RelayCommand<object>(SignSampleLevelOne);
            SignSample2Command = new RelayCommand<object>(SignSampleLevelTwo);
            WithdrawSignaturesCommand = new RelayCommand<object>(WithdrawSignatures);
            InfoCommand = new RelayCommand<object>(LaunchInfoWindow);
            SyncCommand = new RelayCommand<object>(Sync, CanAcquire);
            GenerateMultiReportCommand = new RelayCommand<object>(GenerateMultiReport);
            InterpolateCheckBox = new WpfCheckBoxWithLabelDecorator()
            {
                TextDecorator = {FontWeight = System.Windows.FontWeights.SemiBold, Text = "Interpolate"},
                CheckBoxDecorator = { OnChecked = InterpolatePeaks}
            };
        }

        /// <summary>
        /// Copies the checkbox state to the chart, then redraws so interpolation takes effect. It
        /// returns true to match the callback signature.
        /// </summary>
        private bool InterpolatePeaks()
        {
            _svUc.DataChart.ViewModel.InterpolatePeaks = InterpolateCheckBox.CheckBoxDecorator.IsChecked;
            UpdateChart();
            return true;
        }

        /// <summary>
        /// Replaces the multi-selection in place with only the right-clicked sample, so
        /// context-menu commands act on it. A null parameter leaves the selection empty and the
        /// chart is not redrawn.
        /// </summary>
        private void RightClickSelectionChanged(object param)
        {
            _selectedSample = param as SampleAdapter;
            _selectedSamples.Clear();
            if (_selectedSample != null)
            {
                _selectedSamples.Add(_selectedSample);
                UpdateChart();
            }
            updateCommandsEnabled();
        }

        /// <summary>
        /// Lists the instrument's "Imported_From_Instrument" library and downloads each listed
        /// file. Every spectrum it holds is saved as a new sample, and progress is reported as it
        /// goes. An error from the listing call ends the method without any message.
        /// </summary>
        private async void Sync(object param)
        {
            var err = await _spectrometerViewModel.Spectrometer.ListUserLibraryContents(new ERR(false)
                , "Imported_From_Instrument");
            if (!err.IsAnError && _spectrometerViewModel.Spectrometer.CurrentUserLibraryContents != null)
            {
                if (_spectrometerViewModel.Spectrometer.CurrentUserLibraryContents.Any())
                {
                    // Progress advances by one increment per saved spectrum. For example, with 4
                    // listed files holding one spectrum each, progress reads 25, 50, 75 and then
                    // 100.
                    double increment = 100d / _spectrometerViewModel.Spectrometer.CurrentUserLibraryContents.Count;
                    double totalProgress = 0;
                    foreach (string item in _spectrometerViewModel.Spectrometer.CurrentUserLibraryContents)
                    {
                        // Entries whose names contain a space are skipped and not downloaded.
                        if (!item.Contains(" "))
                        {
                            err = await _spectrometerViewModel.Spectrometer.DownloadUserSpectra(error: err, library: "Imported_From_Instrument", fileName: item);
                            if (err.IsAnError)
                            {
                                // A failed download is cleared so the loop moves on to the next
                                // file, and the shared err value is reused for the next call.
                                err.CleanError();
                            }
                            else
                            {
                                foreach (var userSpectra in _spectrometerViewModel.Spectrometer.LastDownloadedSpectraList)
                                {
                                    // Downloaded spectra are saved as new, unsigned samples and
                                    // shown in both collections once saved.
                                    var samp = new SampleAdapter(userSpectra.ToSample());
                                    
                                    if (SampleController.Save(samp.Sample, existingSample: false,
                                        signAction: ESignedOptions.None))
                                    {
                                        Samples.Add(samp);
                                        DataGridSamples.Add(samp);
                                    }
                                    else
                                    {
                                        // A failed save is reported but not retried. Progress
                                        // still advances for that spectrum.
                                        _messageWindows.CymenexMessageOkay("Recent Acquisitions", "A downloaded spectrum could not be saved.");
                                    }

                                    totalProgress += increment;
                                    _progressStatusMenuVm.UpdateProgress(totalProgress, "Downloading Recent Acquisitions");
                                }
                            }
                        }
                    }

                    // After the loop the ".recent" library is deleted on the device and the
                    // progress bar is reset with empty text. This happens even if some downloads
                    // failed.
                    err = await _spectrometerViewModel.Spectrometer.DeleteLibrary(err, ".recent");
                    _progressStatusMenuVm.UpdateProgress(100, "");
                }
                else
                {
                    _messageWindows.CymenexMessageOkay("Recent Acquisitions", "No recent acquisitions were found on device.");
                }
            }
        }

        /// <summary>
        /// Waits on the laser safety check with .Result before anything is sent to the device. An
        /// error there shows a message and no acquisition starts.
        /// </summary>
        private async void Acquire(object param)
        {
            Spectrometer spec = _spectrometerViewModel.Spectrometer;
            ERR err = new ERR(false);
            err = _spectrometerViewModel.CheckLaserSafety().Result;
            if (!err.IsAnError)
            {
                await spec.SendGenericCommand("method 1", 1);
                _spectrometerViewModel.IsLaserFiring = true;
                // Setting the busy flags makes CanAcquire false while the acquisition runs. They
                // are cleared once StartAcquisition returns.
                _spectrometerViewModel.IsDeviceBusy = true;
                await spec.StartAcquisition(new ERR(false), true);
                _spectrometerViewModel.IsLaserFiring = false;
                _spectrometerViewModel.IsDeviceBusy = false;

                if (spec.LastStoredAcquisition != null)
                {
                    _acquireCounter++;
                    // Names the stored acquisition from the running counter, e.g. "3_Sample" for
                    // the third one, then clears the chart before AddSample draws the new sample.
                    spec.LastStoredAcquisition.Name = $"{_acquireCounter}_Sample";
                    _svUc.DataChart.ViewModel.ClearAllSeries();
                    AddSample(spec.LastStoredAcquisition);
                }
            }
            else
            {
                _messageWindows.CymenexMessageCustom(new CymenexMessageParameters("Error", $"{err.ErrorCode.ToString()} {err.ErrorMessage}", MessageDialogStyle.Affirmative, "Ok"));
            }

            // Makes WPF re-run CanExecute, so Acquire and Sync re-enable after the busy flags have
            // been cleared.
            CommandManager.InvalidateRequerySuggested();
        }

        private async void OPAcquire(object param)
        {
            Spectrometer spec = _spectrometerViewModel.Spectrometer;
            ERR err = new ERR(false);
            _spectrometerViewModel.SmartTip = SpectrometerController.Current.GetSmartTip();
            // A procedure SmartTip of 0 accepts any attached tip. Otherwise the attached tip's
            // type, as an int, must equal it. For example, a procedure requiring 2 with tip type 2
            // attached proceeds; with type 3 attached it shows the invalid-tip message naming the
            // required type.
            if (SelectedOperatingProcedure.Op.AcquisitionMethod.SmartTip == 0 || (int)_spectrometerViewModel.SmartTip.Type == SelectedOperatingProcedure.Op.AcquisitionMethod.SmartTip)
            {
                err = _spectrometerViewModel.CheckLaserSafety().Result;
                if (!err.IsAnError)
                {
                    _spectrometerViewModel.IsLaserFiring = true;
                    _spectrometerViewModel.IsDeviceBusy = true; 
                    // The acquisition is run for the selected procedure's Guid, and the busy flags
                    // bracket it as in Acquire.
                    await spec.StartOpAcquisition(new ERR(false), true, SelectedOperatingProcedure.Op.Guid);
                    _spectrometerViewModel.IsLaserFiring = false;
                    _spectrometerViewModel.IsDeviceBusy = false;
                    
                    if (spec.LastStoredAcquisition != null)
                    {
                        _acquireCounter++;
                        // Named from the procedure's prefix and the counter, e.g. prefix "AB" on
                        // the fifth acquisition gives "AB_5". The procedure is passed on so the
                        // saved sample records it.
                        spec.LastStoredAcquisition.Name = $"{SelectedOperatingProcedure.Op.MetaData.Prefix}_{_acquireCounter}";
                        _svUc.DataChart.ViewModel.ClearAllSeries();
                        AddSample(spec.LastStoredAcquisition, SelectedOperatingProcedure.Op);
                    }
                }
                else
                {
                    _messageWindows.CymenexMessageCustom(
                        new CymenexMessageParameters("Error", $"{err.ErrorCode.ToString()} {err.ErrorMessage}", 
                            MessageDialogStyle.Affirmative, "Ok"));
                }
            }
            else
            {
                _messageWindows.CymenexMessageCustom(new CymenexMessageParameters(ViewModelStrings.SmartTip_Error, string.Format(ViewModelStrings.SmartTip_Invalid_Type, AttachmentTipTypesHelper.AsString((AttachmentTipTypes)SelectedOperatingProcedure.Op.AcquisitionMethod.SmartTip)),
                    MessageDialogStyle.Affirmative, "Ok"));
            }
            

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// One info view model is created and reused. Each launch with a focus sample also
        /// subscribes to its data's save event, so a save from the info window reloads that sample
        /// here.
        /// </summary>
        private void LaunchInfoWindow(object param)
        {
            if (_sampleInfoVm == null)
            {
                _sampleInfoVm = new SampleInfoViewModel(_mainWindow);
            }

            if (_selectedSample != null)
            {
                _sampleInfoVm.InitInfoWindow(_selectedSample);
                SaveEventListener(_sampleInfoVm.SampleDataVm.SaveEvent);
            }
        }

        /// <summary>
        /// Always clears first, so an empty or null selection leaves a blank chart. It returns true
        /// so it can serve as the chart's overlay and normalize callbacks.
        /// </summary>
        private bool UpdateChart()
        {
            _svUc.DataChart.ViewModel.ClearAllSeries();
            if (_selectedSamples != null && _selectedSamples.Any())
            {
                _svUc.DataChart.ViewModel.AddSeries(_selectedSamples);
            }
            return true;
        }

        /// <summary>
        /// Converts the grid's selection parameter into adapters and makes the first one the focus
        /// sample. A null parameter only refreshes the enable flags.
        /// </summary>
        private void SelectedSamplesChanged(object param)
        {
            if (param != null)
            {
                SelectedSamples = ConvertViewItems.SelectedSampleAdaptersConverter(param);
                if (_selectedSamples.Count > 0)
                {
                    _selectedSample = _selectedSamples.First();
                }

                // The chart is redrawn only for 20 or fewer selected samples. With 21 selected,
                // the chart keeps its previous drawing.
                if (SelectedSamples.Count <= 20)
                {
                    UpdateChart();
                }
            }
            
            updateCommandsEnabled();
        }

        /// <summary>
        /// Opens the signature dialog at level None to collect credentials, a reason and a comment.
        /// The password is passed as the box's SecureString. Once the dialog is confirmed, the
        /// sample is reloaded so the grid shows the controller's stored state.
        /// </summary>
        private void WithdrawSignatures(object param)
        {
            _sampleInfoVm?.CloseInfoWindow(new object());
            if (param is SampleAdapter selectedSample)
            {
                var window = new SignatureWindow(ESignatureLevel.None)
                {
                    Height = 330,
                    Width = 220,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowSignatureWindow())
                {
                    var vm = (SignatureViewModel) window.DataContext;
                    SampleController.WithdrawSignatures(vm.UserNameDecorator.Text, vm.Reason, vm.CommentTextBoxDecorator.Text,
                        selectedSample, vm.PasswordDecorator.PasswordBox.SecurePassword, _messageWindows);
                    UpdateSample(selectedSample.SampleId);
                }
            }
        }

        /// <summary>
        /// Same flow as withdrawal, but at Level1. The info window is closed first so it does not
        /// show stale signature data.
        /// </summary>
        private void SignSampleLevelOne(object param)
        {
            _sampleInfoVm?.CloseInfoWindow(new object());
            if (param is SampleAdapter selectedSample)
            {
                SignatureWindow window = new SignatureWindow(ESignatureLevel.Level1)
                {
                    Height = 330,
                    Width = 220,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowSignatureWindow())
                {
                    var vm = (SignatureViewModel) window.DataContext;
                    SampleController.ApplySignature(vm.UserNameDecorator.Text, vm.Reason, vm.CommentTextBoxDecorator.Text,
                        selectedSample, vm.PasswordDecorator.PasswordBox.SecurePassword, ESignatureLevel.Level1, _messageWindows);
                    UpdateSample(selectedSample.SampleId);
                }
            }
        }
        /// <summary>
        /// Level‑two counterpart of SignSampleLevelOne. SignSample2Enabled requires the sample to
        /// already hold a signature.
        /// </summary>
        private void SignSampleLevelTwo(object param)
        {
            _sampleInfoVm?.CloseInfoWindow(new object());
            if (param is SampleAdapter selectedSample)
            {
                SignatureWindow window = new SignatureWindow(ESignatureLevel.Level2)
                {
                    Height = 330,
                    Width = 220,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowSignatureWindow())
                {
                    var vm = (SignatureViewModel) window.DataContext;
                    SampleController.ApplySignature(vm.UserNameDecorator.Text, vm.Reason, vm.CommentTextBoxDecorator.Text,
                        selectedSample, vm.PasswordDecorator.PasswordBox.SecurePassword, ESignatureLevel.Level2, _messageWindows);
                    UpdateSample(selectedSample.SampleId);
                }
            }
        }

        /// <summary>
        /// Exports the whole selection. The flag passed is the inverse of EngJsonAvailable. A null
        /// selection or a false result both show the export-failed message.
        /// </summary>
        private void ExportSample(object param)
        {
            _sampleInfoVm?.CloseInfoWindow(new object());
            bool outcome = false;
            if (SelectedSamples != null)
            {
                outcome = SampleController.ExportSamples(SelectedSamples, !_spectrometerViewModel.EngJsonAvailable);
            }
            if (!outcome)
            {
                _messageWindows.CymenexMessageOkay(ViewModelStrings.EXPORT, ViewModelStrings.EXPORT_FAILED);
            }
        }
        
        /// <summary>
        /// Runs the import on a worker task. When samples come back, an indeterminate progress
        /// dialog stays open while InsertSamples runs on another worker. Any error in the returned
        /// tuple is then shown, and each sample in the final tuple is reloaded by id.
        /// </summary>
        private async void ImportSample(object param)
        {
            _sampleInfoVm?.CloseInfoWindow(new object());
            // The initial tuple is empty and flagged as an error. The worker task replaces it with
            // the controller's result.
            var samples = new Tuple<List<Sample>, ERR>(new List<Sample>(), new ERR(false) { IsAnError = true});
            await Task.Factory.StartNew(() =>
            {
                samples = SampleController.ImportSamples(!_spectrometerViewModel.EngJsonAvailable);
            });

            if (samples.Item1.Count > 0)
            {
                MessageWindowViewModel messageViewModel = new MessageWindowViewModel()
                {
                    IsIndeterminate = true,
                    TitleDecorator = new WpfTextDecorator()
                    {
                        Text = ViewModelStrings.SAMPLE_IMPORT,
                        FontWeight = System.Windows.FontWeights.Bold,
                        FontSize = 20
                    },
                    MessageDecorator = new WpfTextDecorator()
                    {
                        Text = ViewModelStrings.SAMPLE_IMPORT_MESSAGE,
                        FontWeight = System.Windows.FontWeights.SemiBold,
                        FontSize = 14
                    },
                    AffirmativeVisibility = false,
                    ProgressVisible = true
                };
                _dialogService.Show(this, messageViewModel);

                await Task.Factory.StartNew(() =>
                {
                    // InsertSamples returns a new tuple, and the error check and reload loop below
                    // use that result, not the raw import.
                    samples = SampleController.InsertSamples(samples);
                });

                messageViewModel.CloseDialog();
            }

            if (samples.Item2.IsAnError)
            {
                _messageWindows.CymenexMessageOkay(ViewModelStrings.IMPORT, samples.Item2.ErrorMessage);
            }

            if (SampleController != null && samples.Item1.Count > 0)
            {
                foreach (var item in samples.Item1)
                {
                    UpdateSample(item.SampleId);
                }
            }
            updateCommandsEnabled();
        }

        /// <summary>
        /// Asks for confirmation, deletes every selected sample, then reloads each id. A deleted id
        /// no longer exists, so UpdateSample only removes it from the list.
        /// </summary>
        private void DeleteSample(object param)
        {
            _sampleInfoVm?.CloseInfoWindow(new object());
            if (_messageWindows.CymenexMessageOkayCancel(ViewModelStrings.SAMPLE_DELETE, ViewModelStrings.SAMPLE_DELETE_QUESTION))
            {
                foreach (SampleAdapter sample in SelectedSamples)
                {
                    SampleController.DeleteSample(sample.Sample);
                }
                // Iterates a copy because UpdateSample ends in SetActiveToId, which clears and
                // refills SelectedSamples. Enumerating the live list would fail when it changes.
                foreach (SampleAdapter item in new List<SampleAdapter>(SelectedSamples))
                {
                    UpdateSample(item.SampleId);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread, started from the login handler. It reads all samples newest
        /// first off the UI thread, then applies them synchronously through Dispatcher.Invoke,
        /// because the collections and grid belong to the UI thread.
        /// </summary>
        private void UpdateSamplesAsync()
        {
            List<SampleAdapter> samples = new List<SampleAdapter>();

            samples = SampleController.GetAll().OrderByDescending(n => n.DateTime).ToList();

            _mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                DataGridSamples = new ObservableCollection<SampleAdapter>(samples);
                Samples.Clear();
                _selectedSamples.Clear();
                foreach (var item in DataGridSamples)
                {
                    Samples.Add(item);
                }
                // Selects and draws the newest sample and activates the first grid record. This
                // expects the grid records to already reflect the new collection.
                if (DataGridSamples.Any())
                {
                    _selectedSamples.Add(DataGridSamples.First());
                    _selectedSample = _selectedSamples.First();
                    _svUc.DataChart.ViewModel.AddSeries(_selectedSamples);
                    _svUc.DataGrid.Records[0].IsActive = true;
                    _svUc.DataGrid.Focus();
                }
                updateCommandsEnabled();
                OnNamedPropertyChanged(nameof(Samples));
            }));
        }

        /// <summary>
        /// Reloads one sample by id. It removes the first list entry with that id, then adds a
        /// freshly loaded copy if the controller still has the sample. For example, a re-signed
        /// sample is swapped for its new state, and a deleted one just disappears.
        /// </summary>
        private void UpdateSample(Guid sampleId)
        {
            foreach (var item in Samples)
            {
                if (item.SampleId == sampleId)
                {
                    Samples.Remove(item);
                    // The break is required: removing from the collection while the foreach
                    // continues would throw.
                    break;
                }
            }
            
            SampleAdapter loadedSample = SampleController.SampleExists(sampleId) ? SampleController.Load(sampleId) : null;
            if (loadedSample != null)
            {
                Samples.Add(loadedSample);
            }

            // The grid collection is rebuilt newest first and the chart is cleared. SetActiveToId
            // then redraws the restored selection.
            DataGridSamples = new ObservableCollection<SampleAdapter>(Samples.OrderByDescending(n => n.DateTime));
            _svUc.DataChart.ViewModel.ClearAllSeries();
            if (DataGridSamples.Any())
            {
                SetActiveToId(_selectedSample);
            }

            updateCommandsEnabled();
            OnNamedPropertyChanged(nameof(Samples));
        }

        /// <summary>
        /// Clears every record's active flag, then re-highlights the record whose SampleId matches
        /// the given sample, matched by id because the adapter objects were replaced. The selection
        /// and chart are set from the data presenter's selected item. If the given sample is null,
        /// the first record is used instead.
        /// </summary>
        private void SetActiveToId(SampleAdapter oldSelectedSample)
        {
            foreach (Record item in _svUc.DataGrid.Records)
            {
                item.IsActive = false;
            }
            if (oldSelectedSample != null)
            {
                List<Record> recordsList = _svUc.DataGrid.Records
                    .Where(x => ((x as DataRecord).DataItem as SampleAdapter).SampleId == oldSelectedSample.SampleId).ToList();

                // With no matching record, such as after the focus sample was deleted, the
                // selection is left as is and the chart stays cleared.
                if (recordsList != null && recordsList.Count > 0)
                {
                    recordsList.First().IsActive = true;
                    recordsList.First().IsSelected = true;
                    SelectedSamples.Clear();
                    SelectedSamples.Add(recordsList.First().DataPresenter.SelectedDataItem as SampleAdapter);
                    _selectedSample = _selectedSamples.First();
                    _svUc.DataChart.ViewModel.AddSeries(SelectedSamples);
                }
            }
            else if (DataGridSamples.Any())
            {
                SelectedSamples.Add(DataGridSamples.First());
                _selectedSample = _selectedSamples.First();
                _svUc.DataChart.ViewModel.AddSeries(SelectedSamples);
                _svUc.DataGrid.Records[0].IsActive = true;
            }
            _svUc.DataGrid.Focus();
        }

        /// <summary>
        /// These four properties are computed without setters, so bindings re-read them only when
        /// this raises their names.
        /// </summary>
        private void updateCommandsEnabled()
        {
            OnNamedPropertyChanged(nameof(ExportSampleEnable));
            OnNamedPropertyChanged(nameof(CanDeleteSample));
            OnNamedPropertyChanged(nameof(SignSample1Enabled));
            OnNamedPropertyChanged(nameof(SignSample2Enabled));
        }

        /// <summary>
        /// Public so other components can push a sample id to reload. The handler casts args.Data
        /// to Guid and calls UpdateSample with it.
        /// </summary>
        public void RefreshItemsListener(ThreadedEvent<TypedEventArgs<object>> source)
        {
            WeakEventManager<ThreadedEvent<TypedEventArgs<object>>, TypedEventArgs<object>>.AddHandler(source, "Event", RefreshItemsHandler);
        }

        private void RefreshItemsHandler(object sender, TypedEventArgs<object> args)
        {
            UpdateSample((Guid)args.Data);
        }

        /// <summary>
        /// Writes one PDF summary for all selected samples, newest first. The default file name is
        /// the summary-report string plus the UTC time as two-digit year, month, day, hour, minute
        /// and second joined by underscores. If the save dialog returns an error, no report is
        /// written.
        /// </summary>
        private void GenerateMultiReport(object param)
        {
            if (SelectedSamples != null && SelectedSamples.Any())
            {
                var reportGenerator = new ReportGenerator();
                RecordHandler rH = new RecordHandler();
                string start = $"{ReportStrings.SummaryReport}_{DateTime.UtcNow.ToString("yy_MM_dd_HH_mm_ss")}";
                if (rH.SaveReportDialog(new ERR(false), start).IsAnError)
                {
                    return;
                }

                // The path comes from RecordHandler's static LastSaveFilePath, which this code
                // reads right after the save dialog.
                reportGenerator.PDFMultiSampleReport(RecordHandler.LastSaveFilePath,
                    SelectedSamples.OrderByDescending(sample => sample.DateTime).ToList());
            }
        }

        #endregion
    }
}
