using System;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Libraries: the current version of each, and the archive of every saved version.
    /// </summary>
    public class LibraryQuery : VersionedQuery<DbLibrary, DbLibraryLevelOneSignature, DbLibraryLevelTwoSignature, DbArchiveLibrary>
    {
        internal LibraryQuery(DatabaseManager db, SignedTable<DbLibrary, DbLibraryLevelOneSignature, DbLibraryLevelTwoSignature> libraries)
            : base(db, libraries, "LibraryArchive", "LibraryId")
        {
        }

        /// <summary>
        /// Deletes the current version; the archive keeps every version.
        /// </summary>
        public bool Delete(Guid libraryId)
        {
            return Rows.Delete(libraryId);
        }

        /// <summary>
        /// Whether the library has a current version.
        /// </summary>
        public bool Exists(Guid libraryId)
        {
            return Get(libraryId) != null;
        }

        /// <summary>
        /// Adds this version to the archive with the event that saved it and the save comment.
        /// </summary>
        public bool ArchiveLibrary(DbLibrary library, Guid eventId, string comment)
        {
            return Archive.Insert(new DbArchiveLibrary { LibraryId = library.LibraryId, Name = library.Name, Version = library.Version, Json = library.Json, EventId = eventId, Comment = comment });
        }
    }
}
