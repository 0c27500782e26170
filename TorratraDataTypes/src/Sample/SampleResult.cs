using System;
using System.Collections.Generic;

namespace Torratra.DataTypes.Sample
{
    /// <summary>
    /// One identification match of a sample: the library spectrum it matched and how well.
    /// </summary>
    public class SampleResult
    {
        public string Name { get; set; }

        public List<float> Intensities { get; set; }

        public int FirstWavenumber { get; set; }

        public string SourceLibraryName { get; set; }

        public Guid SourceLibraryGuid { get; set; }

        public float ResultScore { get; set; }

        public string ResultDetails { get; set; }

        public string ResultType { get; set; }

        public string Cas { get; set; }
    }

    /// <summary>
    /// A match as listed in the database's result table, without its spectrum.
    /// </summary>
    public class SampleResultBrief
    {
        public string Name { get; set; }

        public string SourceLibraryName { get; set; }

        public Guid SourceLibraryGuid { get; set; }

        public float ResultScore { get; set; }

        public string ResultDetails { get; set; }

        public string ResultType { get; set; }

        public string Cas { get; set; }
    }

    /// <summary>
    /// A sample's results as kept in the database's result table.
    /// </summary>
    public class SampleResults
    {
        public double? PValueResult { get; set; }

        public List<SampleResultBrief> Results { get; set; }
    }

    /// <summary>
    /// Signature levels of a sample as compared with SampleAdapter.SignatureLevel.
    /// </summary>
    public static class SignatureTypes
    {
        public const int NoSignifier = 0;
    }
}
