/*
 * Holds process-wide version information and a flag as settable statics, and formats the version
 * for display.
 */
using System;
using System.Text;

namespace Torratra.Common
{
    public static class GlobalStrings
    {
        static GlobalStrings()
        {
            SoftwareVersion = new Version(0, 0);
            BetaVersion = string.Empty;
        }

        public static Version SoftwareVersion { get; set; }

        public static string BetaVersion { get; set; }

        public static string VersionText
        {
            get
            {
                StringBuilder buffer = new StringBuilder(SoftwareVersion.ToString(3));
                if (!string.IsNullOrEmpty(BetaVersion))
                {
                    buffer.AppendFormat(" Beta {0}", BetaVersion);
                }
                return buffer.ToString();
            }
        }

        public static bool IsVelvivel { get; set; }
    }
}
