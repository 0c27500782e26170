/*
 * Plots spectra as spline series on an Infragistics XamDataChart and legend passed in by the
 * caller. Each AddSeries overload turns intensities into DataSource points (y intensity, x
 * wavenumber) and makes or reuses the shared XAxis and YAxis. It then picks a line brush by the
 * current series count and adds the series. XAxisMin and XAxisMax record the point range the
 * current axes were built for, so the single-spectrum overload can tell when axes must be rebuilt.
 * The other methods remove series, clear axes or add markers on the same chart; the add methods
 * log exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Infragistics.Controls.Charts;
using Torratra.DataTypes;
using Torratra.Common;

namespace Torratra.Helpers
{
    public class DataCharts
    {
        /// <summary>
        /// Ten colours repeated five times, 50 entries in all. A series takes the entry at the
        /// series count before it is added, so the first is blue, the second green and the eleventh
        /// blue again. The add methods stop at 20 series, so only the first 20 entries are reached.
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
        /// Only the chart and legend are stored; axes, points and the axis range (both 0) stay
        /// unset until a series is added.
        /// </summary>
        public DataCharts(XamDataChart xamDataChart, Legend chartLegend)
        {
            Chart = xamDataChart;
            ChartLegend = chartLegend;
        }


        /// <summary>
        /// Points of the series being built; each add assigns a new collection, so series added
        /// earlier keep their own points.
        /// </summary>
        private ObservableCollection<DataSource> Data { get; set; }

        /// <summary>
        /// Points of the matched spectrum in the two-spectrum overlay, scaled to the first
        /// spectrum's peak.
        /// </summary>
        private ObservableCollection<DataSource> SecondData { get; set; }
        
        public XamDataChart Chart { get; set; }

        public Legend ChartLegend { get; set; }

        /// <summary>
        /// Shared by every series added until the axes are rebuilt; each new series points the
        /// x-axis ItemsSource at its own data.
        /// </summary>
        public CategoryXAxis XAxis { get; set; }

        public NumericYAxis YAxis { get; set; }

        /// <summary>
        /// First and last point positions, counted from FirstWavenumber in whole points, of the
        /// spectrum the current axes were made for.
        /// </summary>
        public int XAxisMin { get; set; }

        public int XAxisMax { get; set; }
        /// <summary>
        /// Adds a single series to the graph.
        /// </summary>
        public void AddSeries(SpectrumItem spectrumItem, XaxisTitles xAxisTitle = XaxisTitles.Wavenumber, bool normalize = false, float max = 1f)
        {
            try
            {
                // An empty display list is filled from Intensities through DeepClone.CloneObject
                // so the spectrum has points to plot.
                if (!(spectrumItem.DisplayIntensities.Any()))
                {
                    spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                }
                int firstX = spectrumItem.FirstWavenumber;
                // Counts points, not scaled wavenumbers: first 400 with 3 points gives lastX 402.
                int lastX = firstX + spectrumItem.DisplayIntensities.Count - 1;
                bool needNewAxes = false;
                float acrossThis = 1;
                if (normalize)
                {
                    // Normalising puts the spectrum's peak at max. With max 1 and a peak of 250,
                    // acrossThis is 0.004 and the peak plots at 1.
                    acrossThis = max / spectrumItem.DisplayIntensities.Max();
                }
                // Need to redefine the axes
                if (firstX != XAxisMin || lastX != XAxisMax)
                {
                    Chart.Axes.Clear();
                    needNewAxes = true;
                }

                Data = new ObservableCollection<DataSource>();
                for (int i = 0; i < spectrumItem.DisplayIntensities.Count; i++)
                {
                    // X steps by 1/ResolutionFactor per point: FirstWavenumber 400 and
                    // ResolutionFactor 2 give 400, 400.5 and 401 for the first three points.
                    Data.Add(new DataSource(spectrumItem.DisplayIntensities[i]*acrossThis, spectrumItem.FirstWavenumber + (float)(i*(1d/spectrumItem.ResolutionFactor))));
                }

                if (Chart == null) return;
                if (Data == null) return;

                // The limit keeps the brush index below 20, inside the 50-entry list.
                if (Chart.Series.Count >= 20) return; // no adding more than 20

                var series = new SplineSeries();

                // Axes are made new when the range changed or the chart has none. Setting
                // needNewAxes here as well makes the empty-chart case register them below.
                if (needNewAxes || Chart.Axes.Count == 0)
                {
                    XAxis = new CategoryXAxis();
                    YAxis = new NumericYAxis();
                    needNewAxes = true;
                }

                series.XAxis = XAxis;
                series.YAxis = YAxis;
                // The category axis takes its categories from this series' points, labelled by
                // XValue, while the series plots each point's YValue.
                series.XAxis.ItemsSource = Data;
                series.ItemsSource = Data;
                series.XAxis.Label = "{XValue}";
                series.Legend = ChartLegend;
                series.Title = spectrumItem.Name;
                series.ValueMemberPath = "YValue";
                series.YAxis.Title = "Arbitrary Intensity";
                series.XAxis.Title = xAxisTitle.ToString();
                series.MarkerType = MarkerType.None;
                series.IsHighlightingEnabled = true;
                series.IsHitTestVisible = true;
                // Taken before the series is added, so the index equals the number of series
                // already plotted.
                var plotBrush = _chartLineBrushes[Chart.Series.Count];
                series.Brush = plotBrush;
                series.MarkerBrush = plotBrush;

                // The axes are added once per rebuild and the range is stored, so the next
                // spectrum with the same first and last point reuses them.
                if (needNewAxes && Chart.Axes.Count < 2)
                {
                    XAxisMin = firstX;
                    XAxisMax = lastX;
                    Chart.Axes.Add(series.XAxis);
                    Chart.Axes.Add(series.YAxis);
                }

                Chart.Series.Add(series);
            }
            catch (Exception ex)
            {
                // Exceptions are logged through ERR and not rethrown; if the failure comes before
                // Chart.Series.Add, no series is added.
                ERR sentMessage = new ERR(false);
                sentMessage.LogException(ex);
            }
        }

        /// <summary>
        /// Adds a group of spectra to the graph.
        /// </summary>
        public void AddSeries(SpectrumGroup spectrumGroup, XaxisTitles xAxisTitle = XaxisTitles.Wavenumber, bool normalize = false)
        {
            // Plots each member of the group as its own series, in group order, on shared axes.
            // Unlike the single overload, it never clears axes already on the chart.
            try
            {
                // The extra 0 keeps Max from throwing on an empty group; empty display lists are
                // filled first so that each spectrum has display data to measure.
                foreach (var emptyItem in spectrumGroup.Spectra.Where(s => !s.DisplayIntensities.Any()))
                    emptyItem.DisplayIntensities = DeepClone.CloneObject(emptyItem.Intensities);
                // The group max is the largest peak of any member: peaks of 250 and 500 give 500.
                var max = spectrumGroup.Spectra.Select(spectrumItem => spectrumItem.DisplayIntensities.Max()).Concat(new[] {0f}).Max();

                foreach (var spectrumItem in spectrumGroup.Spectra)
                {
                    if (!(spectrumItem.DisplayIntensities.Any()))
                    {
                        spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                    }

                    float acrossThis = 1;
                    if (normalize)
                    {
                        // Each member is stretched to the group max. A peak of 250 under a group
                        // max of 500 gets factor 2, so every peak plots at 500.
                        acrossThis = max / spectrumItem.DisplayIntensities.Max();
                    }

                    Data = new ObservableCollection<DataSource>();
                    for (int i = 0; i < spectrumItem.DisplayIntensities.Count; i++)
                    {
                        Data.Add(new DataSource(spectrumItem.DisplayIntensities[i] * acrossThis, (float)(spectrumItem.FirstWavenumber + i / spectrumItem.ResolutionFactor)));
                    }

                    if (Chart == null) return;
                    if (Data == null) return;

                    // Returning here ends the whole group, so members past the twentieth series
                    // are not plotted.
                    if (Chart.Series.Count >= 20) return; // no adding more than 20

                    var series = new SplineSeries();

                    // Axes are made only when the chart has none; otherwise every member shares
                    // the existing axes, even with a different wavenumber range.
                    if (Chart.Axes.Count == 0)
                    {
                        XAxis = new CategoryXAxis();
                        YAxis = new NumericYAxis();
                    }

                    series.XAxis = XAxis;
                    series.YAxis = YAxis;
                    // Each member rebinds the shared category axis to its own points, so the axis
                    // categories come from the last member added.
                    series.XAxis.ItemsSource = Data;
                    series.ItemsSource = Data;
                    series.XAxis.Label = "{XValue}";
                    series.Legend = ChartLegend;
                    series.Title = spectrumItem.Name;
                    series.ValueMemberPath = "YValue";
                    series.YAxis.Title = "Arbitrary Intensity";
                    series.XAxis.Title = xAxisTitle.ToString();
                    series.MarkerType = MarkerType.None;
                    series.IsHighlightingEnabled = true;
                    series.IsHitTestVisible = true;
                    var plotBrush = _chartLineBrushes[Chart.Series.Count];
                    series.Brush = plotBrush;
                    series.MarkerBrush = plotBrush;

                    // Only the member that adds the axes records XAxisMin and XAxisMax: its first
                    // point, and its first point plus count minus 1.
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
            catch (Exception ex)
            {
                ERR sentMessage = new ERR(false);
                sentMessage.LogException(ex);
            }
        }

        /// <summary>
        /// Overlays a spectrum and its match on new axes over the wavenumber span both cover. The
        /// match is scaled so its peak equals the spectrum's display peak, and at most two series
        /// end up plotted.
        /// </summary>
        public void AddSeries(SpectrumItem spectrumItem, CorrelationItem matchItem, XaxisTitles xAxisTitle = XaxisTitles.Wavenumber)
        {
            try
            {
                if (!(spectrumItem.DisplayIntensities.Any()))
                {
                    spectrumItem.DisplayIntensities = DeepClone.CloneObject(spectrumItem.Intensities);
                }

                if (!(matchItem.DisplayIntensities.Any()))
                {
                    matchItem.DisplayIntensities = DeepClone.CloneObject(matchItem.Intensities);
                }

                // Old axes are removed first, but existing series are not, so the two-series check
                // below counts whatever is already plotted.
                Chart.Axes.Clear();

                XAxis = new CategoryXAxis();
                YAxis = new NumericYAxis();
                // The overlap starts at the later first wavenumber and ends at the earlier
                // first-plus-count. A spectrum at 400 with 1000 points and a match at 450 with 800
                // give 450 to 1250, or 800 points.
                int minWavenumber = spectrumItem.FirstWavenumber > matchItem.FirstWavenumber ? spectrumItem.FirstWavenumber : matchItem.FirstWavenumber;
                int maxWavenumber = (spectrumItem.FirstWavenumber + spectrumItem.DisplayIntensities.Count) < (matchItem.FirstWavenumber + matchItem.IntensitiesCount) ? (spectrumItem.FirstWavenumber + spectrumItem.DisplayIntensities.Count) : (matchItem.FirstWavenumber + matchItem.IntensitiesCount);

                int arrayCount = maxWavenumber - minWavenumber;
                XAxisMin = minWavenumber;
                XAxisMax = maxWavenumber;


                // Offsets into each array where the overlap begins; in that example the spectrum
                // skips 50 points and the match none.
                int secondIndex = 0;
                if (matchItem.FirstWavenumber < minWavenumber)
                {
                    secondIndex = minWavenumber - matchItem.FirstWavenumber;
                }

                int firstIndex = 0;
                if (spectrumItem.FirstWavenumber < minWavenumber)
                {
                    firstIndex = minWavenumber - spectrumItem.FirstWavenumber;
                }

                // Ratio of the spectrum's display peak to the match's raw peak: 500 over 250 gives
                // 2, lifting the match to the spectrum's height.
                float proportionOfSpectra = spectrumItem.DisplayIntensities.Max() / matchItem.Intensities.Max();

                Data = new ObservableCollection<DataSource>();
                for (int i = firstIndex; i < arrayCount + firstIndex; i++)
                {
                    // The offset is taken off again: with ResolutionFactor 1, index 50 gives 450 +
                    // 50 - 50 = 450, the overlap start.
                    Data.Add(new DataSource(spectrumItem.DisplayIntensities[i], (float)(minWavenumber + i / spectrumItem.ResolutionFactor - firstIndex)));
                }

                SecondData = new ObservableCollection<DataSource>();
                for (int i = secondIndex; i < arrayCount + secondIndex; i++)
                {
                    // The match reads its raw Intensities, not its display list, and uses the
                    // spectrum's ResolutionFactor for x.
                    SecondData.Add(new DataSource(matchItem.Intensities[i] * proportionOfSpectra, (float)(minWavenumber + i / spectrumItem.ResolutionFactor - secondIndex)));
                }

                if (Chart == null) return;
                if (Data == null) return;

                // With two or more series already plotted, nothing is added and the chart is left
                // without axes after the clear above.
                if (Chart.Series.Count >= 2) return; // no adding more than 2
                var series = new SplineSeries();

                series.XAxis = XAxis;
                series.YAxis = YAxis;
                series.XAxis.ItemsSource = Data;
                series.ItemsSource = Data;
                series.XAxis.Label = "{XValue}";
                series.Legend = ChartLegend;
                series.Title = spectrumItem.Name;
                series.ValueMemberPath = "YValue";
                series.YAxis.Title = "Arbitrary Intensity";
                series.XAxis.Title = xAxisTitle.ToString();
                series.MarkerType = MarkerType.None;
                var plotBrush = _chartLineBrushes[Chart.Series.Count];
                series.Brush = plotBrush;
                series.MarkerBrush = plotBrush;
                // The axes go on the chart with the first series; the second series reuses the
                // same objects.
                Chart.Axes.Add(series.XAxis);
                Chart.Axes.Add(series.YAxis);
                Chart.Series.Add(series);

                var secondSeries = new SplineSeries();

                secondSeries.XAxis = XAxis;
                secondSeries.YAxis = YAxis;
                // Binding the shared x-axis to SecondData makes the category labels come from the
                // match's points.
                secondSeries.XAxis.ItemsSource = SecondData;
                secondSeries.ItemsSource = SecondData;
                secondSeries.XAxis.Label = "{XValue}";
                secondSeries.Legend = ChartLegend;
                secondSeries.Title = matchItem.Name;
                secondSeries.ValueMemberPath = "YValue";
                secondSeries.YAxis.Title = "Arbitrary Intensity";
                secondSeries.XAxis.Title = xAxisTitle.ToString();
                secondSeries.MarkerType = MarkerType.None;
                // Read after the first series is added, so the match takes the next brush in the
                // list.
                plotBrush = _chartLineBrushes[Chart.Series.Count];
                secondSeries.Brush = plotBrush;
                secondSeries.MarkerBrush = plotBrush;
                Chart.Series.Add(secondSeries);
            }
            catch (Exception ex)
            {
                ERR sentMessage = new ERR(false);
                sentMessage.LogException(ex);
            }
        }
        /// <summary>
        /// Removes a series from the chart's collection.
        /// </summary>
        public void RemoveSeries()
        {
            // Removes the most recently added series; an empty chart is left as it is.
            if (Chart.Series.Count <= 0) return;
            Chart.Series.RemoveAt(Chart.Series.Count - 1);
        }

        /// <summary>
        /// Removes all series from the chart.
        /// </summary>
        public void ClearAllSeries()
        {
            // Axes remain; call ClearChartAxes as well to empty the chart fully.
            if (Chart.Series == null) return;
            if (Chart.Series.Count <= 0) return;
            Chart.Series.Clear();
        }

        /// <summary>
        /// Removes all axes from the chart.
        /// </summary>
        public void ClearChartAxes()
        {
            // XAxisMin and XAxisMax are kept, but an empty axis collection still makes the next
            // add build new axes.
            if (Chart.Axes == null) return;
            if(Chart.Axes.Count < 1) return;
            Chart.Axes.Clear();
        }
        /// <summary>
        /// Adds circle markers to the series of the indexed chart object.
        /// </summary>
        public void AddMarkers(int seriesIndex)
        {
            // seriesIndex must be in range and point to a SplineSeries, or the indexer or cast
            // throws. The line-coloured marker brush is replaced by black.
            var series = (SplineSeries)Chart.Series[seriesIndex];
            series.MarkerBrush = Brushes.Black;
            series.MarkerType = MarkerType.Circle;
        }
    }
}
