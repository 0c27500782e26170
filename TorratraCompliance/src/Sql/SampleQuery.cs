using System;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Samples: the current version of each, and the archive of every saved version.
    /// </summary>
    public class SampleQuery : VersionedQuery<DbSample, DbSampleLevelOneSignature, DbSampleLevelTwoSignature, DbArchiveSample>
    {
        internal SampleQuery(DatabaseManager db, SignedTable<DbSample, DbSampleLevelOneSignature, DbSampleLevelTwoSignature> samples)
            : base(db, samples, "SampleArchive", "SampleId")
        {
        }

        /// <summary>
        /// Saves an imported sample as its current version.
        /// </summary>
        public bool Insert(DbSample sample)
        {
            return Rows.Save(sample);
        }

        /// <summary>
        /// Deletes the current version; the archive keeps every version.
        /// </summary>
        public bool Delete(DbSample sample)
        {
            return sample != null && Rows.Delete(sample.SampleId);
        }

        /// <summary>
        /// Adds this version to the archive with the event that saved it and the save comment.
        /// </summary>
        public void ArchiveSample(DbSample sample, Guid eventId, string comment)
        {
            Archive.Insert(new DbArchiveSample { SampleId = sample.SampleId, Name = sample.Name, Version = sample.Version, Json = sample.Json, EventId = eventId, Comment = comment });
        }
    }
}
