using System;
using System.Collections.Generic;
using Torratra.Common;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// The current version of a library: the library as JSON, its columns for listing and its
    /// signatures.
    /// </summary>
    public class DbLibrary
    {
        public Guid LibraryId { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The Library as JSON.
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// The number of samples in the library, as text.
        /// </summary>
        public string ResultTable { get; set; }

        /// <summary>
        /// The event that saved this version.
        /// </summary>
        public Guid EventId { get; set; }

        public List<DbLibraryLevelOneSignature> LevelOneSignatures { get; set; } = new List<DbLibraryLevelOneSignature>();

        public List<DbLibraryLevelTwoSignature> LevelTwoSignatures { get; set; } = new List<DbLibraryLevelTwoSignature>();

        /// <summary>
        /// The library the row holds.
        /// </summary>
        public Library ToLibrary()
        {
            return JsonTools.Deserialize<Library>(Json);
        }

        /// <summary>
        /// Takes the name, version and content of the library; returns this row.
        /// </summary>
        public DbLibrary SyncLibrary(Library library)
        {
            Name = library.Name;
            Version = library.Version;
            Json = JsonTools.Serialize(library);
            return this;
        }

        /// <summary>
        /// The library the row holds, so a row can stand where a Library is expected.
        /// </summary>
        public static implicit operator Library(DbLibrary row)
        {
            return row.ToLibrary();
        }
    }
}
