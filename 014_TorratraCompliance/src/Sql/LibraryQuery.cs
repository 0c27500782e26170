using System;
using System.Collections.Generic;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Libraries: the current version of each, and the archive of every saved version.
    /// </summary>
    public class LibraryQuery
    {
        private readonly SignedTable<DbLibrary, DbLibraryLevelOneSignature, DbLibraryLevelTwoSignature> _libraries;
        private readonly Table<DbArchiveLibrary> _archive;

        internal LibraryQuery(DatabaseManager db, SignedTable<DbLibrary, DbLibraryLevelOneSignature, DbLibraryLevelTwoSignature> libraries)
        {
            _libraries = libraries;
            _archive = new Table<DbArchiveLibrary>(db, "LibraryArchive");
        }

        /// <summary>
        /// The current version of the library with its signatures, or null.
        /// </summary>
        public DbLibrary Get(Guid libraryId)
        {
            return _libraries.Get(libraryId);
        }

        /// <summary>
        /// The current version of every library, with signatures.
        /// </summary>
        public List<DbLibrary> GetAll()
        {
            return _libraries.Select("1 = 1");
        }

        /// <summary>
        /// Saves the current version of a library, new or changed.
        /// </summary>
        public bool Add(DbLibrary library)
        {
            return _libraries.Save(library);
        }

        /// <summary>
        /// Saves the changed current version, with its signatures.
        /// </summary>
        public bool SaveFlush(DbLibrary library)
        {
            return _libraries.Save(library);
        }

        /// <summary>
        /// Deletes the current version; the archive keeps every version.
        /// </summary>
        public bool Delete(Guid libraryId)
        {
            return _libraries.Delete(libraryId);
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
            return _archive.Insert(new DbArchiveLibrary { LibraryId = library.LibraryId, Name = library.Name, Version = library.Version, Json = library.Json, EventId = eventId, Comment = comment });
        }

        /// <summary>
        /// Every archived version of every library.
        /// </summary>
        public IEnumerable<DbArchiveLibrary> GetAllArchived()
        {
            return _archive.Select("1 = 1");
        }

        /// <summary>
        /// Every archived version of one library.
        /// </summary>
        public IEnumerable<DbArchiveLibrary> GetAllArchivedById(Guid libraryId)
        {
            return _archive.Select("LibraryId = @p0", libraryId);
        }
    }
}
