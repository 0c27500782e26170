/*
 * Converts a bool to one of two settable Visibility values for WPF bindings, and back again. By
 * default true gives Visible and false gives Collapsed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torratra.Helpers
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BooleanToVisibilityHidden : IValueConverter
    {
        #region Public properties

        /// <summary>
        /// Can be set from XAML to override the defaults set in the constructor.
        /// </summary>
        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        #endregion // Public properties

        #region Constructors

        public BooleanToVisibilityHidden()
        {
            // set defaults
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }

        #endregion // Constructors

        #region IValueConverter Members

        public object Convert([SuppressMessage("ReSharper", "UnusedParameter.Local")] object value, [SuppressMessage("ReSharper", "UnusedParameter.Local")]Type targetType, [SuppressMessage("ReSharper", "UnusedParameter.Local")]
                              object parameter, [SuppressMessage("ReSharper", "UnusedParameter.Local")]CultureInfo culture)
        {
            // Null, or any other non-bool value, gives null rather than either Visibility.
            if (!(value is bool))
                return null;

            return (((bool) value) ? TrueValue : FalseValue);
        }

        public object ConvertBack([SuppressMessage("ReSharper", "UnusedParameter.Local")]object value, [SuppressMessage("ReSharper", "UnusedParameter.Local")]Type targetType,
                                  [SuppressMessage("ReSharper", "UnusedParameter.Local")]object parameter, [SuppressMessage("ReSharper", "UnusedParameter.Local")]CultureInfo culture)
        {
            // TrueValue is checked first, so if both properties hold the same Visibility, that
            // value converts back to true. Any unmatched value gives null.
            if (object.Equals(value, TrueValue))
                return true;

            if (object.Equals(value, FalseValue))
                return false;

            return null;
        }

        #endregion // IValueConverter Members
    }
}
