/*
 * Declares how an instrument reply is cut to the text between its start and trimEnd framing and
 * read as numbers.
 */
namespace Torratra.DataTypes.Methods
{
    /// <summary>
    /// Checks and cuts instrument replies.
    /// </summary>
    public interface IRxValidate
    {
        /// <summary>
        /// The result tells whether the cut text can be used.
        /// </summary>
        bool RxSubstring(string response, int start, int trimEnd, out string value, bool notEmpty = true);

        void RxParseFloat(string response, int start, int trimEnd, out float value);

        void RxParseI32(string response, int start, int trimEnd, out int value, bool notEmpty = true);
    }
}
