/*
 * Plots spectra in an Infragistics XamDataChart as line series over a category X axis and a
 * numeric Y axis, and acts as the view model for the option checkboxes and text readouts bound
 * beside the chart. The constructor hooks the supplied chart and legend for mouse tracking,
 * double-click zoom reset and Ctrl+C copy, then InitUi builds the decorators. Each AddSeries
 * overload turns one kind of spectrum record into DataSource points, creates axes when none exist,
 * raises the Y maximum and appends a series. OverlayMulti and the correlation overload clear the
 * chart and align every spectrum on one wavenumber range padded with NaN. Data, XAxis, YAxis,
 * XAxisMin and the range fields are shared state that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Infragistics.Controls.Charts;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using Torratra.Processing;
using WpfComponents.WpfStrings;
using Axis = Infragistics.Controls.Charts.Axis;
using CategoryXAxis = Infragistics.Controls.Charts.CategoryXAxis;
using LineSeries = Infragistics.Controls.Charts.LineSeries;
using Series = Infragistics.Controls.Charts.Series;
using Legend = Infragistics.Controls.Charts.Legend;
using Rect = System.Windows.Rect;

namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// Raises property-changed notifications through ViewModelBase only for the decorator
    /// properties, so a bound view picks up a replaced checkbox or text block; the chart and axis
    /// properties raise none.
    /// </summary>
    public class DataCharts : ViewModelBase
    {
        #region Commands

        /// <summary>
        /// Runs Copy; the constructor binds it to Ctrl+C on the chart's input bindings, so it fires
        /// only while the chart or an element inside it has keyboard focus.
        /// </summary>
        private RelayCommand<Object> CopyCommand { get; set; }

        /// <summary>
        /// Refreshes both coordinate readouts on every mouse move over the chart.
        /// </summary>
        private void ChartOnMouseMove(Object sender, MouseEventArgs e)
        {
            XandYCoordinates(e);
        }

        /// <summary>
        /// Snapshots the chart at its current layout size, truncated to whole pixels, at 96 DPI, so
        /// one bitmap pixel matches one device-independent unit. The command parameter is ignored.
        /// </summary>
        private void Copy(Object param)
        {
            if (Chart != null)
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((Int32) Chart.ActualWidth, (Int32) Chart.ActualHeight, 96d,
                    96d, PixelFormats.Pbgra32);
                rtb.Render(Chart);
                Clipboard.SetImage(rtb);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Source name passed to SystemLogger when the correlation and multi-overlay paths log a
        /// caught exception.
        /// </summary>
        private readonly String Logger = "Torratra.Helpers.DataCharts";

        /// <summary>
        /// Points of the series built by the latest add call; each call replaces it, and both
        /// Y-axis sizing helpers read it, so it must be filled before they run.
        /// </summary>
        private ObservableCollection<DataSource> Data { get; set; }
        /// <summary>
        /// Points of the matched spectrum in the two-series comparison overload, already scaled to
        /// the first spectrum's peak.
        /// </summary>
        private ObservableCollection<DataSource> SecondData { get; set; }

        private WpfCheckBoxWithLabelDecorator _peakCheckBox;
        private WpfCheckBoxWithLabelDecorator _overlayCheckbox;
        private WpfCheckBoxWithLabelDecorator _baselineCheckBox;
        private WpfCheckBoxWithLabelDecorator _normalizeCheckbox;
        private WpfCheckBoxWithLabelDecorator _legendCheckbox;
        private WpfCheckBoxWithLabelDecorator _detailPaneCheckbox;
        private WpfTextDecorator _coordinatesXText;
        private WpfTextDecorator _coordinatesYText;
        private WpfTextDecorator _information;
        private WpfTextDecorator _title;
        /// <summary>
        /// Callbacks installed on the checkboxes through the public setters; _peakFunc is also run
        /// whenever PeakThreshold changes.
        /// </summary>
        private Func<Boolean> _overlayFunc;
        private Func<Boolean> _normalizeFunc;
        private Func<Boolean> _baselineFunc;
        private Func<Boolean> _peakFunc;

        /// <summary>
        /// Setting this also installs the callback as the overlay checkbox's OnChecked handler, so
        /// it needs the checkbox that InitUi creates; on an instance built with the parameterless
        /// constructor OverlayCheckbox is null and the assignment throws NullReferenceException.
        /// </summary>
        public Func<Boolean> OverlayFunc
        {
            get { return _overlayFunc; }
            set
            {
                _overlayFunc = value;
                OverlayCheckbox.CheckBoxDecorator.OnChecked = _overlayFunc;
            }
        }

        /// <summary>
        /// Like OverlayFunc, pushes the callback into the normalize checkbox and relies on InitUi
        /// having created it.
        /// </summary>
        public Func<Boolean> NormalizeFunc
        {
            get { return _normalizeFunc; }
            set
            {
                _normalizeFunc = value;
                NormalizeCheckbox.CheckBoxDecorator.OnChecked = _normalizeFunc;
            }
        }

        /// <summary>
        /// Pushes the callback into the baseline checkbox; needs InitUi to have run first.
        /// </summary>
        public Func<Boolean> BaselineFunc
        {
            get { return _baselineFunc; }
            set
            {
                _baselineFunc = value;
                BaselineCheckBox.CheckBoxDecorator.OnChecked = _baselineFunc;
            }
        }

        /// <summary>
        /// Pushes the callback into the peak checkbox, and PeakThreshold changes call the same
        /// delegate.
        /// </summary>
        public Func<Boolean> PeakFunc
        {
            get { return _peakFunc; }
            set
            {
                _peakFunc = value;
                PeakCheckBox.CheckBoxDecorator.OnChecked = _peakFunc;
            }
        }

        /// <summary>
        /// InitUi sets this to DisplayLegend before the legend checkbox copies it; assigning a new
        /// delegate later does not change the checkbox's handler.
        /// </summary>
        public Func<Boolean> LegendFunc { get; set; }

        /// <summary>
        /// Same as LegendFunc for the detail-pane checkbox: the checkbox keeps the delegate it
        /// copied in InitUi.
        /// </summary>
        public Func<Boolean> DetailPaneFunc { get; set; }


        /// <summary>
        /// Must be set before any add, clear or coordinate method runs; only the constructor taking
        /// a chart sets it here.
        /// </summary>
        public XamDataChart Chart { get; set; }

        public Legend ChartLegend { get; set; }

        /// <summary>
        /// Replaced by SetAxis; series created afterwards bind to the current instance, and it
        /// joins Chart.Axes only when the chart has fewer than two axes.
        /// </summary>
        public CategoryXAxis XAxis { get; set; }

        public NumericYAxis YAxis { get; set; }

        /// <summary>
        /// First wavenumber of the plotted range; XandYCoordinates adds it to the category index
        /// under the mouse to form the X readout.
        /// </summary>
        public Int32 XAxisMin { get; set; }

        /// <summary>
        /// Upper X bound of the current axes; the single-spectrum overload compares it with a new
        /// spectrum's range to decide whether to rebuild the axes.
        /// </summary>
        public Int32 XAxisMax { get; set; }

        /// <summary>
        /// When null, the Y title falls back to GraphStrings.ARBITRARY_INTENSITY.
        /// </summary>
        public String YAxisTitle { get; set; }

        /// <summary>
        /// Gates the axis titles in most add overloads; InitUi turns it on.
        /// </summary>
        public Boolean ShowAxisTitles { get; set; }

        public Boolean InterpolatePeaks { get; set; }

        /// <summary>
        /// Writing this field directly skips the PeakFunc call that the PeakThreshold setter makes.
        /// </summary>
        public float _peakThreshold = 0;

        /// <summary>
        /// Each assignment re-runs the peak callback when one is installed; InitUi's starting value
        /// of 1 runs none because no callback exists yet.
        /// </summary>
        public float PeakThreshold
        {
            get { return _peakThreshold; }
            set
            {
                _peakThreshold = value;
                if (_peakFunc != null)
                {
                    _peakFunc();
                }
            }
        }

        /// <summary>
        /// Picked by the current series count modulo 10, so only the first ten entries are reached
        /// and the eleventh series gets Blue again; the same ten colours repeat five times.
        /// </summary>
        private readonly List<SolidColorBrush> _chartLineBrushes = new List<SolidColorBrush>
        {
            Brushes.Blue,
            Brushes.Green,
            Brushes.DarkRed,
            Brushes.Black,
            Brushes.OrangeRed,
            Brushes.Purple,
            Brushes.Brown,
            Brushes.Teal,
            Brushes.SlateBlue,
            Brushes.DarkGoldenrod,
            Brushes.Blue,
            Brushes.Green,
            Brushes.DarkRed,
            Brushes.Black,
            Brushes.OrangeRed,
            Brushes.Purple,
            Brushes.Brown,
            Brushes.Teal,
            Brushes.SlateBlue,
            Brushes.DarkGoldenrod,
            Brushes.Blue,
            Brushes.Green,
            Brushes.DarkRed,
            Brushes.Black,
            Brushes.OrangeRed,
            Brushes.Purple,
            Brushes.Brown,
            Brushes.Teal,
            Brushes.SlateBlue,
            Brushes.DarkGoldenrod,
            Brushes.Blue,
            Brushes.Green,
            Brushes.DarkRed,
            Brushes.Black,
            Brushes.OrangeRed,
            Brushes.Purple,
            Brushes.Brown,
            Brushes.Teal,
            Brushes.SlateBlue,
            Brushes.DarkGoldenrod,
            Brushes.Blue,
            Brushes.Green,
            Brushes.DarkRed,
            Brushes.Black,
            Brushes.OrangeRed,
            Brushes.Purple,
            Brushes.Brown,
            Brushes.Teal,
            Brushes.SlateBlue,
            Brushes.DarkGoldenrod
        };

        /// <summary>
        /// Hidden at start by InitUi; replacing the decorator raises a change notification so the
        /// bound view shows the new instance.
        /// </summary>
        public WpfCheckBoxWithLabelDecorator PeakCheckBox
        {
            get { return _peakCheckBox; }
            set
            {
                _peakCheckBox = value;
                OnPropertyChanged("PeakCheckBox");
            }
        }

        public WpfCheckBoxWithLabelDecorator OverlayCheckbox
        {
            get { return _overlayCheckbox; }
            set
            {
                _overlayCheckbox = value;
                OnPropertyChanged("OverlayCheckbox");
            }
        }

        public WpfCheckBoxWithLabelDecorator BaselineCheckBox
        {
            get { return _baselineCheckBox; }
            set
            {
                _baselineCheckBox = value;
                OnPropertyChanged("BaselineCheckBox");
            }
        }

        public WpfCheckBoxWithLabelDecorator NormalizeCheckbox
        {
            get { return _normalizeCheckbox; }
            set
            {
                _normalizeCheckbox = value;
                OnPropertyChanged("NormalizeCheckbox");
            }
        }

        public WpfCheckBoxWithLabelDecorator LegendCheckbox
        {
            get { return _legendCheckbox; }
            set
            {
                _legendCheckbox = value;
                OnPropertyChanged("LegendCheckbox");
            }
        }

        public WpfCheckBoxWithLabelDecorator DetailPaneCheckbox
        {
            get { return _detailPaneCheckbox; }
            set
            {
                _detailPaneCheckbox = value;
                OnPropertyChanged("DetailPaneCheckbox");
            }
        }

        /// <summary>
        /// Receives the "X: …" text from XandYCoordinates, or an empty string when the mouse is not
        /// over a plotted series.
        /// </summary>
        public WpfTextDecorator XCoordinates
        {
            get { return _coordinatesXText; }
            set
            {
                _coordinatesXText = value;
                OnPropertyChanged("XCoordinates");
            }
        }

        public WpfTextDecorator YCoordinates
        {
            get { return _coordinatesYText; }
            set
            {
                _coordinatesYText = value;
                OnPropertyChanged("YCoordinates");
            }
        }

        public WpfTextDecorator Information
        {
            get { return _information; }
            set
            {
                _information = value;
                OnPropertyChanged("Information");
            }
        }

        public WpfTextDecorator Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        #region Range Variables

        /// <summary>
        /// Inclusive wavenumber bounds of the union range built by the correlation overload and
        /// OverlayMulti; GetData walks them to align each spectrum.
        /// </summary>
        private Int32 _rangeLowEnd;
        private Int32 _rangeHighEnd;
        /// <summary>
        /// X axis title chosen by OverlayMulti and applied by AddSeriesForMulti.
        /// </summary>
        private String _xAxisTitles;
        /// <summary>
        /// Category items for the aligned paths: one zero-valued point per whole wavenumber from
        /// _rangeLowEnd to _rangeHighEnd, so every aligned series maps index i to the same
        /// wavenumber.
        /// </summary>
        private ObservableCollection<DataSource> _initialDataSource;

        #endregion

        #endregion

        #region Constructors



        /// <summary>
        /// Leaves Chart, the legend and every checkbox null; only the constructor taking a chart
        /// runs InitUi.
        /// </summary>
        public DataCharts()
        {
        }

        /// <summary>
        /// Hooks the chart and runs InitUi last, because InitUi writes to both Chart and
        /// ChartLegend.
        /// </summary>
        public DataCharts(XamDataChart xamDataChart, Legend chartLegend) : this()
        {
            Chart = xamDataChart;
            ChartLegend = chartLegend;

            // The command must exist before the KeyBinding is built around it.
            CopyCommand = new RelayCommand<object>(Copy);
            Chart.MouseDoubleClick += ChartOnMouseDoubleClick;
            Chart.MouseMove += ChartOnMouseMove;
            KeyBinding copy = new KeyBinding(CopyCommand, Key.C, ModifierKeys.Control);
            Chart.InputBindings.Add(copy);
            // A white background is drawn into the copied bitmap instead of leaving transparent
            // areas.
            Chart.Background = Brushes.White;
            InitUi();
        }

        /// <summary>
        /// Double-clicking anywhere on the chart undoes the horizontal and vertical zoom that
        /// InitUi enables.
        /// </summary>
        private void ChartOnMouseDoubleClick(Object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            Chart.ResetZoom();
        }

        /// <summary>
        /// LegendFunc and DetailPaneFunc are assigned before the checkboxes are built because the
        /// object initializers copy the delegate at creation; the overlay, normalize, baseline and
        /// peak checkboxes get handlers later through the public Func setters.
        /// </summary>
        private void InitUi()
        {
            Chart.CrosshairVisibility = Visibility.Visible;
            ChartLegend.Visibility = Visibility.Collapsed;
            ChartLegend.Orientation = Orientation.Vertical;
            ChartLegend.VerticalAlignment = VerticalAlignment.Top;
            ChartLegend.HorizontalAlignment = HorizontalAlignment.Right;
            Chart.Legend = ChartLegend;
            LegendFunc = DisplayLegend;
            DetailPaneFunc = DisplayDetailPane;
            ShowAxisTitles = true;
            Chart.HorizontalZoomable = true;
            Chart.VerticalZoomable = true;
            Chart.ResetZoom();
            PeakCheckBox = new WpfCheckBoxWithLabelDecorator { TextDecorator = { Text = GraphStrings.Peaks }, Visible = false };
            OverlayCheckbox = new WpfCheckBoxWithLabelDecorator { TextDecorator = { Text = GraphStrings.OVERLAY } };
            NormalizeCheckbox = new WpfCheckBoxWithLabelDecorator { TextDecorator = { Text = GraphStrings.NORMALIZE }, ToolTip = GraphStrings.NORMALIZE_TOOLTIP };
            BaselineCheckBox = new WpfCheckBoxWithLabelDecorator { TextDecorator = { Text = GraphStrings.Baseline }, Visible = false };
            LegendCheckbox = new WpfCheckBoxWithLabelDecorator { CheckBoxDecorator = { OnChecked = LegendFunc }, TextDecorator = { Text = GraphStrings.LEGEND } };
            DetailPaneCheckbox = new WpfCheckBoxWithLabelDecorator { CheckBoxDecorator = { OnChecked = DetailPaneFunc }, TextDecorator = { Text = GraphStrings.DETAIL_PANE } };
            XCoordinates = new WpfTextDecorator();
            YCoordinates = new WpfTextDecorator();
            Information = new WpfTextDecorator();
            Title = new WpfTextDecorator { FontWeight = FontWeights.Normal };
            InterpolatePeaks = false;
            // Set last; with no peak callback yet, the setter only stores 1.
            PeakThreshold = 1;
        }
        #endregion

        /// <summary>
        /// Shows or hides the overview-plus-detail pane to match the checkbox and returns true
        /// unconditionally as the callback result.
        /// </summary>
        private Boolean DisplayDetailPane()
        {
            Chart.OverviewPlusDetailPaneVisibility = DetailPaneCheckbox.CheckBoxDecorator.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }

        /// <summary>
        /// Shows or hides the legend to match the checkbox; the legend starts collapsed from
        /// InitUi.
        /// </summary>
        private Boolean DisplayLegend()
        {
            ChartLegend.Visibility = LegendCheckbox.CheckBoxDecorator.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }

        /// <summary>
        /// Maps the mouse position over the first series through the current zoom window. Axes[0]
        /// and Axes[1] are read as the category X and numeric Y axes, which matches charts built
        /// here because every path adds X before Y. The X result is a category index, so adding
        /// XAxisMin gives the wavenumber: index 35.4 with XAxisMin 200 reads "X: 235.4". Both
        /// values round to two places and print with the invariant culture.
        /// </summary>
        private void XandYCoordinates(Object param)
        {
            if (Chart != null)
            {
                Tuple<String, String> coord = new Tuple<string, string>(String.Empty, String.Empty);
                Series firstSeries = Chart.Series.FirstOrDefault();

                MouseEventArgs eventArgs = param as MouseEventArgs;

                // With fewer than two axes, no series or a non-mouse argument, both readouts are
                // set to empty strings.
                if (Chart.Axes.Count >= 2 && firstSeries != null && eventArgs != null)
                {
                    var coordinates = eventArgs.GetPosition(firstSeries);

                    Axis xaxis = Chart.Axes[0]; // Category
                    Axis yaxis = Chart.Axes[1]; // Num

                    Rect o = new Rect(0, 0, xaxis.ActualWidth, yaxis.ActualHeight);
                    var scaleParams = new ScalerParams(Chart.WindowRect, o);

                    var unscaledX = Math.Round(xaxis.GetUnscaledValue(coordinates.X, scaleParams), 2);
                    var unscaledY = Math.Round(yaxis.GetUnscaledValue(coordinates.Y, scaleParams), 2);

                    // A degenerate Y scale can give NaN or infinity; the readout shows 0 instead.
                    if (double.IsPositiveInfinity(unscaledY) || double.IsNegativeInfinity(unscaledY) || double.IsNaN(unscaledY) || double.IsInfinity(unscaledY))
                    {
                        unscaledY = 0;
                    }

                    int xStart = this.XAxisMin;

                    String strffX = "X: " + (unscaledX + xStart).ToString(CultureInfo.InvariantCulture);
                    String strffY = "Y: " + unscaledY.ToString(CultureInfo.InvariantCulture);

                    coord = new Tuple<string, string>(strffX, strffY);
                }

                XCoordinates.Text = coord.Item1;
                YCoordinates.Text = coord.Item2;
            }
        }

        /// <summary>
        /// Plots one spectrum, optionally scaled so its peak equals max: max 1 and a peak of 4000
        /// give a factor of 0.00025. The axes are rebuilt when the spectrum's range differs from
        /// XAxisMin..XAxisMax; otherwise the series joins the existing axes. Nothing is added once
        /// 20 series are on the chart, and exceptions are logged through ERR rather than rethrown.
        /// </summary>
        public void AddSeries(SpectrumItem spectrumItem, XaxisTitles xAxisTitle = XaxisTitles.Wavenumbers, Boolean normalize = false, Single max = 1)
        {
            try
            {
                // Every later step reads DisplayIntensities, so an empty list is first filled from
                // Intensities through DeepClone.CloneObject.
                if (!spectrumItem.DisplayIntensities.Any())
                {
                    spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                }

                // Inclusive range counted in points: FirstWavenumber 100 with 1024 values gives
                // 100..1123.
                Int32 itemLowEnd = spectrumItem.FirstWavenumber;
                Int32 itemHighEnd = itemLowEnd + spectrumItem.DisplayIntensities.Count - 1;
                bool resetDataSource = false;
                float normalizationFactor = 1;

                if (normalize)
                {
                    normalizationFactor = max / spectrumItem.DisplayIntensities.Max();
                }

                // A different range clears the chart's axes and flags the rebuild that creates and
                // adds fresh ones below.
                if (itemLowEnd != XAxisMin || itemHighEnd != XAxisMax)
                {
                    Chart.Axes.Clear();
                    resetDataSource = true;
                }

                Data = new ObservableCollection<DataSource>();
                // X steps by 1/ResolutionFactor: with FirstWavenumber 100 and ResolutionFactor 2
                // the points sit at 100, 100.5, 101 and so on.
                for (int i = 0; i < spectrumItem.DisplayIntensities.Count; i++)
                {
                    Data.Add(new DataSource(spectrumItem.DisplayIntensities[i] * normalizationFactor,
                        spectrumItem.FirstWavenumber + (float)(i * (1d / spectrumItem.ResolutionFactor))));
                }

                // The 20-series cap returns with the chart unchanged apart from any axis clearing
                // above.
                if (Chart == null || Data == null || Chart.Series.Count >= 20)
                    return;

                LineSeries series = new LineSeries();

                // resetDataSource is raised here as well, so an axis-less chart also gets the new
                // axes added and its range recorded.
                if (resetDataSource || Chart.Axes.Count == 0)
                {
                    SetAxis();
                    resetDataSource = true;
                }

                series.XAxis = XAxis;
                // The first series sizes the Y maximum from its own data alone; later series only
                // raise it.
                if (Chart.Series.Count == 0)
                    SetMaxYAxisForSingle();
                else
                    SetMaxYAxisForCollection();
                series.YAxis = YAxis;

                // The category axis is pointed at this series' points, so its labels follow the
                // newest series' XValue.
                series.XAxis.ItemsSource = Data;
                series.ItemsSource = Data;
                series.XAxis.Label = "{XValue}";
                series.YAxis.UseSmartAxis = false;
                series.Legend = ChartLegend;
                series.Title = spectrumItem.Name;
                series.ValueMemberPath = "YValue";

                if (ShowAxisTitles)
                {
                    series.YAxis.Title = YAxisTitle ?? GraphStrings.ARBITRARY_INTENSITY;

                    series.XAxis.Title = spectrumItem.Calibrated
                        ? GraphStrings.WAVENUMBERS
                        : GraphStrings.PIXELS;
                }

                series.MarkerType = MarkerType.None;
                series.IsHighlightingEnabled = true;
                series.IsHitTestVisible = true;

                // When the application resources hold a PrimaryButtonEnabled brush, every series
                // from this overload gets that one colour and the palette is used only when the
                // key is absent; a resource of another type throws InvalidCastException, which the
                // catch logs.
                SolidColorBrush seriesBrush = (SolidColorBrush)System.Windows.Application.Current.Resources["PrimaryButtonEnabled"] ?? _chartLineBrushes[Chart.Series.Count % 10];
                series.Brush = seriesBrush;
                series.MarkerBrush = seriesBrush;

                // Axes are added once, X before Y, and the plotted range is recorded only at that
                // point.
                if (resetDataSource && Chart.Axes.Count < 2)
                {
                    XAxisMin = itemLowEnd;
                    XAxisMax = itemHighEnd;
                    Chart.Axes.Add(series.XAxis);
                    Chart.Axes.Add(series.YAxis);
                }

                Chart.Series.Add(series);
            }
            catch (Exception e)
            {
                ERR err = new ERR();
                err.LogException(e);
            }
        }

        /// <summary>
        /// Plots every spectrum of a group; with normalize each is scaled so its peak matches the
        /// largest peak in the group, so peaks 500 and 2000 give factors 4 and 1. Axes are created
        /// only when the chart has none, with no range check, so an existing X axis is reused.
        /// Reaching 20 series returns from inside the loop and the remaining spectra are not
        /// plotted.
        /// </summary>
        public void AddSeries(SpectrumGroup spectrumGroup, XaxisTitles xAxisTitle = XaxisTitles.Wavenumbers, Boolean normalize = false)
        {
            try
            {
                foreach (var spectrumItem in spectrumGroup.Spectra)
                {
                    if (!spectrumItem.DisplayIntensities.Any())
                    {
                        spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                    }
                }

                // The extra zero element keeps Max from throwing on an empty group and sets a
                // floor of 0 under globalMax.
                Single globalMax = spectrumGroup.Spectra.Select(spectrumItem => spectrumItem.DisplayIntensities.Max()).Concat(new Single[1]).Max();

                foreach (var spectrumItem in spectrumGroup.Spectra)
                {
                    if (!spectrumItem.DisplayIntensities.Any())
                    {
                        spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                    }

                    float normalizationFactor = 1;

                    if (normalize)
                    {
                        normalizationFactor = globalMax / spectrumItem.DisplayIntensities.Max();
                    }

                    Data = new ObservableCollection<DataSource>();
                    for (int i = 0; i < spectrumItem.DisplayIntensities.Count; i++)
                    {
                        Data.Add(new DataSource(spectrumItem.DisplayIntensities[i] * normalizationFactor,
                            (float)(spectrumItem.FirstWavenumber + i / spectrumItem.ResolutionFactor)));
                    }

                    if (Chart == null || Data == null || Chart.Series.Count >= 20)
                        return;

                    LineSeries series = new LineSeries();

                    if (Chart.Axes.Count == 0)
                    {
                        SetAxis();
                    }

                    series.XAxis = XAxis;
                    if (Chart.Series.Count == 0)
                        SetMaxYAxisForSingle();
                    else
                        SetMaxYAxisForCollection();
                    series.YAxis = YAxis;

                    // Each spectrum repoints the shared category axis at its own points, so after
                    // the loop the axis labels follow the last spectrum.
                    series.XAxis.ItemsSource = Data;
                    series.ItemsSource = Data;
                    series.XAxis.Label = "{XValue}";

                    series.Legend = ChartLegend;
                    series.Title = spectrumItem.Name;
                    series.ValueMemberPath = "YValue";

                    if (ShowAxisTitles)
                    {
                        series.YAxis.Title = YAxisTitle ?? GraphStrings.ARBITRARY_INTENSITY;

                        series.XAxis.Title = spectrumItem.Calibrated
                            ? GraphStrings.WAVENUMBERS
                            : GraphStrings.PIXELS;
                    }
                    series.MarkerType = MarkerType.None;
                    series.IsHighlightingEnabled = true;
                    series.IsHitTestVisible = true;

                    SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
                    series.Brush = seriesBrush;
                    series.MarkerBrush = seriesBrush;

                    // Only the first series on an empty chart adds the axes and records XAxisMin
                    // and XAxisMax as an inclusive range.
                    if (Chart.Axes.Count < 2)
                    {
                        XAxisMin = spectrumItem.FirstWavenumber;
                        XAxisMax = spectrumItem.FirstWavenumber + spectrumItem.DisplayIntensities.Count - 1;
                        Chart.Axes.Add(series.XAxis);
                        Chart.Axes.Add(series.YAxis);
                    }

                    Chart.Series.Add(series);
                }
            }
            catch (Exception e)
            {
                ERR err = new ERR();
                err.LogException(e);
            }
        }

        /// <summary>
        /// Plots sample results at one X per whole wavenumber. XAxisMin comes from the first
        /// result, so an empty list throws ArgumentOutOfRangeException, which the catch logs. With
        /// normalize every result is scaled so its peak equals the largest peak across all results.
        /// </summary>
        public void AddSeries(List<SampleResult> results, Boolean normalize = false, XaxisTitles xAxisTitle = XaxisTitles.Wavenumbers)
        {
            try
            {
                XAxisMin = results[0].FirstWavenumber;
                // float.MinValue seeds the sequence so Max always has at least one element.
                float globalMax = results.Select(sampleResult => sampleResult.Intensities.Max()).Concat(new[] { float.MinValue }).Max();

                foreach (var result in results)
                {
                    float normalizationFactor = 1;

                    if (normalize)
                    {
                        float max = result.Intensities.Max();
                        normalizationFactor = globalMax / max;
                    }

                    Data = new ObservableCollection<DataSource>();
                    for (int i = 0; i < result.Intensities.Count; i++)
                    {
                        Data.Add(new DataSource(result.Intensities[i] * normalizationFactor, (float)(result.FirstWavenumber + i)));
                    }

                    if (Chart == null || Data == null || Chart.Series.Count >= 20)
                        return;

                    LineSeries series = new LineSeries();

                    // Titles are applied only when the axes are created here, so a chart whose
                    // axes already exist keeps its current titles.
                    if (Chart.Axes.Count == 0)
                    {
                        SetAxis();

                        if (ShowAxisTitles)
                        {
                            YAxis.Title = YAxisTitle ?? GraphStrings.ARBITRARY_INTENSITY;
                            XAxis.Title = GraphStrings.WAVENUMBERS;
                        }
                    }

                    series.XAxis = XAxis;
                    if (Chart.Series.Count == 0)
                        SetMaxYAxisForSingle();
                    else
                        SetMaxYAxisForCollection();
                    series.YAxis = YAxis;

                    series.XAxis.ItemsSource = Data;
                    series.ItemsSource = Data;
                    series.XAxis.Label = "{XValue}";

                    series.Legend = ChartLegend;
                    series.Title = result.Name;
                    series.ValueMemberPath = "YValue";
                    series.MarkerType = MarkerType.None;
                    series.IsHighlightingEnabled = true;
                    series.IsHitTestVisible = true;

                    SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
                    series.Brush = seriesBrush;
                    series.MarkerBrush = seriesBrush;

                    if (Chart.Axes.Count < 2)
                    {
                        Chart.Axes.Add(series.XAxis);
                        Chart.Axes.Add(series.YAxis);
                    }

                    Chart.Series.Add(series);
                }
            }
            catch (Exception e)
            {
                ERR err = new ERR();
                err.LogException(e);
            }
        }

        /// <summary>
        /// Plots one library sample with every intensity multiplied by intensityCorrection and X
        /// stepping by one from FirstWavenumber. The cap is checked as more than 50, so adding
        /// stops once 51 series exist. The Y maximum always goes through SetMaxYAxisForCollection;
        /// after SetAxis it starts at Double.MinValue, so the first sample still sets it from its
        /// own data.
        /// </summary>
        public void AddSeries(LibrarySample sample, float intensityCorrection)
        {
            // Set before the try, so the coordinate offset follows this sample even when plotting
            // then fails.
            XAxisMin = sample.FirstWavenumber;

            try
            {
                Data = new ObservableCollection<DataSource>();
                for (int i = 0; i < sample.Intensities.Count; i++)
                {
                    Data.Add(new DataSource(sample.Intensities[i] * intensityCorrection, sample.FirstWavenumber + i));
                }

                if (Chart == null || Data == null || Chart.Series.Count > 50)
                    return;

                if (Chart != null && Data != null && Chart.Series.Count <= 50)
                {
                    LineSeries series = new LineSeries();

                    if (Chart.Axes.Count == 0)
                    {
                        SetAxis();

                        if (ShowAxisTitles)
                        {
                            YAxis.Title = GraphStrings.ARBITRARY_INTENSITY;
                            XAxis.Title = GraphStrings.WAVENUMBERS;
                        }
                    }

                    series.XAxis = XAxis;
                    SetMaxYAxisForCollection();
                    series.YAxis = YAxis;

                    series.XAxis.ItemsSource = Data;
                    series.ItemsSource = Data;
                    series.XAxis.Label = "{XValue}";

                    series.Legend = ChartLegend;
                    series.Title = sample.Name;
                    series.ValueMemberPath = "YValue";
                    series.MarkerType = MarkerType.None;
                    series.IsHighlightingEnabled = true;
                    series.IsHitTestVisible = true;

                    SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
                    series.Brush = seriesBrush;
                    series.MarkerBrush = seriesBrush;

                    // Axes are added only once, X before Y, by the first series on an empty chart.
                    if (Chart.Axes.Count < 2)
                    {
                        Chart.Axes.Add(series.XAxis);
                        Chart.Axes.Add(series.YAxis);
                    }

                    Chart.Series.Add(series);
                }
            }
            catch (Exception e)
            {
                ERR err = new ERR();
                err.LogException(e);
            }
        }

        /// <summary>
        /// Same flow as the library overload without any scaling; the series colour comes from the
        /// palette by series count.
        /// </summary>
        public void AddSeries(SampleAdapter sa)
        {
            XAxisMin = sa.Sample.FirstWavenumber;

            try
            {
                Data = new ObservableCollection<DataSource>();
                for (int i = 0; i < sa.Sample.Intensities.Count; i++)
                {
                    Data.Add(new DataSource(sa.Sample.Intensities[i], sa.Sample.FirstWavenumber + i));
                }

                if (Chart == null || Data == null || Chart.Series.Count > 50)
                    return;
                
                LineSeries series = new LineSeries();

                if (Chart.Axes.Count == 0)
                {
                    SetAxis();

                    if (ShowAxisTitles)
                    {
                        YAxis.Title = YAxisTitle ?? GraphStrings.ARBITRARY_INTENSITY;
                        XAxis.Title = GraphStrings.WAVENUMBERS;
                    }
                }

                series.XAxis = XAxis;
                SetMaxYAxisForCollection();
                series.YAxis = YAxis;

                series.XAxis.ItemsSource = Data;
                series.ItemsSource = Data;
                series.XAxis.Label = "{XValue}";

                series.Legend = ChartLegend;
                series.Title = sa.Sample.Name;
                series.ValueMemberPath = "YValue";
                series.IsHighlightingEnabled = true;
                series.IsHitTestVisible = true;

                SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
                series.Brush = seriesBrush;
                series.MarkerType = MarkerType.None;

                if (Chart.Axes.Count < 2)
                {
                    Chart.Axes.Add(series.XAxis);
                    Chart.Axes.Add(series.YAxis);
                }

                Chart.Series.Add(series);
            }
            catch (Exception e)
            {
                ERR err = new ERR();
                err.LogException(e);
            }
        }

        /// <summary>
        /// Plots sample adapters only when the overlay checkbox is checked; otherwise nothing is
        /// added. Each adapter is first rebuilt around a new Sample holding its own copy of the
        /// intensity list, so the baseline and normalize steps replace lists on those new samples
        /// and not on the caller's.
        /// </summary>
        public void AddSeries(List<SampleAdapter> sas)
        {
            List<SampleAdapter> sampleAdapters = new List<SampleAdapter>();
            sampleAdapters.AddRange(sas.Select(x => new SampleAdapter(new Torratra.DataTypes.Sample.Sample
            {
                Name = x.Name,
                FirstWavenumber = x.Sample.FirstWavenumber,
                Intensities = new List<float>(x.Sample.Intensities)
            }, null, null)));

            if (sampleAdapters != null && sampleAdapters.Any())
            {
                // Resetting to Double.MinValue lets SetMaxYAxisForCollection size the axis from
                // these samples alone instead of keeping a larger earlier maximum.
                if (YAxis != null)
                {
                    YAxis.MaximumValue = Double.MinValue;
                }

                if (OverlayCheckbox.CheckBoxDecorator.IsChecked)
                {
                    if (BaselineCheckBox.CheckBoxDecorator.IsChecked)
                    {
                        // Baseline correction replaces the intensities of every rebuilt sample
                        // before any series is added.
                        sampleAdapters.ForEach(x => { x.Sample.Intensities = SpectralMath.Baseline(x.Sample.Intensities, x.Sample.Intensities.Count, 115); });
                    }

                    foreach (var sa in sampleAdapters)
                    {
                        // With normalize checked, the rebuilt samples' intensities are replaced by
                        // SpectralMath.Normalize's results converted to float before the current
                        // adapter is plotted.
                        if (NormalizeCheckbox.CheckBoxDecorator.IsChecked)
                        {
                            sampleAdapters.ForEach(x => { x.Sample.Intensities = SpectralMath.Normalize(x.Sample.Intensities).Select(y => Convert.ToSingle(y)).ToList(); });
                        }
                        AddSeries(sa);
                    }
                }
            }
        }

        /// <summary>
        /// Plots library samples. With more than one sample and overlay checked each one is
        /// plotted, and with normalize checked each is scaled to the first sample's peak: first
        /// peak 1000 and a later peak 250 give a factor of 4. Otherwise only the first sample is
        /// plotted at factor 1; a null or empty list does nothing.
        /// </summary>
        public void AddSeries(List<LibrarySample> sas)
        {
            if (sas != null && sas.Any())
            {
                // Stays 1 unless normalize is checked in the overlay branch.
                float normalize = 1;

                if (YAxis != null)
                {
                    YAxis.MaximumValue = Double.MinValue;
                }

                if (sas.Count > 1 && OverlayCheckbox.CheckBoxDecorator.IsChecked)
                {
                    float max1 = sas[0].Intensities.Max();

                    foreach (var sa in sas)
                    {
                        if (NormalizeCheckbox.CheckBoxDecorator.IsChecked)
                        {
                            float max2 = sa.Intensities.Max();
                            normalize = max1 / max2;
                        }
                        AddSeries(sa, normalize);
                    }
                }
                else
                {
                    AddSeries(sas[0], normalize);
                }
            }
        }

        /// <summary>
        /// Rebuilds the chart as a parent spectrum plus correlation matches aligned on one
        /// wavenumber range: the union of the parent's and the chosen items' inclusive ranges, so
        /// parent 100..1123 and an item spanning 50..999 give 50..1123 and 1074 category points.
        /// With overlay unchecked only the first item is used, and an empty list then throws and is
        /// logged through SystemLogger.
        /// </summary>
        public void AddSeries(SpectrumItem parentItem, List<CorrelationItem> inputItems)
        {
            try
            {
                ClearAllSeries();
                ClearChartAxes();
                _xAxisTitles = GraphStrings.WAVENUMBERS;
                _rangeLowEnd = int.MaxValue;
                _rangeHighEnd = int.MinValue;
                _rangeLowEnd = parentItem.FirstWavenumber;
                _rangeHighEnd = parentItem.FirstWavenumber + parentItem.IntensitiesCount - 1;
                var items = OverlayCheckbox.CheckBoxDecorator.IsChecked ? inputItems : new List<CorrelationItem> { inputItems[0] };

                if (!OverlayCheckbox.CheckBoxDecorator.IsChecked)
                {
                    items.RemoveRange(1, items.Count - 1);
                }

                foreach (var item in items)
                {
                    if (item.FirstWavenumber < _rangeLowEnd)
                    {
                        _rangeLowEnd = item.FirstWavenumber;
                    }
                    if (item.FirstWavenumber + item.IntensitiesCount - 1 > _rangeHighEnd)
                    {
                        _rangeHighEnd = item.FirstWavenumber + item.IntensitiesCount - 1;
                    }
                }

                // One zero-valued category per whole wavenumber; GetData produces series values in
                // the same index order.
                _initialDataSource = new ObservableCollection<DataSource>();
                for (int i = 0; i < _rangeHighEnd - _rangeLowEnd + 1; i++)
                {
                    _initialDataSource.Add(new DataSource(0, i + _rangeLowEnd));
                }

                // The parent goes in first with useInitializeRange, so it creates the axes, sets
                // XAxisMin and sizes the Y maximum from its own points; the items reuse those
                // axes.
                var data = GetData(parentItem.Intensities, parentItem.FirstWavenumber);
                AddSplineSeries(parentItem.Name, data, true, true);

                foreach (var item in items)
                {
                    AddSplineSeries(item.Name, GetData(item.Intensities, item.FirstWavenumber), true);
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(Logger, "AddSeries - Parent Item - Children Items", e);
            }
        }

        /// <summary>
        /// Needs _rangeLowEnd and _rangeHighEnd set first. Produces one point per wavenumber across
        /// that range, so each series lines up with _initialDataSource by index: inside the
        /// spectrum's span the value is intensities[j - itemLowEnd], so itemLowEnd 120 at j 125
        /// reads index 5, and outside it X and Y are both NaN. With normalize checked each value is
        /// divided by the spectrum's own maximum so its peak becomes 1; float division by a zero
        /// maximum gives NaN or infinity rather than throwing.
        /// </summary>
        private ObservableCollection<DataSource> GetData(List<float> intensities, int itemLowEnd)
        {
            float normalizeFactor = 1;

            if (NormalizeCheckbox.CheckBoxDecorator.IsChecked)
            {
                normalizeFactor = intensities.Max();
            }

            ObservableCollection<DataSource> returnList = new ObservableCollection<DataSource>();
            for (int j = _rangeLowEnd; j < _rangeHighEnd + 1; j++)
            {
                if (j >= itemLowEnd && j < itemLowEnd + intensities.Count)
                {
                    returnList.Add(new DataSource(intensities[j - itemLowEnd] / normalizeFactor, j));
                }
                else
                {
                    returnList.Add(new DataSource(float.NaN, float.NaN));
                }
            }

            return returnList;
        }

        /// <summary>
        /// Creates fresh axes without adding them to the chart; callers add them. Starting
        /// MaximumValue at Double.MinValue makes the first SetMaxYAxisForCollection take the
        /// computed value.
        /// </summary>
        private void SetAxis()
        {
            XAxis = new CategoryXAxis();
            YAxis = new NumericYAxis();
            YAxis.MaximumValue = Double.MinValue;
        }

        /// <summary>
        /// Places the Y maximum one tenth of the data span above the peak: values from 0 to 1000
        /// give 1100.
        /// </summary>
        private void SetMaxYAxisForSingle()
        {
            var ymin = Data.Min(ymin1 => ymin1.YValue);
            var ymax = Data.Max(ymax1 => ymax1.YValue);
            YAxis.MaximumValue = (ymax - ymin) / 10 + ymax;
        }

        /// <summary>
        /// Keeps the current maximum when it already exceeds this series' peak, otherwise applies
        /// the same tenth-of-span headroom; a current 1100 with a new peak of 900 stays 1100, while
        /// a new range 0..2000 raises it to 2200.
        /// </summary>
        private void SetMaxYAxisForCollection()
        {
            var ymin = Data.Min(ymin1 => ymin1.YValue);
            var ymax = Data.Max(ymax1 => ymax1.YValue);
            YAxis.MaximumValue = YAxis.MaximumValue > ymax ? YAxis.MaximumValue : (ymax - ymin) / 10 + ymax;
        }

        /// <summary>
        /// Overlays a spectrum and one match on their shared X range, with the match scaled so its
        /// peak equals the spectrum's display peak. Start is the later first wavenumber and end the
        /// earlier exclusive end: spectrum 100 with 1000 values (end 1100) and match 150 with 1000
        /// values (end 1150) give start 150, end 1100 and count 950. Axes are always cleared and
        /// recreated; the two series are added only when fewer than two series are present, and
        /// they share the new axes.
        /// </summary>
        public void AddSeries(SpectrumItem spectrumItem, CorrelationItem matchItem, XaxisTitles xAxisTitle = XaxisTitles.Wavenumbers)
        {
            try
            {
                if (!spectrumItem.DisplayIntensities.Any())
                {
                    spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                }
                if (!matchItem.DisplayIntensities.Any())
                {
                    matchItem.DisplayIntensities = DeepClone.CloneObject(matchItem.Intensities);
                }

                Chart.Axes.Clear();
                SetAxis();

                int start = spectrumItem.FirstWavenumber > matchItem.FirstWavenumber ? spectrumItem.FirstWavenumber : matchItem.FirstWavenumber;
                int end = (spectrumItem.FirstWavenumber + spectrumItem.DisplayIntensities.Count) < (matchItem.FirstWavenumber + matchItem.IntensitiesCount) ? (spectrumItem.FirstWavenumber + spectrumItem.DisplayIntensities.Count) : (matchItem.FirstWavenumber + matchItem.IntensitiesCount);
                int count = end - start;

                XAxisMin = start;
                XAxisMax = end;
                int offsetOperand = 0;

                // Leading values before start are skipped: in the example the spectrum skips 50
                // values and the match none.
                if (matchItem.FirstWavenumber < start)
                {
                    offsetOperand = start - matchItem.FirstWavenumber;
                }

                int offsetOperandTwo = 0;

                if (spectrumItem.FirstWavenumber < start)
                {
                    offsetOperandTwo = start - spectrumItem.FirstWavenumber;
                }

                // Match scaling example: display peak 3000 and match peak 1500 give 2. The match's
                // raw Intensities are used here, not its display intensities.
                float correction = spectrumItem.DisplayIntensities.Max() / matchItem.Intensities.Max();
                Data = new ObservableCollection<DataSource>();

                // Each X is start plus the index over ResolutionFactor minus the offset; with
                // ResolutionFactor 1 and offset 50, index 50 maps to 150.
                for (int i = offsetOperandTwo; i < count + offsetOperandTwo; i++)
                {
                    Data.Add(new DataSource(spectrumItem.DisplayIntensities[i], (float)(start + (i / spectrumItem.ResolutionFactor) - offsetOperandTwo)));
                }

                SecondData = new ObservableCollection<DataSource>();

                for (int i = offsetOperand; i < count + offsetOperand; i++)
                {
                    SecondData.Add(new DataSource(matchItem.Intensities[i] * correction, (float)(start + (i / spectrumItem.ResolutionFactor) - offsetOperand)));
                }


                if (Chart == null || Data == null || Chart.Series.Count >= 2)
                    return;

                LineSeries series = new LineSeries();
                series.XAxis = XAxis;
                SetMaxYAxisForSingle();
                series.YAxis = YAxis;
                series.XAxis.ItemsSource = Data;
                series.ItemsSource = Data;
                series.XAxis.Label = "{XValue}";
                series.Legend = ChartLegend;
                series.Title = spectrumItem.Name;
                series.ValueMemberPath = "YValue";

                if (ShowAxisTitles)
                {
                    series.YAxis.Title = YAxisTitle ?? GraphStrings.ARBITRARY_INTENSITY;
                    series.XAxis.Title = spectrumItem.Calibrated ? GraphStrings.WAVENUMBERS : GraphStrings.PIXELS;
                }

                series.MarkerType = MarkerType.None;

                SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
                series.Brush = seriesBrush;
                series.MarkerBrush = seriesBrush;
                Chart.Axes.Add(series.XAxis);
                Chart.Axes.Add(series.YAxis);
                Chart.Series.Add(series);

                LineSeries series2 = new LineSeries();
                series2.XAxis = XAxis;
                series2.YAxis = YAxis;
                series2.XAxis.ItemsSource = SecondData;
                series2.ItemsSource = SecondData;
                series2.XAxis.Label = "{XValue}";
                series2.Legend = ChartLegend;
                series2.Title = matchItem.Name;
                series2.ValueMemberPath = "YValue";

                // The match series sets the axis titles regardless of ShowAxisTitles.
                series2.YAxis.Title = GraphStrings.ARBITRARY_INTENSITY;
                series2.XAxis.Title = spectrumItem.Calibrated ? GraphStrings.WAVENUMBERS : GraphStrings.PIXELS;

                series2.MarkerType = MarkerType.None;

                // The series count is now one higher, so the match gets the next palette colour.
                SolidColorBrush seriesBrush2 = _chartLineBrushes[Chart.Series.Count % 10];
                series2.Brush = seriesBrush2;
                series2.MarkerBrush = seriesBrush2;
                Chart.Series.Add(series2);
            }
            catch (Exception e)
            {
                ERR err = new ERR();
                err.LogException(e);
            }
        }

        /// <summary>
        /// Adds one line series for the aligned correlation path. The category axis always takes
        /// _initialDataSource, so points pair with wavenumbers by index.
        /// </summary>
        private void AddSplineSeries(string name, ObservableCollection<DataSource> itemsSource, bool calibrated, bool useInitializeRange = false)
        {
            // Fresh axes only when the chart is empty; later calls reuse the current ones.
            if (Chart.Series.Count == 0)
            {
                SetAxis();
            }

            LineSeries series = new LineSeries();
            series.XAxis = XAxis;
            series.YAxis = YAxis;
            series.XAxis.ItemsSource = _initialDataSource;
            series.ItemsSource = itemsSource;
            series.XAxis.Label = "{XValue}";
            series.Legend = ChartLegend;
            series.Title = name;
            series.ValueMemberPath = "YValue";

            series.YAxis.Title = GraphStrings.ARBITRARY_INTENSITY;
            series.XAxis.Title = calibrated ? GraphStrings.WAVENUMBERS : GraphStrings.PIXELS;

            series.MarkerType = MarkerType.None;

            SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
            series.Brush = seriesBrush;
            series.MarkerBrush = seriesBrush;

            // Only the parent call sets XAxisMin, sizes the Y maximum from its own points with
            // tenth-of-span headroom and adds the axes; the other calls use the axes already on
            // the chart.
            if (useInitializeRange)
            {
                series.XAxis.ItemsSource = _initialDataSource;
                XAxisMin = _rangeLowEnd;
                var ymin = itemsSource.Min(ymin1 => ymin1.YValue);
                var ymax = itemsSource.Max(ymax1 => ymax1.YValue);
                YAxis.MaximumValue = (ymax - ymin) / 10 + ymax;
                Chart.Axes.Add(XAxis);
                Chart.Axes.Add(YAxis);
            }

            Chart.Series.Add(series);
        }

        /// <summary>
        /// Adds one aligned series for OverlayMulti; exceptions are logged through SystemLogger and
        /// not rethrown.
        /// </summary>
        private void AddSeriesForMulti(SpectrumItem spectrumItem, ObservableCollection<DataSource> dataSource)
        {
            try
            {
                if (Chart.Series.Count == 0)
                {
                    SetAxis();
                }

                LineSeries series = new LineSeries();
                series.XAxis = XAxis;
                series.YAxis = YAxis;
                series.ItemsSource = dataSource;

                series.XAxis.Label = "{XValue}";
                series.Legend = ChartLegend;
                series.Title = spectrumItem.Name;
                series.ValueMemberPath = "YValue";

                if (ShowAxisTitles)
                {
                    series.YAxis.Title = YAxisTitle ?? GraphStrings.ARBITRARY_INTENSITY;
                    series.XAxis.Title = _xAxisTitles;
                }

                series.MarkerType = MarkerType.None;

                SolidColorBrush seriesBrush = _chartLineBrushes[Chart.Series.Count % 10];
                series.Brush = seriesBrush;
                series.MarkerBrush = seriesBrush;

                // The first series on an empty chart adds the axes and takes XAxisMin from the
                // first category's X.
                if (Chart.Series.Count == 0)
                {
                    XAxisMin = (int)_initialDataSource[0].XValue;
                    series.XAxis.ItemsSource = _initialDataSource;
                    Chart.Axes.Add(XAxis);
                    Chart.Axes.Add(YAxis);
                }

                // Raises the Y maximum to 110% of this series' peak when that is higher, so a peak
                // of 1000 gives 1100; unlike SetMaxYAxisForSingle this ignores the minimum.
                var ymax = dataSource.Max(ymax1 => ymax1.YValue);
                YAxis.MaximumValue = (ymax / 10 + ymax) > YAxis.MaximumValue ? (ymax / 10 + ymax) : YAxis.MaximumValue;

                Chart.Series.Add(series);
            }
            catch (Exception e)
            {
                SystemLogger.Exception(Logger, "AddSeriesForMulti Failed", e);
            }
        }

        /// <summary>
        /// Overlays spectra on one wavenumber range, or just the first when overlay is unchecked,
        /// in which case an empty list throws and is logged. Each spectrum becomes one point per
        /// wavenumber with NaN outside its own span, the same alignment as GetData, optionally
        /// divided by its own maximum so its peak becomes 1.
        /// </summary>
        public void OverlayMulti(List<SpectrumItem> inputItems)
        {
            try
            {
                ClearAllSeries();
                ClearChartAxes();
                // Extreme starting bounds so the first item replaces both.
                _rangeLowEnd = int.MaxValue;
                _rangeHighEnd = int.MinValue;
                List<SpectrumItem> items = OverlayCheckbox.CheckBoxDecorator.IsChecked ? inputItems : new List<SpectrumItem> { inputItems[0]};
                bool isCalibrated = false;
                bool isUncalibrated = false;

                foreach (var item in items)
                {
                    if (item.Calibrated)
                    {
                        isCalibrated = true;
                    }
                    else
                    {
                        isUncalibrated = true;
                    }

                    if (item.FirstWavenumber < _rangeLowEnd)
                    {
                        _rangeLowEnd = item.FirstWavenumber;
                    }
                    if (item.FirstWavenumber + item.IntensitiesCount - 1 > _rangeHighEnd)
                    {
                        _rangeHighEnd = item.FirstWavenumber + item.IntensitiesCount - 1;
                    }
                }

                // All calibrated gives the wavenumber title, a mix gives the mixed-types title,
                // none calibrated gives pixels.
                if (isCalibrated)
                {
                    _xAxisTitles = isUncalibrated ? GraphStrings.MIXED_DATA_TYPES : GraphStrings.WAVENUMBERS;
                }
                else
                {
                    _xAxisTitles = GraphStrings.PIXELS;
                }

                // One zero-valued category per wavenumber in the union range, shared by every
                // series through AddSeriesForMulti.
                _initialDataSource = new ObservableCollection<DataSource>();
                for (int i = 0; i < _rangeHighEnd - _rangeLowEnd + 1; i++)
                {
                    _initialDataSource.Add(new DataSource(0, i + _rangeLowEnd));
                }

                foreach (var spectrumItem in items)
                {
                    float normalizeFactor = 1;

                    if (NormalizeCheckbox.CheckBoxDecorator.IsChecked)
                    {
                        normalizeFactor = spectrumItem.Intensities.Max();
                    }

                    ObservableCollection<DataSource> returnList = new ObservableCollection<DataSource>();
                    for (int j = _rangeLowEnd; j < _rangeHighEnd + 1; j++)
                    {
                        if (j >= spectrumItem.FirstWavenumber && j < spectrumItem.FirstWavenumber + spectrumItem.IntensitiesCount)
                        {
                            returnList.Add(new DataSource(spectrumItem.Intensities[j - spectrumItem.FirstWavenumber] / normalizeFactor, j));
                        }
                        else
                        {
                            returnList.Add(new DataSource(float.NaN, float.NaN));
                        }
                    }

                    AddSeriesForMulti(spectrumItem, returnList);
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(Logger, "OverlayMulti Failed", e);
            }
        }

        /// <summary>
        /// Removes the most recently added series and leaves the axes; an empty chart is left
        /// alone.
        /// </summary>
        public void RemoveSeries()
        {
            if (Chart.Series.Count <= 0)
                return;
            Chart.Series.RemoveAt(Chart.Series.Count - 1);
        }

        /// <summary>
        /// Leaves the axes in place; the rebuild paths pair it with ClearChartAxes for a full
        /// reset.
        /// </summary>
        public void ClearAllSeries()
        {
            if (Chart.Series == null)
                return;
            if (Chart.Series.Count <= 0)
                return;
            Chart.Series.Clear();
        }

        /// <summary>
        /// Drops all axes; most add overloads then create new ones through SetAxis because they
        /// check for an empty axis collection.
        /// </summary>
        public void ClearChartAxes()
        {
            if (Chart.Axes == null)
                return;
            if (Chart.Axes.Count < 1)
                return;
            Chart.Axes.Clear();
        }
    }
}
