// Stands in for XamDataChart and its series, axes and legend of the Infragistics WPF charts (not
// served here): a plain drawing of each series as a line over a category X axis (item index) and a
// numeric Y axis, zoomed with the mouse wheel through WindowRect, with a crosshair and a legend.
// Spline series are drawn as straight lines between the points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Charts")]

namespace Infragistics.Controls.Charts
{
    /// <summary>The mark drawn at each point of a series.</summary>
    public enum MarkerType { None, Circle }

    /// <summary>
    /// The zoom window (fractions of the whole range) and the pixel area a value is mapped through.
    /// </summary>
    public class ScalerParams
    {
        public ScalerParams(Rect windowRect, Rect viewportRect, bool isInverted = false)
        {
            WindowRect = windowRect;
            ViewportRect = viewportRect;
            IsInverted = isInverted;
        }

        public Rect WindowRect { get; }
        public Rect ViewportRect { get; }
        public bool IsInverted { get; }
    }

    /// <summary>
    /// Base class of the axes.
    /// </summary>
    public abstract class Axis : Control
    {
        private string _title;

        /// <summary>Text shown beside the axis.</summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; Chart?.Refresh(); }
        }

        internal XamDataChart Chart { get; set; }

        /// <summary>
        /// The axis value at a pixel of the viewport, linear through the zoom window.
        /// </summary>
        public abstract double GetUnscaledValue(double unscaledValue, ScalerParams p);

        /// <summary>The pixel of the viewport at which an axis value lies.</summary>
        internal abstract double GetScaledValue(double value, Rect window, Size viewport);

        protected static FormattedText Text(string text, Visual visual, double size = 11)
        {
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Brushes.Black, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        }
    }

    /// <summary>
    /// The X axis: one category per item of ItemsSource, at equal steps.
    /// </summary>
    public class CategoryXAxis : Axis
    {
        private IEnumerable _itemsSource;
        private string _label;

        /// <summary>The items, one category each.</summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set { _itemsSource = value; Chart?.Refresh(); }
        }

        /// <summary>The label of a category: a property path of the item in braces, e.g. "{XValue}".</summary>
        public string Label
        {
            get { return _label; }
            set { _label = value; Chart?.Refresh(); }
        }

        internal int Count { get; set; }

        /// <inheritdoc />
        public override double GetUnscaledValue(double unscaledValue, ScalerParams p)
        {
            double fraction = (unscaledValue - p.ViewportRect.Left) / p.ViewportRect.Width * p.WindowRect.Width + p.WindowRect.Left;
            return fraction * Math.Max(Count - 1, 1);
        }

        internal override double GetScaledValue(double value, Rect window, Size viewport)
        {
            return (value / Math.Max(Count - 1, 1) - window.Left) / window.Width * viewport.Width;
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Rect window = Chart?.WindowRect ?? new Rect(0, 0, 1, 1);
            string path = Label?.Trim('{', '}');
            for (int tick = 0; tick <= 5 && items.Count > 0; tick++)
            {
                double x = ActualWidth * tick / 5;
                int index = (int)Math.Round(GetUnscaledValue(x, new ScalerParams(window, new Rect(RenderSize))));
                if (index < 0 || index >= items.Count)
                {
                    continue;
                }
                object value = string.IsNullOrEmpty(path) ? index : XamDataChart.Member(items[index], path);
                FormattedText text = Text(string.Format(CultureInfo.CurrentCulture, "{0:0.##}", value), this);
                drawingContext.DrawLine(new Pen(Brushes.Gray, 1), new Point(x, 0), new Point(x, 4));
                drawingContext.DrawText(text, new Point(Math.Min(Math.Max(x - text.Width / 2, 0), ActualWidth - text.Width), 5));
            }
            FormattedText title = Text(Title, this, 12);
            drawingContext.DrawText(title, new Point((ActualWidth - title.Width) / 2, ActualHeight - title.Height - 2));
        }
    }

    /// <summary>
    /// The Y axis: from the lowest value of its series to MaximumValue (or the highest value).
    /// </summary>
    public class NumericYAxis : Axis
    {
        private double _maximumValue = double.NaN;

        /// <summary>The top of the axis; unset, below or at the lowest value the highest value is used.</summary>
        public double MaximumValue
        {
            get { return _maximumValue; }
            set { _maximumValue = value; Chart?.Refresh(); }
        }

        /// <summary>Whether the axis picks its own range (this one always uses the data and MaximumValue).</summary>
        public bool UseSmartAxis { get; set; }

        internal double ActualMinimum { get; set; }
        internal double ActualMaximum { get; set; } = 1;

        /// <inheritdoc />
        public override double GetUnscaledValue(double unscaledValue, ScalerParams p)
        {
            double fraction = (unscaledValue - p.ViewportRect.Top) / p.ViewportRect.Height * p.WindowRect.Height + p.WindowRect.Top;
            return ActualMaximum - fraction * (ActualMaximum - ActualMinimum);
        }

        internal override double GetScaledValue(double value, Rect window, Size viewport)
        {
            return ((ActualMaximum - value) / (ActualMaximum - ActualMinimum) - window.Top) / window.Height * viewport.Height;
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect window = Chart?.WindowRect ?? new Rect(0, 0, 1, 1);
            for (int tick = 0; tick <= 5; tick++)
            {
                double y = ActualHeight * tick / 5;
                double value = GetUnscaledValue(y, new ScalerParams(window, new Rect(RenderSize)));
                FormattedText text = Text(value.ToString("G4", CultureInfo.CurrentCulture), this);
                drawingContext.DrawLine(new Pen(Brushes.Gray, 1), new Point(ActualWidth - 4, y), new Point(ActualWidth, y));
                drawingContext.DrawText(text, new Point(ActualWidth - 6 - text.Width, Math.Min(Math.Max(y - text.Height / 2, 0), ActualHeight - text.Height)));
            }
            FormattedText title = Text(Title, this, 12);
            drawingContext.PushTransform(new RotateTransform(-90));
            drawingContext.DrawText(title, new Point(-(ActualHeight + title.Width) / 2, 0));
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// Base class of the series: the values of ValueMemberPath of the items of ItemsSource, one per
    /// category.
    /// </summary>
    public abstract class Series : Control
    {
        private IEnumerable _itemsSource;

        /// <summary>The items.</summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (_itemsSource is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= OnItemsChanged;
                }
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += OnItemsChanged;
                }
                Chart?.Refresh();
            }
        }

        /// <summary>Name of the items' property that holds the value.</summary>
        public string ValueMemberPath { get; set; }

        /// <summary>Name shown in the legend.</summary>
        public string Title { get; set; }

        /// <summary>The legend that lists this series.</summary>
        public Legend Legend { get; set; }

        public MarkerType MarkerType { get; set; }
        public Brush Brush { get; set; } = Brushes.Blue;
        public Brush MarkerBrush { get; set; }
        public bool IsHighlightingEnabled { get; set; }

        /// <summary>The X axis.</summary>
        public CategoryXAxis XAxis { get; set; }

        /// <summary>The Y axis.</summary>
        public NumericYAxis YAxis { get; set; }

        internal XamDataChart Chart { get; set; }

        internal List<double> Values { get; private set; } = new List<double>();

        internal void ReadValues()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var property = items.Count > 0 && ValueMemberPath != null ? items[0].GetType().GetProperty(ValueMemberPath) : null;
            Values = items.Select(item => property != null && item != null
                    ? Convert.ToDouble(property.GetValue(item), CultureInfo.InvariantCulture)
                    : double.NaN)
                .ToList();
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (XAxis == null || YAxis == null || Chart == null)
            {
                return;
            }
            Rect window = Chart.WindowRect;
            var pen = new Pen(Brush ?? Brushes.Blue, 1.5);
            var geometry = new StreamGeometry();
            var points = new List<Point>();
            using (StreamGeometryContext context = geometry.Open())
            {
                bool open = false;
                for (int i = 0; i < Values.Count; i++)
                {
                    if (double.IsNaN(Values[i]) || double.IsInfinity(Values[i]))
                    {
                        open = false;
                        continue;
                    }
                    var point = new Point(XAxis.GetScaledValue(i, window, RenderSize), YAxis.GetScaledValue(Values[i], window, RenderSize));
                    points.Add(point);
                    if (open)
                    {
                        context.LineTo(point, true, false);
                    }
                    else
                    {
                        context.BeginFigure(point, false, false);
                        open = true;
                    }
                }
            }
            drawingContext.PushClip(new RectangleGeometry(new Rect(RenderSize)));
            drawingContext.DrawGeometry(null, pen, geometry);
            if (MarkerType == MarkerType.Circle)
            {
                foreach (Point point in points)
                {
                    drawingContext.DrawEllipse(MarkerBrush ?? Brush, null, point, 3, 3);
                }
            }
            drawingContext.Pop();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Chart?.Refresh();
        }
    }

    /// <summary>Straight lines between the points.</summary>
    public class LineSeries : Series
    {
    }

    /// <summary>A smooth line through the points (drawn here as straight lines).</summary>
    public class SplineSeries : Series
    {
    }

    /// <summary>
    /// Lists the series that name it, each with its colour and title.
    /// </summary>
    public class Legend : ContentControl
    {
        private readonly StackPanel _items = new StackPanel();

        /// <summary>
        /// Creates an empty legend.
        /// </summary>
        public Legend()
        {
            Content = _items;
        }

        /// <summary>Whether the entries run down or across.</summary>
        public Orientation Orientation
        {
            get { return _items.Orientation; }
            set { _items.Orientation = value; }
        }

        internal void Show(IEnumerable<Series> series)
        {
            _items.Children.Clear();
            foreach (Series s in series)
            {
                var entry = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
                entry.Children.Add(new Rectangle { Width = 14, Height = 3, Fill = s.Brush, Margin = new Thickness(0, 0, 4, 0) });
                entry.Children.Add(new TextBlock { Text = s.Title });
                _items.Children.Add(entry);
            }
        }
    }

    /// <summary>
    /// The chart: Y axes on the left, X axes below, the series over the plot area between them.
    /// </summary>
    public class XamDataChart : Control
    {
        private const double AxisWidth = 70;
        private const double AxisHeight = 40;
        private List<UIElement> _parts = new List<UIElement>();
        private Rect _windowRect = new Rect(0, 0, 1, 1);
        private Point? _mouse;

        /// <summary>
        /// Creates an empty chart.
        /// </summary>
        public XamDataChart()
        {
            Background = Brushes.Transparent;
            ClipToBounds = true;
            Series.CollectionChanged += OnPartsChanged;
            Axes.CollectionChanged += OnPartsChanged;
        }

        /// <summary>The series drawn.</summary>
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        /// <summary>The axes drawn.</summary>
        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        /// <summary>The legend of the chart's series.</summary>
        public Legend Legend { get; set; }

        public Visibility CrosshairVisibility { get; set; } = Visibility.Collapsed;
        public bool HorizontalZoomable { get; set; }
        public bool VerticalZoomable { get; set; }
        public Visibility OverviewPlusDetailPaneVisibility { get; set; }

        /// <summary>The part of the whole range that is shown, as fractions (0,0,1,1 unzoomed).</summary>
        public Rect WindowRect
        {
            get { return _windowRect; }
            set { _windowRect = value; Refresh(); }
        }

        /// <summary>Shows the whole range again.</summary>
        public void ResetZoom()
        {
            WindowRect = new Rect(0, 0, 1, 1);
        }

        internal static object Member(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            Type type = item.GetType();
            return type.GetProperty(path)?.GetValue(item) ?? type.GetField(path)?.GetValue(item);
        }

        /// <summary>
        /// Works out the axis ranges from the series and redraws everything.
        /// </summary>
        internal void Refresh()
        {
            foreach (Series series in Series)
            {
                series.ReadValues();
                if (series.XAxis != null)
                {
                    series.XAxis.Chart = this;
                }
                if (series.YAxis != null)
                {
                    series.YAxis.Chart = this;
                }
            }
            foreach (CategoryXAxis axis in Series.Select(s => s.XAxis).Concat(Axes.OfType<CategoryXAxis>()).Where(a => a != null).Distinct())
            {
                axis.Count = Math.Max(axis.ItemsSource?.Cast<object>().Count() ?? 0,
                    Series.Where(s => s.XAxis == axis).Select(s => s.Values.Count).DefaultIfEmpty(0).Max());
            }
            foreach (NumericYAxis axis in Series.Select(s => s.YAxis).Concat(Axes.OfType<NumericYAxis>()).Where(a => a != null).Distinct())
            {
                var values = Series.Where(s => s.YAxis == axis).SelectMany(s => s.Values)
                    .Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
                axis.ActualMinimum = values.Count > 0 ? values.Min() : 0;
                double maximum = values.Count > 0 ? values.Max() : 1;
                axis.ActualMaximum = axis.MaximumValue > axis.ActualMinimum ? axis.MaximumValue : maximum;
                if (axis.ActualMaximum <= axis.ActualMinimum)
                {
                    axis.ActualMaximum = axis.ActualMinimum + 1;
                }
            }
            foreach (Legend legend in Series.Select(s => s.Legend).Concat(new[] { Legend }).Where(l => l != null).Distinct())
            {
                legend.Show(Series.Where(s => (s.Legend ?? Legend) == legend));
            }
            foreach (UIElement part in _parts)
            {
                part.InvalidateVisual();
            }
            InvalidateVisual();
        }

        /// <inheritdoc />
        protected override int VisualChildrenCount
        {
            get { return _parts.Count; }
        }

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index)
        {
            return _parts[index];
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement part in _parts)
            {
                part.Measure(constraint);
            }
            return new Size(double.IsInfinity(constraint.Width) ? 400 : constraint.Width,
                double.IsInfinity(constraint.Height) ? 250 : constraint.Height);
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Rect plot = PlotArea(arrangeBounds);
            foreach (UIElement part in _parts)
            {
                if (part is NumericYAxis)
                {
                    part.Arrange(new Rect(0, plot.Top, plot.Left, plot.Height));
                }
                else if (part is CategoryXAxis)
                {
                    part.Arrange(new Rect(plot.Left, plot.Bottom, plot.Width, AxisHeight));
                }
                else
                {
                    part.Arrange(plot);
                }
            }
            return arrangeBounds;
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            Rect plot = PlotArea(RenderSize);
            drawingContext.DrawRectangle(null, new Pen(Brushes.LightGray, 1), plot);
            if (CrosshairVisibility == Visibility.Visible && _mouse.HasValue && plot.Contains(_mouse.Value))
            {
                var pen = new Pen(Brushes.Gray, 0.5);
                drawingContext.DrawLine(pen, new Point(plot.Left, _mouse.Value.Y), new Point(plot.Right, _mouse.Value.Y));
                drawingContext.DrawLine(pen, new Point(_mouse.Value.X, plot.Top), new Point(_mouse.Value.X, plot.Bottom));
            }
        }

        /// <inheritdoc />
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _mouse = e.GetPosition(this);
            if (CrosshairVisibility == Visibility.Visible)
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Zooms in (wheel forward) or out around the mouse on the zoomable directions.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            Rect plot = PlotArea(RenderSize);
            Point at = e.GetPosition(this);
            double factor = e.Delta > 0 ? 0.8 : 1.25;
            Rect w = WindowRect;
            double x = w.Left + (at.X - plot.Left) / plot.Width * w.Width;
            double y = w.Top + (at.Y - plot.Top) / plot.Height * w.Height;
            double width = HorizontalZoomable ? Math.Min(w.Width * factor, 1) : w.Width;
            double height = VerticalZoomable ? Math.Min(w.Height * factor, 1) : w.Height;
            double left = Math.Min(Math.Max(x - (x - w.Left) * width / w.Width, 0), 1 - width);
            double top = Math.Min(Math.Max(y - (y - w.Top) * height / w.Height, 0), 1 - height);
            WindowRect = new Rect(left, top, width, height);
            e.Handled = true;
        }

        private static Rect PlotArea(Size size)
        {
            return new Rect(AxisWidth, 10, Math.Max(size.Width - AxisWidth - 10, 1), Math.Max(size.Height - AxisHeight - 10, 1));
        }

        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (UIElement part in _parts)
            {
                RemoveVisualChild(part);
            }
            _parts = Axes.Cast<UIElement>().Concat(Series).Distinct()
                .Where(p => VisualTreeHelper.GetParent(p) == null).ToList();
            foreach (UIElement part in _parts)
            {
                AddVisualChild(part);
            }
            foreach (Axis axis in Axes)
            {
                axis.Chart = this;
            }
            foreach (Series series in Series)
            {
                series.Chart = this;
            }
            Refresh();
            InvalidateMeasure();
        }
    }
}
