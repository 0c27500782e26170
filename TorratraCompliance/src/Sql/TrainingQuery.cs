using System;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Training sets: the current version of each, and the archive of every saved version.
    /// </summary>
    public class TrainingQuery : VersionedQuery<DbTraining, DbTrainingLevelOneSignature, DbTrainingLevelTwoSignature, DbArchiveTraining>
    {
        internal TrainingQuery(DatabaseManager db, SignedTable<DbTraining, DbTrainingLevelOneSignature, DbTrainingLevelTwoSignature> trainings)
            : base(db, trainings, "TrainingArchive", "TrainingId")
        {
        }

        /// <summary>
        /// Deletes the current version; the archive keeps every version.
        /// </summary>
        public bool Delete(Guid trainingId)
        {
            return Rows.Delete(trainingId);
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
            return Archive.Insert(new DbArchiveTraining { TrainingId = training.TrainingId, Name = training.Name, Version = training.Version, Json = training.Json, EventId = eventId, Comment = comment });
        }
    }
}
