/*
 * Backs the results tab: a verification list holding the sample itself, an identification list of
 * its results, and a chart of the selected results. Construction order matters. InitUi creates the
 * user control and picks the first result as the initial selection, InitRelayCommands wires the
 * selection command, and UpdateChart then draws. The chart's overlay checkbox calls UpdateChart
 * again through OverlayFunc, and a selection change refills the selected list and redraws.
 */
using System.Collections.Generic;
using System.Linq;
using ComplianceWpf.Resources;
using ComplianceWpf.WpfObjects;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using Torratra.Processing;
using WpfComponents.BaseWpfControls;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.UserControls.Info;

namespace ComplianceWpf.ViewModels
{
    public class SampleResultsViewModel : ViewModelBase
    {
        /// <summary>
        /// The sample's Results list is the same list exposed as IdentificationResults.
        /// </summary>
        private readonly Torratra.DataTypes.Sample.Sample _sample;

        private WpfCheckBoxWithLabelDecorator _overlaySampleDecorator;
        /// <summary>
        /// Stays null when the sample has no results; otherwise it holds the results currently
        /// drawn on the chart.
        /// </summary>
        private List<SampleResult> _selectedResults;

        public SampleResultsViewModel(Torratra.DataTypes.Sample.Sample sample)
        {
            _sample = sample;
            InitUi();
            InitRelayCommands();
            UpdateChart();
        }

        public RelayCommand<object> SelectedSamplesChangedCommand { get; set; }

        public CymenexCheckBoxWithLabel OverlayCheckbox { get; private set; }

        public DataChartsUc ResultsDataChart { get; private set; }

        public SampleResultsUc ResultsUserControl { get; private set; }

        public string VerificationText { get; private set; }

        public string IdentificationText { get; private set; }

        public List<SampleResult> IdentificationResults { get; set; }
        public List<SampleAdapter> VerificationResult { get; set; }

        /// <summary>
        /// Verification exists only when the sample carries a p-value result.
        /// </summary>
        public bool VerificationVisible => _sample.PValueResult != null;
        public bool IdentificationVisible => _sample.Results.Any();


        private void InitUi()
        {
            ResultsUserControl = new SampleResultsUc { DataContext = this };
            IdentificationResults = _sample.Results;

            VerificationResult = new List<SampleAdapter>();
            // A one-item list, so the verification view can bind the sample like any other list;
            // the adapter is built with its other two arguments null.
            VerificationResult.Add(new SampleAdapter(_sample, null, null));

            VerificationText = SampleInfoStrings.Verification;
            IdentificationText = SampleInfoStrings.Identification;

            // The chart's detail pane and normalise options are hidden; its overlay checkbox is
            // relabelled and redraws through UpdateChart.
            ResultsUserControl.ResultsDataChart.ViewModel.DetailPaneCheckbox.Visible = false;
            ResultsUserControl.ResultsDataChart.ViewModel.OverlayCheckbox.TextDecorator.Text = SampleInfoStrings.OverlaySample;
            ResultsUserControl.ResultsDataChart.ViewModel.OverlayFunc = UpdateChart;
            ResultsUserControl.ResultsDataChart.ViewModel.NormalizeCheckbox.Visible = false;

            _overlaySampleDecorator = new WpfCheckBoxWithLabelDecorator {TextDecorator = {Text = SampleInfoStrings.OverlaySample}};
            OverlayCheckbox = new CymenexCheckBoxWithLabel {  Width = 120, Margin = new System.Windows.Thickness(0) };
            
            // ?. makes the test false when Results is null; only the first result is selected at
            // first.
            if (_sample.Results?.Count > 0)
            {
                _selectedResults = new List<SampleResult> { _sample.Results?[0] };
            }/////end if

        }///end InitUi()

        private void InitRelayCommands()
        {
            SelectedSamplesChangedCommand = new RelayCommand<object>(SelectedSamplesChanged);
        }///end InitRelayCommands()

        private bool UpdateChart()
        {
            // Cleared on every redraw so series from earlier selections do not pile up.
            ResultsUserControl.ResultsDataChart.ViewModel.ClearAllSeries();
            if (_selectedResults != null && _selectedResults.Any())
            {
                var overlay = ResultsUserControl.ResultsDataChart.ViewModel.OverlayCheckbox.CheckBoxDecorator.IsChecked;
                if (overlay)
                {
                    //If we are overlaying the SampleResult has no intensities, so it is empty.  We need to construct the spectrum the sample by:
                    var processSample = new SampleResult
                    {
                        Intensities = _sample.Intensities,  //using the sample Intensities.
                        FirstWavenumber = _sample.FirstWavenumber,
                        Name = _sample.Name
                    };
                    var si = _sample.ToSpectrumItem();
                    // The sample's raw intensities are replaced by the baseline output computed
                    // over the whole spectrum.
                    processSample.Intensities = SpectralMath.Baseline(si, si.IntensitiesCount);
                    
                    
                    // The sample goes in at index 0 so it is the first series, and is removed
                    // after AddSeries so the selection again holds only results; each redraw
                    // builds it anew.
                    _selectedResults.Insert(0, processSample);
                }
                ResultsUserControl.ResultsDataChart.ViewModel.AddSeries(_selectedResults, false);
                if (overlay)
                {
                    _selectedResults.RemoveAt(0);
                }
            }/////end if

            return true;
        }///end UpdateChart()

        private void SelectedSamplesChanged(object param)
        {
            _selectedResults.Clear();
            // The converter turns the view's selected items into SampleResult objects.
            _selectedResults.AddRange(ConvertViewItems.SelectedSampleResultsConverter(param));
            UpdateChart();
        }///end SelectedSamplesChanged()
    }
}
