/*
 * Runs one non-modal popup that shows a sample's details across tabs for sample data, acquisition,
 * results, signatures and reference spectrum. InitInfoWindow records the adapter. If the window is
 * already loaded it refreshes the tab contents in place; otherwise it creates, fills and shows a
 * new window, so picking another sample while the popup is open never opens a second one. Each
 * update builds a new SampleDataViewModel and hands it the signatures fetched for the signatures
 * tab, which it later passes to the report generators. The sample controller is looked up from the
 * ComplianceController singleton on every access.
 */
using System.Linq;
using System.Windows;
using ComplianceWpf.Resources;
using ComplianceWpf.WpfObjects;
using Controllers;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.SubWindows;
using WpfComponents.UserControls.Info;
using SampleController = Controllers.SampleController;

namespace ComplianceWpf.ViewModels
{
    /// <summary>
    /// Handles displaying/updating the Sample Info Window
    /// </summary>
    public class SampleInfoViewModel : ViewModelBase
    {
        #region [PRIVATE FIELDS]

        /// <summary>
        /// Owner of the popup, used to centre it and tie it to the main window.
        /// </summary>
        private readonly Window _mainWindow;
        /// <summary>
        /// Null until the first InitInfoWindow call. It is kept after the window closes, so callers
        /// test IsLoaded as well as null.
        /// </summary>
        private GenericPopupWindow _infoWindow;
        /// <summary>
        /// Tab control placed in the popup. It is reused while one window stays open and reset only
        /// when a new window is created.
        /// </summary>
        private SampleInfoUc _sampleInfoUc;
        /// <summary>
        /// Sample shown by the popup; set by InitInfoWindow before any update reads it.
        /// </summary>
        private SampleAdapter _currentAdapter;
        /// <summary>
        /// Bound tab index. It is reset to the first tab only when a new window is made, so
        /// refreshing an open window keeps the user's tab.
        /// </summary>
        private int _infoWindowTabSelected;
        private SampleDataViewModel _sampleDataVm;

        /// <summary>
        /// Event Source for triggering the Spectra List should be updated
        /// </summary>
        public EventSource UpdateSamplesListEvent;

        #endregion [PRIVATE FIELDS]



        #region [CONSTRUCTOR]

        /// <summary>
        /// Only stores the owner; commands, window and content are all built later by
        /// InitInfoWindow.
        /// </summary>
        public SampleInfoViewModel(Window mainWindow)
        {
            _mainWindow = mainWindow;
        }///end ctor()
        
        #endregion [CONSTRUCTOR]



        #region [PUBLIC PROPERTIES]

        private SampleController SampleController
        {
            // Yields null instead of throwing when the singleton is invalid or has no sample
            // controller, which is why UpdateInfoWindow calls it with ?.
            get { return ComplianceController.SingletonValid() && ComplianceController.Singleton().SampleController != null ? ComplianceController.Singleton().SampleController : null; }
        }

        /// <summary>
        /// Both commands are created in InitInfoWindow and both run CloseInfoWindow.
        /// </summary>
        public RelayCommand<object> CancelButtonCommand { get; set; }
        public RelayCommand<object> WindowClosedCommand { get; set; }

        public SampleDataViewModel SampleDataVm
        {
            get
            {
                return _sampleDataVm;
            }

            set
            {
                _sampleDataVm = value;
                // Notifies bindings because UpdateInfoWindow swaps in a new instance for every
                // sample shown.
                OnPropertyChanged("SampleDataVm");
            }
        }

        public int InfoWindowTabSelected
        {
            get
            {
                return _infoWindowTabSelected;
            }

            set
            {
                _infoWindowTabSelected = value;
                OnPropertyChanged("InfoWindowTabSelected");
            }
        }

        #endregion



        #region [PUBLIC METHODS]

        /// <summary>
        /// Determine if the InfoWindow is visible and close it if so
        /// </summary>
        public void CloseInfoWindow(object o)
        {
            // A closed window reports IsLoaded false, so a window already closed is not closed
            // again.
            if (_infoWindow != null && _infoWindow.IsLoaded)
            {
                _infoWindow.Close();
            }///end if
        }///end CloseInfoWindow()

        public void InitInfoWindow(SampleAdapter sampleAdapter)
        {
            _currentAdapter = sampleAdapter;
            CancelButtonCommand = new RelayCommand<object>(CloseInfoWindow);
            WindowClosedCommand = new RelayCommand<object>(CloseInfoWindow);
            // Window already open: only the content is rebuilt for the new adapter, keeping the
            // selected tab and window position.
            if (_infoWindow != null && _infoWindow.IsLoaded)
            {
                UpdateInfoWindow();
                return;
            }

            // A new window always opens on the first tab.
            InfoWindowTabSelected = 0;
            CreateInfoWindow();
            UpdateInfoWindow();
            // Show rather than ShowDialog, so the main window stays usable while the popup is
            // open.
            _infoWindow?.Show();
        }///end InitInfoWindow()


        private void CreateInfoWindow()
        {
            // Makes UpdateInfoWindow build a fresh tab control for this new window instead of
            // reusing the previous window's control.
            _sampleInfoUc = null;
            // Size starts at its minimum of 600 by 615, so the window can grow but not shrink.
            // Sharing the application resources lets application-level styles resolve inside the
            // popup.
            _infoWindow = new GenericPopupWindow(this)
            {
                Owner = _mainWindow,   
                Width = 600,
                Height = 615,
                MinWidth = 600,
                MinHeight = 615,
                Title = SampleInfoStrings.SampleInfo,
                IsMinButtonEnabled = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = this,
                Resources = Application.Current.Resources

            };

        }///end CreateInfoWindow()

        private void UpdateInfoWindow()
        {
            // The tab control is built once per window and reused across samples; only its tab contents are
            // replaced.
            if (_sampleInfoUc == null)
            {
                _sampleInfoUc = new SampleInfoUc();
                // On builds other than Velvivel the signatures tab stays collapsed for good; the
                // branch below only sets it visible on Velvivel builds.
                if (!GlobalParams.IsVelvivel)
                {
                    _sampleInfoUc.SampleInfoUc_SignaturesTabItem.Visibility = Visibility.Collapsed;
                }
            }

            // A fresh view model per update, so texts and dirty flags start from the current
            // sample rather than the previous one.
            SampleDataVm = new SampleDataViewModel(_currentAdapter);
            _sampleInfoUc.SampleInfoUc_SampleTabItem.Content = SampleDataVm.UserControl;



            var sampleAcquisition = new SampleAcquisitionViewModel(_currentAdapter);
            _sampleInfoUc.SampleInfoUc_AcquisitionTabItem.Content = sampleAcquisition.UserControl;

            // The results tab has content when there are identification results or a verification
            // p-value, the same two conditions SampleResultsViewModel uses for its visibility
            // flags.
            if (_currentAdapter.Sample.Results.Any() || _currentAdapter.Sample.PValueResult != null)
            {
                var sampleResults = new SampleResultsViewModel(_currentAdapter.Sample);
                _sampleInfoUc.SampleInfoUc_ResultsTabItem.Content = sampleResults.ResultsUserControl;
                _sampleInfoUc.SampleInfoUc_ResultsTabItem.Visibility = Visibility.Visible;
            }
            else
            {
                // With no results, a centred placeholder replaces the content, and the tab's
                // visibility is left as it was.
                var noResultLabel = new System.Windows.Controls.Label
                {
                    Content = SampleInfoStrings.NoResults,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                _sampleInfoUc.SampleInfoUc_ResultsTabItem.Content = noResultLabel;
            }

            // Signatures are fetched only on Velvivel builds and only for samples whose level is
            // above NoSignifier. The same list is stored on SampleDataVm so a generated report
            // includes them.
            if (_currentAdapter.SignatureLevel > SignatureTypes.NoSignifier && GlobalParams.IsVelvivel)
            {
                var sigs = SampleController?.GetSignatures(_currentAdapter.Sample.SampleId);
                SampleDataVm.SampleSignatures = sigs;
                _sampleInfoUc.SampleInfoUc_SignaturesTabItem.Content = new SignaturesItemGrid((System.Collections.Generic.IEnumerable<object>)sigs);
                _sampleInfoUc.SampleInfoUc_SignaturesTabItem.Visibility = Visibility.Visible;
            }
            else
            {
                // Cleared so signatures from a previously shown sample cannot reach this sample's
                // report.
                SampleDataVm.SampleSignatures = null;
                var noSigLabel = new System.Windows.Controls.Label
                {
                    Content = SampleInfoStrings.NoSignatures,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                _sampleInfoUc.SampleInfoUc_SignaturesTabItem.Content = noSigLabel;
            }
            
            // A stored reference spectrum is charted as a SpectrumItem that takes the sample's
            // calibration flag and first wavenumber, so it is plotted against wavenumbers.
            if (_currentAdapter.Sample.SampleMetaData.ReferenceIntensities != null && _currentAdapter.Sample.SampleMetaData.ReferenceIntensities.Any())
            {
                var referenceUc = new SampleReferenceUc();
                var dataChart = new DataCharts(referenceUc.ReferenceDataChart, new Infragistics.Controls.Charts.Legend());
                var reference = new SpectrumItem
                {
                    Intensities = _currentAdapter.Sample.SampleMetaData.ReferenceIntensities,
                    Calibrated = _currentAdapter.Sample.OperatingProcedure.AcquisitionMethod.Calibrated,
                    FirstWavenumber = _currentAdapter.Sample.FirstWavenumber
                };
                dataChart.AddSeries(reference, XaxisTitles.Wavenumbers, false);
                dataChart.Chart.Visibility = Visibility.Visible;
                _sampleInfoUc.SampleInfoUc_ReferenceTabItem.Content = referenceUc;
            }
            else
            {
                var noReferenceLabel = new System.Windows.Controls.Label
                {
                    Content = SampleInfoStrings.NoReference,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                _sampleInfoUc.SampleInfoUc_ReferenceTabItem.Content = noReferenceLabel;
            }

            // Set last, after every tab has been filled.
            _infoWindow.Content = _sampleInfoUc;

        }///end UpdateInfoWindow()

        #endregion [PUBLIC METHODS]

    }///end class SampleInfoViewModel
}
