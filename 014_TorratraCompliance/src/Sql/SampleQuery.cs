using System;
using System.Collections.Generic;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Samples: the current version of each, and the archive of every saved version.
    /// </summary>
    public class SampleQuery
    {
        private readonly SignedTable<DbSample, DbSampleLevelOneSignature, DbSampleLevelTwoSignature> _samples;
        private readonly Table<DbArchiveSample> _archive;

        internal SampleQuery(DatabaseManager db, SignedTable<DbSample, DbSampleLevelOneSignature, DbSampleLevelTwoSignature> samples)
        {
            _samples = samples;
            _archive = new Table<DbArchiveSample>(db, "SampleArchive");
        }

        /// <summary>
        /// The current version of the sample with its signatures, or null.
        /// </summary>
        public DbSample Get(Guid sampleId)
        {
            return _samples.Get(sampleId);
        }

        /// <summary>
        /// The current version of every sample, with signatures.
        /// </summary>
        public List<DbSample> GetAll()
        {
            return _samples.Select("1 = 1");
        }

        /// <summary>
        /// Saves the current version of a sample.
        /// </summary>
        public bool Add(DbSample sample)
        {
            return _samples.Save(sample);
        }

        /// <summary>
        /// Saves an imported sample as its current version.
        /// </summary>
        public bool Insert(DbSample sample)
        {
            return _samples.Save(sample);
        }

        /// <summary>
        /// Saves the changed current version, with its signatures.
        /// </summary>
        public bool SaveFlush(DbSample sample)
        {
            return _samples.Save(sample);
        }

        /// <summary>
        /// Deletes the current version; the archive keeps every version.
        /// </summary>
        public bool Delete(DbSample sample)
        {
            return sample != null && _samples.Delete(sample.SampleId);
        }

        /// <summary>
        /// Adds this version to the archive with the event that saved it and the save comment.
        /// </summary>
        public void ArchiveSample(DbSample sample, Guid eventId, string comment)
        {
            _archive.Insert(new DbArchiveSample { SampleId = sample.SampleId, Name = sample.Name, Version = sample.Version, Json = sample.Json, EventId = eventId, Comment = comment });
        }

        /// <summary>
        /// Every archived version of every sample.
        /// </summary>
        public IEnumerable<DbArchiveSample> GetAllArchived()
        {
            return _archive.Select("1 = 1");
        }

        /// <summary>
        /// Every archived version of one sample.
        /// </summary>
        public IEnumerable<DbArchiveSample> GetAllArchivedById(Guid sampleId)
        {
            return _archive.Select("SampleId = @p0", sampleId);
        }
    }
}
