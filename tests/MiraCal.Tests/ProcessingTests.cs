/*
 * Checks the spectral routines on synthetic spectra built from Gaussian peaks laid on constant or
 * sloped baselines. Each test builds its input, runs one routine and compares the result with the
 * known clean curve or expected values, within tolerances. Peak draws the peaks and Spread
 * measures how noisy a result is while ignoring a constant offset. All inputs are generated in
 * code, and the noise comes from a fixed seed, so every run sees the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Torratra.DataTypes;
using Torratra.Processing;

namespace MiraCal.Tests
{
    /// <summary>
    /// The spectral processing that acquisition and the processing view run on every spectrum.
    /// </summary>
    [TestFixture]
    public class ProcessingTests
    {
        /// <summary>
        /// Length of every synthetic spectrum except the long line.
        /// </summary>
        private const int Points = 1000;

        private static double Peak(int index, int centre, double height, double width)
        {
            // A Gaussian that equals height at the centre; one width away it is about 0.607 times
            // height, for example 3000 → about 1820.
            return height * Math.Exp(-0.5 * Math.Pow((index - centre) / width, 2));
        }

        /// <summary>
        /// Standard deviation of the differences: how far a curve strays from another beyond a
        /// constant offset.
        /// </summary>
        private static double Spread(IEnumerable<double> differences)
        {
            var list = differences.ToList();
            var mean = list.Average();
            // Divides by Count, not Count − 1; differences {1, 3} give mean 2, squared deviations
            // summing to 2, and 2 / 2 = 1, so the spread is 1.
            return Math.Sqrt(list.Sum(d => (d - mean) * (d - mean)) / list.Count);
        }

        [Test]
        public void SavitzkyGolayKeepsAStraightLineStraight()
        {
            var line = Enumerable.Range(0, Points).Select(i => 1000.0 + 2.0 * i).ToArray();

            var smoothed = Smoothing.SavitzkyGolay(line, 15, 15, 0, 3, Points);

            // The smoothed output keeps the input length.
            Assert.AreEqual(Points, smoothed.Length);
            // Away from the ends, which the filter pads with zeros, every step stays the line's step.
            for (int i = 20; i < Points - 20; i++)
            {
                Assert.AreEqual(2.0, smoothed[i + 1] - smoothed[i], 1e-6, "step at " + i);
            }
            // A spectrum with no negative values is not shifted.
            Assert.AreEqual(line[500], smoothed[500], 1e-6);

            // A line longer than 16384 points is smoothed whole.
            var longLine = Enumerable.Range(0, 20000).Select(i => 1000.0 + 2.0 * i).ToArray();
            // Index 19000 lies past 16384, so matching there shows the far part of the line was
            // smoothed too.
            Assert.AreEqual(longLine[19000], Smoothing.SavitzkyGolay(longLine, 15, 15, 0, 3, 0)[19000], 1e-6);
        }

        [Test]
        public void SavitzkyGolayReducesTheNoiseOfAPeak()
        {
            // A fixed seed makes the noise and the thresholds below repeatable.
            var random = new Random(7);
            var clean = Enumerable.Range(0, Points).Select(i => 1000.0 + Peak(i, 500, 3000, 30)).ToArray();
            // Uniform noise between −100 and +100.
            var noisy = clean.Select(v => v + (random.NextDouble() - 0.5) * 200).ToArray();

            var smoothed = Smoothing.SavitzkyGolay(noisy, 15, 15, 0, 3, Points);

            // Indices 50 through 949, which leave out the padded ends.
            var interior = Enumerable.Range(50, Points - 100).ToList();
            var noiseBefore = Spread(interior.Select(i => noisy[i] - clean[i]));
            var noiseAfter = Spread(interior.Select(i => smoothed[i] - clean[i]));
            // The noise must drop to under half its level before smoothing.
            Assert.Less(noiseAfter, noiseBefore / 2);
            // The peak stays where it was.
            Assert.AreEqual(500, Array.IndexOf(smoothed, smoothed.Max()), 3);
        }

        [Test]
        public void BaselineCorrectionFlattensASlopedBaseline()
        {
            // Baseline rising from 200 by 0.5 per point, with narrow peaks of 2000 at 300 and 1500
            // at 600.
            var intensities = Enumerable.Range(0, Points)
                .Select(i => (float)(200 + 0.5 * i + Peak(i, 300, 2000, 8) + Peak(i, 600, 1500, 8)))
                .ToList();
            var spectrum = new SpectrumItem { Intensities = intensities };

            var corrected = SpectralMath.BaselineSpectrumItem(spectrum, 115, 0);

            Assert.AreEqual(Points, corrected.Count);
            // The baseline holds flat after the last window, so the check stops short of the end.
            foreach (var i in Enumerable.Range(0, Points - 2 * 115).Where(i => Math.Abs(i - 300) > 50 && Math.Abs(i - 600) > 50))
            {
                Assert.AreEqual(0, corrected[i], 2, "point " + i);
            }
            // After the baseline is removed, the peaks keep their heights within 25.
            Assert.AreEqual(2000, corrected[300], 25);
            Assert.AreEqual(1500, corrected[600], 25);
        }

        [Test]
        public void CorrelationScoresTheSameShapeOneAndAnotherLow()
        {
            var sample = Enumerable.Range(0, Points).Select(i => 100 + Peak(i, 400, 1000, 10)).ToList();
            // A positive scale and an offset leave Pearson correlation unchanged, so this copy
            // must score 1.
            var scaled = sample.Select(v => 3 * v + 50).ToList();
            var other = Enumerable.Range(0, Points).Select(i => 100 + Peak(i, 700, 1000, 10)).ToList();

            double same;
            double different;
            SpectralConvert.PearsonCorrelation(scaled, sample, out same);
            // Peaks 300 points apart barely overlap, so the score stays low.
            SpectralConvert.PearsonCorrelation(other, sample, out different);

            Assert.AreEqual(1.0, same, 1e-9);
            Assert.Less(different, 0.1);
        }

        [Test]
        public void AverageOfAGroupIsThePointwiseMean()
        {
            var group = new SpectrumGroup();
            group.AddChild(new SpectrumItem { FirstWavenumber = 200, Intensities = new List<float> { 2, 4, 6 } });
            group.AddChild(new SpectrumItem { FirstWavenumber = 200, Intensities = new List<float> { 4, 8, 10 } });

            SpectrumItem average;
            SpectralConvert.AverageSpectrumGroup(group, out average);

            // (2+4)/2 = 3, (4+8)/2 = 6, (6+10)/2 = 8.
            CollectionAssert.AreEqual(new List<float> { 3, 6, 8 }, average.Intensities);
            // The first wavenumber of the members carries over to the average.
            Assert.AreEqual(200, average.FirstWavenumber);
        }

        [Test]
        public void CarronOfAGroupOfOneSpectrumIsThatSpectrum()
        {
            var group = new SpectrumGroup();
            group.AddChild(new SpectrumItem { FirstWavenumber = 400, Intensities = new List<float> { 2, 4, 6 } });

            // With one member the result has that member's intensities unchanged.
            var result = ProfilerAlgorithms.CarronAlgorithm(group);

            CollectionAssert.AreEqual(new List<float> { 2, 4, 6 }, result.Intensities);
        }
    }
}
