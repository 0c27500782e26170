using System;
using System.Linq;

namespace Torratra.DataTypes
{
    public static class SpectrometerTypeExtensions
    {
        /// <summary>
        /// The instrument model named by a model text such as "QT Ascend" or "MX-ORF 60":
        /// letters and digits are compared without case; an unknown model is Raman.
        /// </summary>
        public static SpectrometerType GetSpectrometerType(this string model)
        {
            string key = new string((model ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            foreach (SpectrometerType type in Enum.GetValues(typeof(SpectrometerType)))
            {
                if (string.Equals(type.ToString(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return type;
                }
            }
            return SpectrometerType.Raman;
        }
    }
}
