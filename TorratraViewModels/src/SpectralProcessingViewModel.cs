/*
 * A WPF view model that applies baseline correction or Savitzky-Golay smoothing to one selected
 * spectrum and draws the result on a shared chart. Commands receive the selection as a
 * List<SpectrumItem> parameter. Baseline and SavitzkyGolaySmooth build a preview in
 * CurrentBaselinedItem or ProcessedItem and replace the chart's series. ApplyBaseline and
 * ApplySmooth rerun that preview and then add a copy of it to the first spectrum's parent. Exit
 * redraws the untouched source spectrum, and the settings properties raise change notifications
 * for bound controls.
 */
using System;
using System.Linq;
using System.Windows;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;
using Torratra.Processing;

namespace Torratra.ViewModels
{
    public class SpectralProcessingViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed as the source name to every SystemLogger.Exception call in this class.
        /// </summary>
        private const string Logger = "Torratra.ViewModels.SpectralProcessingViewModel";
        private int _baselineWidth;
        private bool _overlayOriginal;
        private Visibility _baselineSaveVisibility;
        private bool _overlayBaseline;
        private int _points;
        private int _polynomialOrder;
        /// <summary>
        /// Every spectrum from every group handed to LoadLocalLibraries, flattened into one list;
        /// it stays null until a non-empty collection arrives.
        /// </summary>
        private System.Collections.Generic.List<SpectrumItem> _loadedLocalLibraries;

        public SpectralProcessingViewModel()
        {
            // Only Baseline and ApplyBaseline get CanExecute predicates here.
            BaselineCommand = new RelayCommand<Object>(Baseline, CanBaseline);
            ExitCommand = new RelayCommand<Object>(Exit);
            ApplyBaselineCommand = new RelayCommand<Object>(ApplyBaseline, CanApplyBaseline);
            ApplySmoothCommand = new RelayCommand<object>(ApplySmooth);
            SmoothCommand = new RelayCommand<object>(SavitzkyGolaySmooth);
            LoadLocalLibrariesCommand = new RelayCommand<object>(LoadLocalLibraries);
            // Default settings are a baseline width of 115, a smoothing Points of 5 and a
            // polynomial order of 3. The save control starts hidden, so ApplyBaseline is disabled
            // until a preview exists.
            BaselineWidth = 115;
            BaselineSaveVisibility = Visibility.Hidden;
            OverlayOriginal = false;
            OverlayBaseline = false;
            Points = 5;
            PolynomialOrder = 3;

        }

        
        /// <summary>
        /// A parameter of another type, or an empty collection, leaves the previous list as it was.
        /// A non-empty collection replaces the list; for example, groups holding 3 and 4 spectra
        /// give a list of 7.
        /// </summary>
        private void LoadLocalLibraries(object param)
        {
            var collection = param as System.Collections.ObjectModel.ObservableCollection<SpectrumGroup>;
            if (collection != null && collection.Any())
            {
                _loadedLocalLibraries = new System.Collections.Generic.List<SpectrumItem>();
                foreach(var spectrumGroup in collection)
                {
                    foreach (var spectrum in spectrumGroup.Spectra)
                    {
                        _loadedLocalLibraries.Add(spectrum);
                    }
                }
            }
        }

        /// <summary>
        /// Set from outside this class; the baseline, smoothing and exit paths draw on it, and
        /// CanBaseline requires it to be non-null.
        /// </summary>
        public DataCharts AcquisitionDataChart { get; set; }
        public int BaselineWidth
        {
            get
            {
                return _baselineWidth;
            }
            set
            {
                _baselineWidth = value;
                OnPropertyChanged("BaselineWidth");
            }
        }

        public bool OverlayOriginal
        {
            get { return _overlayOriginal; }
            set
            {
                _overlayOriginal = value;
                OnPropertyChanged("OverlayOriginal");
            }
        }
        public bool OverlayBaseline
        {
            get { return _overlayBaseline; }
            set
            {
                _overlayBaseline = value;
                OnPropertyChanged("OverlayBaseline");
            }
        }

        public Visibility BaselineSaveVisibility
        {
            get { return _baselineSaveVisibility; }
            set
            {
                _baselineSaveVisibility = value;
                OnPropertyChanged("BaselineSaveVisibility");
            }
        }

        /// <summary>
        /// CurrentBaselinedItem is the latest baseline-corrected preview and CurrentItem is its
        /// source. ProcessedItem holds whichever ran last: the smoothed result or the drawn
        /// baseline curve.
        /// </summary>
        internal SpectrumItem CurrentBaselinedItem { get; set; }
        internal SpectrumItem CurrentItem { get; set; }
        internal SpectrumItem ProcessedItem { get; set; }

        public int Points
        {
            get { return _points; }
            set
            {
                _points = value;
                OnPropertyChanged("Points");
            }
        }

        public int PolynomialOrder
        {
            get { return _polynomialOrder; }
            set
            {
                _polynomialOrder = value;
                OnPropertyChanged("PolynomialOrder");
            }
        }

        /// <summary>
        /// The chart is left as it is when no source spectrum has been processed, the source has no
        /// intensities, or there is no chart. Exceptions are logged and not rethrown.
        /// </summary>
        internal void Exit(object param)
        {
            try
            {
                //Cleanup the charts and reset it to how it was before the baseline...
                if (CurrentItem != null &&
                    CurrentItem.Intensities.Any() &&
                    AcquisitionDataChart != null)
                {
                    AcquisitionDataChart.ClearAllSeries();
                    AcquisitionDataChart.AddSeries(CurrentItem, XaxisTitles.Wavenumbers, false, 1);
                }
            }
            catch (Exception exception)
            {
                SystemLogger.Exception(Logger, "Exit", exception);
            }
        }

        /// <summary>
        /// Smoothing is rerun first, so the saved item matches the current Points and
        /// PolynomialOrder. The copy gets a UTC timestamp and a comment naming the source spectrum.
        /// </summary>
        internal void ApplySmooth(object param)
        {
            SavitzkyGolaySmooth(param);
            var spectra = param as System.Collections.Generic.List<SpectrumItem>;
            if (spectra != null && spectra.Any() && ProcessedItem != null && spectra[0] != null)
            {
                var saveItem = new SpectrumItem(ProcessedItem)
                {
                    AcquireDateTime = DateTime.UtcNow,
                    Comment = string.Format("Original: {0}", spectra[0].Name)
                };
                // The saved result becomes a sibling of the source under the same parent.
                spectra[0].Parent.AddChild(saveItem);
            }
        }

        internal void SavitzkyGolaySmooth(object param)
        {
            var spectra = param as System.Collections.Generic.List<SpectrumItem>;
            if (spectra != null && spectra.Any() && spectra[0] != null)
            {
                CurrentItem = spectra[0];
     
                // The spectrum is converted to a double array by a cast defined on SpectrumItem.
                // Points is passed for both window arguments, and the intensity count sets the
                // length.
                var temp = Smoothing.SavitzkyGolay((double[])CurrentItem, Points, Points, 0, PolynomialOrder,
                    CurrentItem.Intensities.Count);
                ProcessedItem = new SpectrumItem();
                ProcessedItem.CopyDoubles(temp);
                // The name records the settings; for example, Points 5 and order 3 give
                // "S-G_Smoothed_Points:5_PolyOrder:3".
                ProcessedItem.Name = string.Format("S-G_Smoothed_Points:{0}_PolyOrder:{1}", Points, PolynomialOrder);
                // Copying the first wavenumber keeps the smoothed curve on the same x-axis start
                // as its source.
                ProcessedItem.FirstWavenumber = CurrentItem.FirstWavenumber;

                    // Only the smoothed curve is shown afterwards; the source series is cleared.
                    AcquisitionDataChart.ClearAllSeries();
                    AcquisitionDataChart.AddSeries(ProcessedItem, XaxisTitles.Wavenumbers, false, 1);
                
            }
        }

        /// <summary>
        /// A null or empty list does nothing. A null first entry only hides the save control.
        /// Failures are logged and not rethrown.
        /// </summary>
        internal void Baseline(object param)
        {
            try
            {
                var spectra = param as System.Collections.Generic.List<SpectrumItem>;
                if (spectra != null && spectra.Any())
                {
                    if (spectra[0] != null)
                    {
                        CurrentItem = spectra[0];

                        // Baseline points come from the intensities and BaselineWidth, are
                        // linearly interpolated and converted to a float list. The same list
                        // serves both the subtraction and the optional overlay.
                        var baselinePoints =
                            SpectralMath.ConvertToListFloat(
                                SpectralMath.LinearInterpolator(
                                    SpectralMath.CalculateBaselinePoints(CurrentItem.Intensities, BaselineWidth)));

                        // The name carries the width; for example, a source named Sample at width
                        // 115 becomes "Sample_BASELINED_115". Parent is copied so the preview
                        // belongs to the source's group.
                        CurrentBaselinedItem = new SpectrumItem
                        {
                            Name = CurrentItem.Name + "_BASELINED_" + BaselineWidth,
                            FirstWavenumber = CurrentItem.FirstWavenumber,
                            Baselined = true,
                            Parent = CurrentItem.Parent,
                            Intensities =
                                DeepClone.CloneObject(SpectralMath.SubtractWithOffset(CurrentItem.Intensities,
                                    baselinePoints, 100))
                        };
                        // Showing the save control is one of the conditions CanApplyBaseline
                        // checks.
                        BaselineSaveVisibility = Visibility.Visible;
                        // With OverlayOriginal the source and corrected spectra are drawn
                        // together. OverlayBaseline has an effect only inside this branch.
                        if (OverlayOriginal)
                        {
                            AcquisitionDataChart.ClearAllSeries();
                            AcquisitionDataChart.AddSeries(CurrentItem, XaxisTitles.Wavenumbers, false, 1);
                            AcquisitionDataChart.AddSeries(CurrentBaselinedItem, XaxisTitles.Wavenumbers, false, 1);

                            if (OverlayBaseline)
                            {
                                // This replaces ProcessedItem, so an earlier smoothing result is
                                // no longer held.
                                ProcessedItem = new SpectrumItem
                                {
                                    Intensities = baselinePoints,
                                    FirstWavenumber = CurrentBaselinedItem.FirstWavenumber,
                                    Name = "BASELINE"
                                };
                                AcquisitionDataChart.AddSeries(ProcessedItem, XaxisTitles.Wavenumbers, false, 1);

                            }
                        }
                        else
                        {
                            AcquisitionDataChart.ClearAllSeries();
                            AcquisitionDataChart.AddSeries(CurrentBaselinedItem, XaxisTitles.Wavenumbers, false, 1);

                        }
                    }
                    else
                    {
                        // Hiding the save control makes CanApplyBaseline return false.
                        BaselineSaveVisibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception exception)
            {
                SystemLogger.Exception(Logger, "Baseline", exception);
            }
        }

        /// <summary>
        /// Baseline is rerun so the saved copy reflects the current width and selection. The copy
        /// is stamped with local time.
        /// </summary>
        internal void ApplyBaseline(object param)
        {
            try
            {
                Baseline(param);
                var spectra = param as System.Collections.Generic.List<SpectrumItem>;

                if (spectra != null && CurrentItem != null)
                {
                    var saveItem = new SpectrumItem(CurrentBaselinedItem) {AcquireDateTime = DateTime.Now};
                    spectra[0].Parent.AddChild(saveItem);
                }
            }
            catch (Exception exception)
            {
                // Logged under the name "SaveBaseline".
                SystemLogger.Exception(Logger, "SaveBaseline", exception);
            }
        }

        #region Commands

        public RelayCommand<object> BaselineCommand { get; set; }

        /// <summary>
        /// True only when exactly one non-null spectrum is selected and a chart is set. Any
        /// exception is logged and yields false.
        /// </summary>
        internal bool CanBaseline(object o)
        {
            var result = false;
            try
            {
                var spectra = o as System.Collections.Generic.List<SpectrumItem>;
                if (spectra != null && spectra.Any() && 
                    AcquisitionDataChart != null && spectra.Count == 1 && spectra[0] != null)
                {
                    result = true;
                }
            }
            catch (Exception exception)
            {
                SystemLogger.Exception(Logger, "CanBaseline", exception);
            }
            return result;
        }

        public RelayCommand<object> ExitCommand { get; set; }

        public RelayCommand<object> ApplyBaselineCommand { get; set; }

        public RelayCommand<object> ApplySmoothCommand { get; set; }

        /// <summary>
        /// True only when a preview with intensities exists and its save control is visible. Unlike
        /// CanBaseline, an exception is logged and then rethrown.
        /// </summary>
        internal bool CanApplyBaseline(object o)
        {
            try
            {
                return CurrentBaselinedItem != null &&
                       CurrentBaselinedItem.Intensities.Any() &&
                       BaselineSaveVisibility == Visibility.Visible;
            }
            catch (Exception exception)
            {
                SystemLogger.Exception(Logger, "CanSaveBaseline", exception);
                throw;
            }
        }

        public RelayCommand<object> SmoothCommand { get; set; }

        public RelayCommand<object> LoadLocalLibrariesCommand { get; set; }


        public RelayCommand<object> RunMixtureAnalysisCommand { get; set; }

        /// <summary>
        /// True only when LoadLocalLibraries has stored at least one spectrum.
        /// </summary>
        private bool CanRunMixtureAnalysis(object o)
        {
            return _loadedLocalLibraries != null && _loadedLocalLibraries.Any();
        }
        #endregion
    }
}
