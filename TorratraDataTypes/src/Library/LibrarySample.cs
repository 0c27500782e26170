using System;
using System.Collections.Generic;

namespace Torratra.DataTypes.Library
{
    using Sample = Torratra.DataTypes.Sample.Sample;

    /// <summary>
    /// A sample's spectrum as held in a library or training set.
    /// </summary>
    [Serializable]
    public class LibrarySample
    {
        public LibrarySample()
        {
            Intensities = new List<float>();
        }

        /// <summary>
        /// Takes the sample's id, name and a copy of its spectrum; marked baselined when the
        /// sample's procedure already baselined it.
        /// </summary>
        public LibrarySample(Sample sample)
        {
            SampleId = sample.SampleId;
            Name = sample.Name;
            FirstWavenumber = sample.FirstWavenumber;
            Intensities = sample.Intensities != null ? new List<float>(sample.Intensities) : new List<float>();
            if (sample.OperatingProcedure?.PostProcessing != null && sample.OperatingProcedure.PostProcessing.Baseline)
            {
                Processed = ProcessingFlags.Baseline;
            }
        }

        public Guid SampleId { get; set; }

        public string Name { get; set; }

        public int FirstWavenumber { get; set; }

        public List<float> Intensities { get; set; }

        public int IntensitiesCount
        {
            get { return Intensities.Count; }
        }

        /// <summary>
        /// Processing already applied to Intensities.
        /// </summary>
        public ProcessingFlags Processed { get; set; }
    }
}
