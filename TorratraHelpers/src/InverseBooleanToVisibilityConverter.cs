/*
 * Maps a bool to one of two settable Visibility values and back. By default true gives Collapsed
 * and false gives Visible, the reverse of the usual boolean-to-visibility mapping.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torratra.Helpers
{
    // Based on BooleanToVisibilityConverter, but in the inverse

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class InverseBooleanToVisibilityConverter : IValueConverter
    {
        #region Public properties

        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        #endregion // Public properties

        #region Constructors

        public InverseBooleanToVisibilityConverter()
        {
            // set defaults
            TrueValue = Visibility.Collapsed;
            FalseValue = Visibility.Visible;
        }

        #endregion // Constructors

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or any other non-bool value, gives null rather than either Visibility.
            if (!(value is bool))
                return null;

            return (((bool) value) ? TrueValue : FalseValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TrueValue is checked first, so if both properties are set to the same Visibility, it
            // converts back to true. Unmatched values give null.
            if (Equals(value, TrueValue))
                return true;

            if (Equals(value, FalseValue))
                return false;

            return null;
        }

        #endregion // IValueConverter Members
    }
}
