/*
 * Small string-splitting extensions. Each one drops empty pieces, so repeated separators count as
 * one.
 */
namespace Torratra.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class StringTools
    {
        public static int TokenCount(this string str)
        {
            // "Hi, you there." splits on space, period, comma, tab and question mark into 3
            // tokens.
            const string separators = " .,\t?";
            return str.Split(separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Length;
        }

        public static List<string> GetTokensFromCarriageReturn(this string str)
        {
            const char separators = '\r';
            // Only '\r' separates, so "a\r\nb" gives "a" and "\nb", and the second token keeps its
            // '\n'.
            return str.Split(separators.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static string[] SplitByWhiteSpace(this string str)
        {
            return str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
