using System;
using System.Collections.Generic;
using Torratra.Common;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// The current version of a training set (a Library with a verification model): the set as
    /// JSON, its model, its columns for listing and its signatures.
    /// </summary>
    public class DbTraining
    {
        public Guid TrainingId { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The Library of the training set as JSON.
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// The verification model built from the set, as JSON.
        /// </summary>
        public string ModelJson { get; set; }

        /// <summary>
        /// The event that saved this version.
        /// </summary>
        public Guid EventId { get; set; }

        public List<DbTrainingLevelOneSignature> LevelOneSignatures { get; set; } = new List<DbTrainingLevelOneSignature>();

        public List<DbTrainingLevelTwoSignature> LevelTwoSignatures { get; set; } = new List<DbTrainingLevelTwoSignature>();

        /// <summary>
        /// The training set the row holds.
        /// </summary>
        public Library ToLibrary()
        {
            return JsonTools.Deserialize<Library>(Json);
        }

        /// <summary>
        /// Takes the name, version and content of the training set; returns this row.
        /// </summary>
        public DbTraining SyncLibrary(Library library)
        {
            Name = library.Name;
            Version = library.Version;
            Json = JsonTools.Serialize(library);
            return this;
        }

        /// <summary>
        /// The training set the row holds, so a row can stand where a Library is expected.
        /// </summary>
        public static implicit operator Library(DbTraining row)
        {
            return row.ToLibrary();
        }
    }
}
