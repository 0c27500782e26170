/*
 * Negates a bool for one-way WPF bindings; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torratra.Helpers
{
    [ValueConversion(typeof (bool), typeof (bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A target type other than bool throws. A non-bool value throws at the cast instead.
            if (targetType != typeof (bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
