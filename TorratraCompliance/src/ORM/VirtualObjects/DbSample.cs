using System;
using System.Collections.Generic;
using Torratra.Common;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// The current version of a sample: the sample as JSON, its columns for listing and its
    /// signatures.
    /// </summary>
    public class DbSample
    {
        private DbSample()
        {
        }

        /// <summary>
        /// A row for a sample saved by the given event.
        /// </summary>
        public DbSample(Guid eventId, Guid sampleId, string name, string json, GlobalDateTime created, string deviceSerialNumber)
        {
            EventId = eventId;
            SampleId = sampleId;
            Name = name;
            Json = json;
            Created = created.UnixTime;
            DeviceSerialNumber = deviceSerialNumber;
        }

        public Guid SampleId { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The Sample as JSON.
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// The sample's results (SampleResults) as JSON.
        /// </summary>
        public string ResultTable { get; set; }

        /// <summary>
        /// Unix time of the sample's last change.
        /// </summary>
        public long Modified { get; set; }

        /// <summary>
        /// Highest level the sample is signed at: 0, 1 or 2.
        /// </summary>
        public int SignatureLevel { get; set; }

        /// <summary>
        /// The event that saved this version.
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// Unix time the sample was taken.
        /// </summary>
        public long Created { get; set; }

        /// <summary>
        /// Serial number of the device that took the sample.
        /// </summary>
        public string DeviceSerialNumber { get; set; }

        public List<DbSampleLevelOneSignature> LevelOneSignatures { get; set; } = new List<DbSampleLevelOneSignature>();

        public List<DbSampleLevelTwoSignature> LevelTwoSignatures { get; set; } = new List<DbSampleLevelTwoSignature>();

        /// <summary>
        /// The sample the row holds, with the row's version, so a row can stand where a Sample is
        /// expected.
        /// </summary>
        public static implicit operator Sample(DbSample row)
        {
            var sample = JsonTools.Deserialize<Sample>(row.Json);
            sample.Version = row.Version;
            return sample;
        }
    }
}
