namespace Torratra.Common
{
    using System;

    public static class Extensions
    {
        /// <summary>
        /// Ignores its receiver and always returns a zero span.
        /// </summary>
        public static TimeSpan Zero(this TimeSpan timeSpan)
        {
            return new TimeSpan(0, 0, 0, 0, 0);
        }

        public static bool IsZero(this TimeSpan timeSpan)
        {
            return timeSpan.Equals(new TimeSpan(0, 0, 0, 0, 0));
        }

        /// <summary>
        /// string.IsNullOrEmpty as an extension, so it can be called on a null text.
        /// </summary>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}
