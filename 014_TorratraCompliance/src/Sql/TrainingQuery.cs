using System;
using System.Collections.Generic;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Training sets: the current version of each, and the archive of every saved version.
    /// </summary>
    public class TrainingQuery
    {
        private readonly SignedTable<DbTraining, DbTrainingLevelOneSignature, DbTrainingLevelTwoSignature> _trainings;
        private readonly Table<DbArchiveTraining> _archive;

        internal TrainingQuery(DatabaseManager db, SignedTable<DbTraining, DbTrainingLevelOneSignature, DbTrainingLevelTwoSignature> trainings)
        {
            _trainings = trainings;
            _archive = new Table<DbArchiveTraining>(db, "TrainingArchive");
        }

        /// <summary>
        /// The current version of the training set with its signatures, or null.
        /// </summary>
        public DbTraining Get(Guid trainingId)
        {
            return _trainings.Get(trainingId);
        }

        /// <summary>
        /// The current version of every training set, with signatures.
        /// </summary>
        public List<DbTraining> GetAll()
        {
            return _trainings.Select("1 = 1");
        }

        /// <summary>
        /// Saves the current version of a training set, new or changed.
        /// </summary>
        public bool Add(DbTraining training)
        {
            return _trainings.Save(training);
        }

        /// <summary>
        /// Saves the changed current version, with its signatures.
        /// </summary>
        public bool SaveFlush(DbTraining training)
        {
            return _trainings.Save(training);
        }

        /// <summary>
        /// Deletes the current version; the archive keeps every version.
        /// </summary>
        public bool Delete(Guid trainingId)
        {
            return _trainings.Delete(trainingId);
        }

        /// <summary>
        /// Whether the training set has a current version.
        /// </summary>
        public bool Exists(Guid trainingId)
        {
            return Get(trainingId) != null;
        }

        /// <summary>
        /// Adds this version to the archive with the event that saved it and the save comment.
        /// </summary>
        public bool ArchiveTraining(DbTraining training, Guid eventId, string comment)
        {
            return _archive.Insert(new DbArchiveTraining { TrainingId = training.TrainingId, Name = training.Name, Version = training.Version, Json = training.Json, EventId = eventId, Comment = comment });
        }

        /// <summary>
        /// Every archived version of every training set.
        /// </summary>
        public IEnumerable<DbArchiveTraining> GetAllArchived()
        {
            return _archive.Select("1 = 1");
        }

        /// <summary>
        /// Every archived version of one training set.
        /// </summary>
        public IEnumerable<DbArchiveTraining> GetAllArchivedById(Guid trainingId)
        {
            return _archive.Select("TrainingId = @p0", trainingId);
        }
    }
}
