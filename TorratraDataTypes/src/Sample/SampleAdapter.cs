using System;
using System.Collections.Generic;
using Torratra.Common;

namespace Torratra.DataTypes.Sample
{
    /// <summary>
    /// A sample as listed and shown, with the ids of its signers.
    /// </summary>
    public class SampleAdapter
    {
        public SampleAdapter(Sample sample)
            : this(sample, null, null)
        {
        }

        public SampleAdapter(Sample sample, List<Guid> levelOneSigners, List<Guid> levelTwoSigners)
        {
            Sample = sample;
            LevelOneSigners = levelOneSigners ?? new List<Guid>();
            LevelTwoSigners = levelTwoSigners ?? new List<Guid>();
        }

        public Sample Sample { get; }

        public List<Guid> LevelOneSigners { get; }

        public List<Guid> LevelTwoSigners { get; }

        public Guid SampleId
        {
            get { return Sample.SampleId; }
        }

        public string Name
        {
            get { return Sample.Name; }
        }

        /// <summary>
        /// Local time the sample was taken.
        /// </summary>
        public DateTime DateTime
        {
            get { return new GlobalDateTime(Sample.ComplianceMetaData?.Created ?? 0).ToDateTime().DateTime; }
        }

        /// <summary>
        /// The sample's verification p-value; null when it has none.
        /// </summary>
        public double? PValue
        {
            get { return Sample.PValueResult; }
        }

        /// <summary>
        /// Whether the p-value passes: not below the level of the sample's procedure
        /// (Verification.ConfidenceInterval), as PValueModelController rules. Null without a
        /// p-value or a verification level.
        /// </summary>
        public bool? Pass
        {
            get
            {
                var level = Sample.OperatingProcedure?.Verification?.ConfidenceInterval;
                return Sample.PValueResult == null || level == null ? (bool?)null : Sample.PValueResult >= level;
            }
        }

        /// <summary>
        /// 2 once signed at level two, 1 when signed at level one only, else
        /// SignatureTypes.NoSignifier.
        /// </summary>
        public int SignatureLevel
        {
            get { return LevelTwoSigners.Count > 0 ? 2 : LevelOneSigners.Count > 0 ? 1 : SignatureTypes.NoSignifier; }
        }
    }
}
