using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.DataTypes;

namespace Torratra.Processing
{
    /// <supplement>
    /// The main arithmetic computations on spectra.
    /// </supplement>
    public static class Arithmetic
    {
        /// <summary>
        /// Calculates the average intensity of the values in a spectrum.
        /// </summary>
        /// <param name="spectrumItem">A spectrum.</param>
        public static double AverageIntensity(SpectrumItem spectrumItem)
        {
            // Throws InvalidOperationException when the spectrum holds no intensities.
            return spectrumItem.Intensities.Average();
        }

        /// <summary>
        /// Takes two items of type SpectrumItem and returns the accurate wave-number range
        /// in which the two spectra overlape.
        /// </summary>
        /// <param name="spectrumA">The first spectrum.</param>
        /// <param name="spectrumB">The second spectrum.</param>
        /// <returns>Start and end wavenumbers.</returns>
        /// <seealso cref="SpectrumItem"/>
        public static List<int> CommonRange(
            SpectrumItem spectrumA, SpectrumItem spectrumB)
        {
            // The shared range starts at the later of the two first wavenumbers.
            int minWaveNumber = Math.Max(
                spectrumA.FirstWavenumber, spectrumB.FirstWavenumber);

            // The end is first wavenumber plus count, one past the last sample, so the range is
            // half-open. Example: spectra starting at 100 and 120 with 50 and 50 points give [120,
            // 150). If the spectra do not overlap, the end is below the start.
            int maxWaveNumber = Math.Min(
                spectrumA.FirstWavenumber + spectrumA.IntensitiesCount,
                spectrumB.FirstWavenumber + spectrumB.IntensitiesCount);

            return new List<int>() { minWaveNumber, maxWaveNumber };
        }
    }
}
