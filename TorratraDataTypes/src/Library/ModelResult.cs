using System.Collections.Generic;
using VelvivelPredictionFramework.DataTypes;

namespace Torratra.DataTypes.Library
{
    /// <summary>
    /// Outcome of building a training set's p-value model: whether it passed, the model as
    /// JSON, or why it failed.
    /// </summary>
    public class ModelResult
    {
        public ModelResult(float pValue, bool pass, List<ISample> samples)
        {
            PValue = pValue;
            Pass = pass;
            Samples = samples;
            JsonModel = string.Empty;
            ErrorMessage = string.Empty;
        }

        public float PValue { get; set; }

        public bool Pass { get; set; }

        /// <summary>
        /// The samples the model was built from.
        /// </summary>
        public List<ISample> Samples { get; set; }

        public string JsonModel { get; set; }

        public string ErrorMessage { get; set; }
    }
}
