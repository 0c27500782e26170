using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.Common;
using Torratra.DataTypes.Library;
using VelvivelPredictionFramework.DataTypes;

namespace Torratra.Processing.PValuePredictionModel
{
    /// <summary>
    /// The verification model of a training set. Each spectrum is standardised (mean 0, standard
    /// deviation 1). The model keeps the mean training spectrum and the spread of the training
    /// spectra around it: for each one its RMS distance to the mean of the others. A sample's
    /// p-value is the chance that a spectrum of the training set's kind lies at least as far from
    /// the mean, from the Student t prediction interval of those distances; the sample passes when
    /// its p-value is not below the procedure's level (Verification.ConfidenceInterval).
    /// </summary>
    public class PValueModelController
    {
        private const string _logger = "Torratra.Processing.PValuePredictionModel.PValueModelController";

        /// <summary>
        /// Fewest training spectra a model is built from.
        /// </summary>
        public const int MinimumSamples = 6;

        /// <summary>
        /// Builds the model of the training spectra. On success Pass is set, JsonModel holds the
        /// model and PValue the lowest p-value of a training spectrum; else ErrorMessage says why.
        /// </summary>
        public ModelResult GeneratePValueModel(string name, string author, IEnumerable<ISample> samples)
        {
            var training = samples.ToList();
            var result = new ModelResult(0f, false, training);
            var spectra = training.Select(sample => Standardise(sample.Intensities)).ToList();
            if (spectra.Count < MinimumSamples)
            {
                result.ErrorMessage = string.Format("A model needs at least {0} samples.", MinimumSamples);
                return result;
            }
            if (spectra.Any(spectrum => spectrum == null || spectrum.Length != spectra[0].Length))
            {
                result.ErrorMessage = "The samples must be spectra of the same length that are not flat.";
                return result;
            }

            var distances = spectra.Select((spectrum, i) => Distance(spectrum, Mean(spectra.Where((other, j) => j != i).ToList()))).ToList();
            var model = new PValueModel
            {
                Name = name,
                Author = author,
                Created = new GlobalDateTime(true).UnixTime,
                Count = spectra.Count,
                MeanSpectrum = Mean(spectra).ToList(),
                DistanceMean = distances.Average()
            };
            model.DistanceDeviation = Math.Sqrt(distances.Sum(d => (d - model.DistanceMean) * (d - model.DistanceMean)) / (spectra.Count - 1));
            if (model.DistanceDeviation <= 0)
            {
                result.ErrorMessage = "The samples do not differ, so their spread cannot be known.";
                return result;
            }

            result.JsonModel = JsonTools.Serialize(model);
            result.PValue = (float)spectra.Min(spectrum => PValue(model, spectrum));
            result.Pass = true;
            return result;
        }

        /// <summary>
        /// The sample's p-value against the model, and whether it passes at the level (for
        /// example 0.05). Pass is false and ErrorMessage set when the sample does not fit the model.
        /// </summary>
        public ModelResult PredictPValue(string jsonModel, ISample sample, double level)
        {
            var result = new ModelResult(0f, false, new List<ISample> { sample });
            try
            {
                var model = JsonTools.Deserialize<PValueModel>(jsonModel);
                var spectrum = Standardise(sample.Intensities);
                if (model == null || spectrum == null || spectrum.Length != model.MeanSpectrum.Count)
                {
                    result.ErrorMessage = "The sample is no spectrum of the length the model was built from.";
                    return result;
                }
                result.PValue = (float)PValue(model, spectrum);
                result.Pass = result.PValue >= level;
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "PredictPValue", ex);
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        private static double PValue(PValueModel model, double[] spectrum)
        {
            var t = (Distance(spectrum, model.MeanSpectrum.ToArray()) - model.DistanceMean) / (model.DistanceDeviation * Math.Sqrt(1 + 1.0 / model.Count));
            return StudentUpperTail(t, model.Count - 1);
        }

        private static double[] Standardise(List<float> intensities)
        {
            if (intensities == null || intensities.Count < 2)
            {
                return null;
            }
            var mean = intensities.Average(x => (double)x);
            var deviation = Math.Sqrt(intensities.Sum(x => (x - mean) * (x - mean)) / (intensities.Count - 1));
            return deviation > 0 ? intensities.Select(x => (x - mean) / deviation).ToArray() : null;
        }

        private static double[] Mean(List<double[]> spectra)
        {
            return Enumerable.Range(0, spectra[0].Length).Select(i => spectra.Average(spectrum => spectrum[i])).ToArray();
        }

        private static double Distance(double[] a, double[] b)
        {
            return Math.Sqrt(a.Select((x, i) => (x - b[i]) * (x - b[i])).Sum() / a.Length);
        }

        /// <summary>
        /// P(T >= t) for Student's t with the degrees of freedom, from the regularised
        /// incomplete beta function.
        /// </summary>
        private static double StudentUpperTail(double t, int degrees)
        {
            var tail = 0.5 * IncompleteBeta(degrees / (degrees + t * t), degrees / 2.0, 0.5);
            return t >= 0 ? tail : 1 - tail;
        }

        private static double IncompleteBeta(double x, double a, double b)
        {
            if (x <= 0 || x >= 1)
            {
                return x <= 0 ? 0 : 1;
            }
            var front = Math.Exp(LogGamma(a + b) - LogGamma(a) - LogGamma(b) + a * Math.Log(x) + b * Math.Log(1 - x));
            return x < (a + 1) / (a + b + 2) ? front * BetaFraction(x, a, b) / a : 1 - front * BetaFraction(1 - x, b, a) / b;
        }

        /// <summary>
        /// Continued fraction of the incomplete beta function (modified Lentz method).
        /// </summary>
        private static double BetaFraction(double x, double a, double b)
        {
            const double tiny = 1e-300;
            double c = 1, d = 1 - (a + b) * x / (a + 1);
            d = 1 / (Math.Abs(d) < tiny ? tiny : d);
            double h = d;
            for (int m = 1; m <= 200; m++)
            {
                for (int step = 0; step < 2; step++)
                {
                    double aa = step == 0
                        ? m * (b - m) * x / ((a + 2 * m - 1) * (a + 2 * m))
                        : -(a + m) * (a + b + m) * x / ((a + 2 * m) * (a + 2 * m + 1));
                    d = 1 + aa * d;
                    d = 1 / (Math.Abs(d) < tiny ? tiny : d);
                    c = 1 + aa / c;
                    c = Math.Abs(c) < tiny ? tiny : c;
                    h *= d * c;
                    if (step == 1 && Math.Abs(d * c - 1) < 1e-12)
                    {
                        return h;
                    }
                }
            }
            return h;
        }

        /// <summary>
        /// Natural logarithm of the gamma function (Lanczos approximation).
        /// </summary>
        private static double LogGamma(double x)
        {
            double[] coefficients = { 76.18009172947146, -86.50532032941677, 24.01409824083091, -1.231739572450155, 0.1208650973866179e-2, -0.5395239384953e-5 };
            double series = 1.000000000190015, y = x;
            foreach (var coefficient in coefficients)
            {
                series += coefficient / ++y;
            }
            return Math.Log(2.5066282746310005 * series / x) - (x + 5.5) + (x + 0.5) * Math.Log(x + 5.5);
        }

        /// <summary>
        /// The model as stored with the training set and sent to the device.
        /// </summary>
        public class PValueModel
        {
            public string Name { get; set; }

            public string Author { get; set; }

            public long Created { get; set; }

            /// <summary>
            /// Number of training spectra.
            /// </summary>
            public int Count { get; set; }

            /// <summary>
            /// Mean of the standardised training spectra.
            /// </summary>
            public List<double> MeanSpectrum { get; set; }

            /// <summary>
            /// Mean of the training spectra's distances to the mean of the others.
            /// </summary>
            public double DistanceMean { get; set; }

            /// <summary>
            /// Standard deviation of those distances.
            /// </summary>
            public double DistanceDeviation { get; set; }
        }
    }
}
