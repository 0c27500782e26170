using System;
using System.Collections.Generic;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Objects kept as a current version with its signatures, and an archive of every saved version.
    /// </summary>
    public abstract class VersionedQuery<TRow, TOne, TTwo, TArchive> where TRow : class where TOne : class where TTwo : class where TArchive : class
    {
        private readonly string _archiveKey;

        internal VersionedQuery(DatabaseManager db, SignedTable<TRow, TOne, TTwo> rows, string archiveName, string archiveKey)
        {
            Rows = rows;
            Archive = new Table<TArchive>(db, archiveName);
            _archiveKey = archiveKey;
        }

        internal SignedTable<TRow, TOne, TTwo> Rows { get; }

        internal Table<TArchive> Archive { get; }

        /// <summary>
        /// The current version with its signatures, or null.
        /// </summary>
        public TRow Get(Guid id)
        {
            return Rows.Get(id);
        }

        /// <summary>
        /// The current version of every object, with signatures.
        /// </summary>
        public List<TRow> GetAll()
        {
            return Rows.Select("1 = 1");
        }

        /// <summary>
        /// Saves the current version, new or changed.
        /// </summary>
        public bool Add(TRow row)
        {
            return Rows.Save(row);
        }

        /// <summary>
        /// Saves the changed current version, with its signatures.
        /// </summary>
        public bool SaveFlush(TRow row)
        {
            return Rows.Save(row);
        }

        /// <summary>
        /// Every archived version of every object.
        /// </summary>
        public IEnumerable<TArchive> GetAllArchived()
        {
            return Archive.Select("1 = 1");
        }

        /// <summary>
        /// Every archived version of one object.
        /// </summary>
        public IEnumerable<TArchive> GetAllArchivedById(Guid id)
        {
            return Archive.Select(_archiveKey + " = @p0", id);
        }
    }
}
