using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.Common;
using Torratra.DataTypes;

namespace Torratra.Processing
{
    public static class ProfilerAlgorithms
    {
        private const string _logger = "Torratra.Processing.ProfilerAlgorithms";

        public static SpectrumItem CarronAlgorithm(SpectrumGroup spectrumGroup, bool smooth = false)
        {
            var retVal = new SpectrumItem();
            try
            {
                if (spectrumGroup != null)
                {
                    var spects = new List<SpectrumItem>(spectrumGroup.Spectra.Count);
                    spects.AddRange(spectrumGroup.Spectra);
                    retVal = CarronAlgorithm(spects, smooth);
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "CarronAlgorithm[SpectrumGroup]", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Carron's algorithm to remove scatter effects, generated a "fluorescence corrected Raman spectrum"
        /// The technique works by adding multiple spectra from different spots of one sample, 
        /// and subtracting the standard deviation at each wavenumber multiplied by a prefactor (the ratio of maximum intensities).
        /// </summary>
        /// <param name="spectrumItems"></param>
        /// <param name="smooth"></param>
        /// <returns></returns>
        public static SpectrumItem CarronAlgorithm(List<SpectrumItem> spectrumItems, bool smooth = false)
        {
            var retVal = new SpectrumItem();
            try
            {
                // The first spectrum sets the length for all of them. A shorter spectrum later in
                // the list throws, and an empty list throws; either way the exception is logged
                // and an empty SpectrumItem is returned.
                int sIC = spectrumItems[0].IntensitiesCount, sC = spectrumItems.Count;
                List<double> averages = new List<double>(sIC), stdevs = new List<double>(sIC);
                for (int i = 0; i < sIC; i++)
                {
                    var average = 0.0;
                    for (int j = 0; j < sC; j++)
                    {
                        average += spectrumItems[j].Intensities[i];
                    }// end for j

                    average /= sC;
                    averages.Add(average);

                    var stdv = 0.0;
                    for (int j = 0; j < sC; j++)
                    {
                        stdv += (spectrumItems[j].Intensities[i] - average) * (spectrumItems[j].Intensities[i] - average);
                    }// end for j

                    // This is the square root of the summed squared deviations. It is not divided
                    // by the count, so the spread grows with the number of spectra; the ratio on
                    // line 78 scales that size back out.
                    stdv = Math.Sqrt(stdv);

                    stdevs.Add(stdv);

                }// end for i

                retVal.Intensities = new List<float>(sIC);
                var resultIntensities = new List<double>(sIC);
                // The prefactor is the ratio of the largest mean to the largest spread, so the
                // strongest spread point is scaled up to the height of the strongest mean.
                // Example: max average 1000, max stdev 200 gives a factor of 5, so each point
                // becomes average minus 5 times its spread. If every spectrum is identical, for
                // example a group of one, there is no spread and the average is kept.
                var prefactor = stdevs.Max() == 0 ? 0 : averages.Max() / stdevs.Max();
                for (int i = 0; i < sIC; i++)
                {
                    resultIntensities.Add(averages[i] - stdevs[i] * prefactor);
                }

                if (smooth)
                {
                    resultIntensities = SpectralConvert.BoxcarDecaySmooth(resultIntensities, 5, 1);
                }

                foreach (var item in resultIntensities)
                {
                    retVal.Intensities.Add((float)item);
                }

                retVal.DisplayIntensities = retVal.Intensities;
                // The start wavenumber is fixed at 400 and not copied from the inputs.
                retVal.FirstWavenumber = 400;
                retVal.Name = "CarronSum";

            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "CarronAlgorithm[List<SpectrumItem>]", ex);
            }// end-try catch
            return retVal;
        }

        /// <summary>
        /// Divide by the maximum, subtract the result. It's an unstable way to establish a reasonable ratio
        /// that will reduce the fluorescence as much as possible while yielding a strong signal.
        /// </summary>
        /// <param name="above"></param>
        /// <param name="below"></param>
        /// <param name="smooth"></param>
        /// <returns></returns>
        public static SpectrumItem NormalizeAndSubtract(SpectrumItem above, SpectrumItem below, bool smooth = false)
        {
            var retVal = new SpectrumItem();
            try
            {
                var firstWavenumber = above.FirstWavenumber;
                // Spectra of different lengths are skipped and an empty SpectrumItem is returned.
                if (above.IntensitiesCount == below.IntensitiesCount)
                {
                    // Both spectra are divided by the same shared maximum, so their relative
                    // heights are kept.
                    var max = (above.Intensities.Max() > below.Intensities.Max()) ? above.Intensities.Max() :
                        below.Intensities.Max();
                    above = (SpectrumItem)SpectralConvert.Normalize(above, max);
                    below = (SpectrumItem)SpectralConvert.Normalize(below, max);

                    retVal.Intensities = (SpectrumItem)SpectralConvert.Subtract(above, below);
                    if (smooth)
                    {
                        retVal.Intensities = (SpectrumItem)SpectralConvert.BoxcarDecaySmooth(retVal, 5, 1);
                    }
                    retVal.AcquireDateTime = DateTime.Now;
                    retVal.FirstWavenumber = firstWavenumber;
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "NormalizeAndSubtract", ex);
            }// end-try catch
            return retVal;
        }

        /// <summary>
        /// Normalize and subtract, but find the optimized best ratio.
        /// </summary>
        /// <param name="above"></param>
        /// <param name="below"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public static SpectrumItem ResidualSubtraction(
            SpectrumItem above, SpectrumItem below, double resolution = 0.05)
        {
            var retVal = new SpectrumItem();
            try
            {
                // Resolutions outside [0.01, 1] fall back to 0.05. This keeps the step count small
                // and always positive.
                if (resolution < 0.01 || resolution > 1) resolution = 0.05;
                var firstWavenumber = above.FirstWavenumber;
                if (above.IntensitiesCount == below.IntensitiesCount)
                {
                    var minResidual = double.MaxValue;
                    var max = (above.Intensities.Max() > below.Intensities.Max()) ? above.Intensities.Max() :
                        below.Intensities.Max();

                    double currentNormalization = 1;
                    // Scales the below spectrum down in steps of resolution, starting at a ratio
                    // of 1. The loop stops at the first step whose absolute residual sum does not
                    // improve, so only the first local minimum is found. Example: with resolution
                    // 0.05 the ratios tried are 1, 0.95, 0.90, and so on.
                    while (currentNormalization > resolution)
                    {
                        above = (SpectrumItem)SpectralConvert.Normalize(above, max);
                        below = (SpectrumItem)SpectralConvert.Normalize(below, max * currentNormalization);

                        List<float> newInten = (SpectrumItem)SpectralConvert.Subtract(above, below);
                        var sumAbs = newInten.Aggregate(0.0, (current, intensity) => current + Math.Abs(intensity));
                        if (sumAbs < minResidual)
                        {
                            minResidual = sumAbs;
                            retVal.Intensities = newInten;
                            // The winning ratio is stored as invariant-culture text, so it reads
                            // the same under any locale.
                            retVal.Comment = currentNormalization.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            currentNormalization -= resolution;
                        }
                        else
                        {
                            // The search ends on the first step that does not improve.
                            break;
                        }
                    }
                    retVal.AcquireDateTime = DateTime.Now;
                    retVal.FirstWavenumber = firstWavenumber;

                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "ResidualSubtraction", ex);
            }// end-try catch
            return retVal;
        }

        /// <summary>
        /// Subtracts the below spectrum from the above spectrum.
        /// </summary>
        /// <param name="above"></param>
        /// <param name="below"></param>
        /// <returns></returns>
        public static SpectrumItem SubractSpectra(SpectrumItem above, SpectrumItem below)
        {
            var retVal = new SpectrumItem();
            try
            {
                retVal.Intensities = (SpectrumItem)SpectralConvert.Subtract(above, below);
                retVal.FirstWavenumber = above.FirstWavenumber;
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "SubtractSpectra", ex);
            }// end-try catch
            return retVal;
        }
        
        public static SpectrumItem SubtractionAtAboveMax(SpectrumItem above, SpectrumItem below, bool smooth = false)
        {
            var retVal = new SpectrumItem { Intensities = new List<float>(above.IntensitiesCount) };
            try
            {
                var firstWavenumber = above.FirstWavenumber;
                if (above.IntensitiesCount == below.IntensitiesCount)
                {
                    float maxInt = float.MinValue;
                    int maxIndex = 0;
                    for (int i = 0; i < above.Intensities.Count; i++)
                    {
                        if (above.Intensities[i] > maxInt)
                        {
                            maxInt = above.Intensities[i];
                            maxIndex = i;
                        }
                    }// end- for i

                    // Scales the below spectrum so that it equals above at above's highest point,
                    // which leaves the difference zero there. If below is zero at that index, k
                    // becomes infinite. The scaling writes into the caller's below list.
                    var k = maxInt / below.Intensities[maxIndex];
                    for (int i = 0; i < below.Intensities.Count; i++)
                    {
                        below.Intensities[i] = below.Intensities[i] * k;
                    }// end- for i

                    for (int i = 0; i < below.Intensities.Count; i++)
                    {
                        // The sign is the reverse of SubractSpectra: this computes scaled below
                        // minus above.
                        retVal.Intensities.Add(below.Intensities[i] - above.Intensities[i]);
                    }// end- for i

                    if (smooth)
                    {
                        retVal.Intensities = (SpectrumItem)SpectralConvert.BoxcarDecaySmooth(retVal, 5, 1);
                    }

                    retVal.AcquireDateTime = DateTime.Now;
                    retVal.FirstWavenumber = firstWavenumber;
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "SubtractionAtAboveMax", ex);
            }// end-try catch
            return retVal;
        }

        public static SpectrumItem AddSpectra(SpectrumItem first, SpectrumItem second)
        {
            var retVal = new SpectrumItem();
            try
            {
                retVal.Intensities = (SpectrumItem)SpectralConvert.Addition(first, second);
                retVal.FirstWavenumber = first.FirstWavenumber;
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "AddSpectra", ex);
            }// end-try catch
            return retVal;
        }
        
        /// <summary>
        /// Calculates the Pearson correlation coefficient for the SpectrumItem as the sample with the LibrarySpectrum as the
        /// ideal reference. 
        /// The Pearson correlation is the covariance divided by the product of 
        /// the standard deviations.
        /// </summary>
        /// <param name="sampleItem">The sample to be profiled against the library.</param>
        /// <param name="libraryItem">The library, or standard against which the sample is to be measured.</param>
        /// <returns>The squared pearson correlation coefficient, clamped to the interval [0, 1].</returns>
        public static double PearsonCorrelation(SpectrumItem sampleItem, SpectrumItem libraryItem)
        {
            //https://en.wikipedia.org/wiki/Pearson_correlation_coefficient

            double pcScore = 0.0;
            try
            {//beware, there are many dangerous situations from division by zero

                List<float> a = libraryItem.Intensities
                     , b = sampleItem.Intensities;

                // The sample length is used for both lists. A shorter library spectrum throws, and
                // the exception is caught so the result is 0.
                int min = sampleItem.IntensitiesCount; //should already be the same size
                var aMean = 0.0;
                var bMean = 0.0;
                for (int i = 0; i < min; i++) //find the means
                {
                    aMean += a[i];
                    bMean += b[i];
                }// end- for i
                bMean /= min;
                aMean /= min;

                var aS = 0.0;
                var bS = 0.0;
                var pcInner = 0.0;
                for (int i = 0; i < min; i++)
                {
                    var aTemp = a[i] - aMean;
                    var bTemp = b[i] - bMean;
                    aS += aTemp * aTemp;
                    bS += bTemp * bTemp;
                    pcInner += (aTemp * bTemp);
                }// end- for i

                // If either spectrum is flat, aSbS is zero and the score becomes NaN. NaN fails
                // both clamp tests and is returned as NaN.
                var aSbS = Math.Sqrt(aS * bS);
                pcScore = pcInner / aSbS;
                // Squaring gives r², so a perfect inverse match also scores 1. The clamp only
                // guards against rounding.
                pcScore *= pcScore;
                if (pcScore > 1) pcScore = 1;
                else if (pcScore < 0) pcScore = 0;

            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "PearsonCorrelation", ex);
            }// end-try catch

            return pcScore;
        }
    }
}
