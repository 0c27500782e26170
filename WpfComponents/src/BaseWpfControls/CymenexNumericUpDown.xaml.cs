/*
 * A numeric spinner that keeps a double Value between Minimum and Maximum, rounded to
 * DecimalPoints, and mirrors it as invariant-culture text in ValueText. Typed input is filtered
 * first, then parsed, clamped and rounded in the ValueText callback, which writes Value; writing
 * Value clamps and rounds again and rewrites the text. A private view model that holds the control
 * supplies step commands that move Value by Interval and stop at the bounds.
 */
using Torratra.Helpers;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows;

namespace WpfComponents.BaseWpfControls
{
    public partial class CymenexNumericUpDown : UserControl
    {
        /// <summary>
        /// Matches any text that contains a digit or a dot; a minus sign or any other character is
        /// rejected, so negative values cannot be typed and can only be reached through a command
        /// or code.
        /// </summary>
        Regex numRegex = new Regex("[0-9.]");

        private static double defaultInterval = 1.0;
        private static double defaultMinimum = 0.0;
        private static double defaultMaximum = 100.0;
        private static int defaultDecimal = 2;

        public static readonly DependencyProperty ValueTextProperty =
         DependencyProperty.Register("ValueText", typeof(string), typeof(CymenexNumericUpDown), new PropertyMetadata(new string('K', 0), new PropertyChangedCallback(ValueTextChanged)));

        private static void ValueTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var decimals = (int)d.GetValue(DecimalPointsProperty);
            // With two decimals the format is "0.00"; with zero decimals it is "0", with no
            // separator.
            var format = decimals > 0 ? $"0.{new string('0', decimals)}" : "0";
            var newValue = ((string)e.NewValue).Replace(" ", string.Empty);

            // Empty text, a lone dot or other text that does not parse is reset from Value instead.
            // Parsing and formatting use the invariant culture, so the dot is always the separator.
            if (newValue != string.Empty && newValue != "." && double.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                var max = (double)d.GetValue(MaximumProperty);
                var min = (double)d.GetValue(MinimumProperty);

                if (result > max)
                    result = max;
                else if (result < min)
                    result = min;

                d.SetValue(ValueProperty, Math.Round(result, (int)d.GetValue(DecimalPointsProperty)));
                // Writing Value above already fired ValueChanged, which set this same text.
                // Writing it again here also normalizes input such as "3.14159" to "3.14" when
                // Value was already 3.14, which raised no callback. This write re-enters the
                // callback with "3.14", which parses to the same value and text, so the chain
                // stops there.
                d.SetValue(ValueTextProperty, ((double)d.GetValue(ValueProperty)).ToString(format, CultureInfo.InvariantCulture));
            }
            else
                d.SetValue(ValueTextProperty, ((double)d.GetValue(ValueProperty)).ToString(format, CultureInfo.InvariantCulture));
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(CymenexNumericUpDown), new PropertyMetadata(0.0, ValueChanged));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            // Rounds before storing, and ValueChanged then clamps and rounds again; with the
            // defaults, 150.456 ends as 100 with the text "100.00".
            set { SetValue(ValueProperty, Math.Round(value, DecimalPoints)); }
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double value = (double)e.NewValue, max = (double)d.GetValue(MaximumProperty), min = (double)d.GetValue(MinimumProperty);
            var decimals = (int)d.GetValue(DecimalPointsProperty);

            if (value > max)
            {
                value = max;
            }
            else if (value < min)
            {
                value = min;
            }
            var format = decimals > 0 ? $"0.{new string('0', decimals)}" : "0";
            // Writing the property inside its own change callback re-enters once with the clamped
            // value. That pass stores an equal value, which WPF does not report as a change, so
            // the recursion ends. Minimum, Maximum and DecimalPoints have no callback, so changing
            // them leaves the current Value and text unchanged until the next write.
            d.SetValue(ValueProperty, Math.Round(value, (int)d.GetValue(DecimalPointsProperty)));
            d.SetValue(ValueTextProperty, ((double)d.GetValue(ValueProperty)).ToString(format, CultureInfo.InvariantCulture));
        }

        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(double), typeof(CymenexNumericUpDown), new PropertyMetadata(defaultInterval));

        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(CymenexNumericUpDown), new PropertyMetadata(defaultMinimum));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(CymenexNumericUpDown), new PropertyMetadata(defaultMaximum));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty DecimalPointsProperty =
            DependencyProperty.Register("DecimalPoints", typeof(int), typeof(CymenexNumericUpDown), new PropertyMetadata(defaultDecimal));

        public int DecimalPoints
        {
            get { return (int)GetValue(DecimalPointsProperty); }
            set { SetValue(DecimalPointsProperty, value); }
        }

        public string ValueText { get; set; }

        public CymenexNumericUpDown()
        {
            InitializeComponent();
            ViewModel = new CymenexNumbericUpDownViewModel(this);
        }

        public object ViewModel { get; set; }

        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!numRegex.IsMatch(e.Text))
            {
                e.Handled = true;
                return;
            }
            else if (e.Text == ".")
            {
                // A dot is accepted only if the box has none yet. The check runs against the whole
                // current text, so a dot typed over a selection that contains the existing dot is
                // still blocked.
                e.Handled = CymenexNumericUpDown_ValueTextBox.Text.Contains(".");
            }
        }
        private class CymenexNumbericUpDownViewModel : ViewModelBase
        {
            private CymenexNumericUpDown _userControl;

            public CymenexNumbericUpDownViewModel(CymenexNumericUpDown uc)
            {
                _userControl = uc;
                AddCommand = new RelayCommand<object>(Add);
                SubtractCommand = new RelayCommand<object>(Subtract);
            }

            public RelayCommand<object> AddCommand { get; set; }

            public RelayCommand<object> SubtractCommand { get; set; }


            private void Add(object obj)
            {
                // A step past the bound lands exactly on it: with Value 99.5, Interval 1 and
                // Maximum 100 the result is 100, not 100.5. SetValue bypasses the Value wrapper's
                // rounding, but ValueChanged still rounds.
                if (_userControl.Value + _userControl.Interval > _userControl.Maximum)
                    _userControl.SetValue(CymenexNumericUpDown.ValueProperty, _userControl.Maximum);
                else
                    _userControl.SetValue(CymenexNumericUpDown.ValueProperty, _userControl.Value + _userControl.Interval);

            }
            private void Subtract(object obj)
            {
                if (_userControl.Value - _userControl.Interval < _userControl.Minimum)
                    _userControl.SetValue(CymenexNumericUpDown.ValueProperty, _userControl.Minimum);
                else
                    _userControl.SetValue(CymenexNumericUpDown.ValueProperty, _userControl.Value - _userControl.Interval);
            }
        }
    }
}
