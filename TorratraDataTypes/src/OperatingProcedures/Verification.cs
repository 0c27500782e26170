using System;

namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// Verification step of a procedure: the training set version its p-value model comes from.
    /// </summary>
    [Serializable]
    public class Verification
    {
        public Guid TrainingSet { get; set; }

        public string TrainingSetName { get; set; }

        public int Version { get; set; }

        public string SampleName { get; set; }

        /// <summary>
        /// Stored as the complement of the interval shown, e.g. 0.05 for 95%.
        /// </summary>
        public double ConfidenceInterval { get; set; }
    }
}
