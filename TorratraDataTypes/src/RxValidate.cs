using System.Globalization;
using Torratra.DataTypes.Methods;

namespace Torratra.DataTypes
{
    /// <summary>
    /// Cuts the framing off instrument replies: start characters from the front and trimEnd
    /// characters from the end.
    /// </summary>
    public class RxValidate : IRxValidate
    {
        /// <summary>
        /// False when the reply is shorter than its framing, or when notEmpty is set and nothing
        /// is left; value is then empty.
        /// </summary>
        public bool RxSubstring(string response, int start, int trimEnd, out string value, bool notEmpty = true)
        {
            value = string.Empty;
            if (response == null || start < 0 || trimEnd < 0 || response.Length < start + trimEnd)
            {
                return false;
            }
            value = response.Substring(start, response.Length - start - trimEnd);
            return !notEmpty || value.Length > 0;
        }

        /// <summary>
        /// The value inside the framing; 0 when it is not a number.
        /// </summary>
        public void RxParseFloat(string response, int start, int trimEnd, out float value)
        {
            string text;
            value = 0;
            if (RxSubstring(response, start, trimEnd, out text))
            {
                float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            }
        }

        /// <summary>
        /// The value inside the framing; 0 when it is not a whole number.
        /// </summary>
        public void RxParseI32(string response, int start, int trimEnd, out int value, bool notEmpty = true)
        {
            string text;
            value = 0;
            if (RxSubstring(response, start, trimEnd, out text, notEmpty))
            {
                int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }
        }
    }
}
