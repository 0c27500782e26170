using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Operating procedures: the current version of each, and the archive of every saved
    /// version.
    /// </summary>
    public class OperatingProcedureQuery
    {
        private readonly SignedTable<DbOperatingProcedure, DbOpLevelOneSignature, DbOpLevelTwoSignature> _ops;
        private readonly Table<DbArchivedOp> _archive;

        internal OperatingProcedureQuery(DatabaseManager db, SignedTable<DbOperatingProcedure, DbOpLevelOneSignature, DbOpLevelTwoSignature> ops)
        {
            _ops = ops;
            _archive = new Table<DbArchivedOp>(db, "OperatingProcedureArchive");
        }

        /// <summary>
        /// The current version of the procedure if it is that version, or null.
        /// </summary>
        public DbOperatingProcedure GetFromGuidAndVersion(Guid opGuid, int version)
        {
            return _ops.Select("OperatingProcedureId = @p0 AND Version = @p1", opGuid, version).FirstOrDefault();
        }

        /// <summary>
        /// The current version of the procedure, if it has one.
        /// </summary>
        public IEnumerable<DbOperatingProcedure> GetFromOpGuid(Guid opGuid)
        {
            return _ops.Select("OperatingProcedureId = @p0", opGuid);
        }

        /// <summary>
        /// Every archived version of the procedure.
        /// </summary>
        public IEnumerable<DbArchivedOp> GetArchivedFromOpGuid(Guid opGuid)
        {
            return _archive.Select("OperatingProcedureId = @p0", opGuid);
        }

        /// <summary>
        /// The current version of every procedure, with signatures.
        /// </summary>
        public List<DbOperatingProcedure> GetAll()
        {
            return _ops.Select("1 = 1");
        }

        /// <summary>
        /// Every archived version of every procedure.
        /// </summary>
        public List<DbArchivedOp> GetAllArchived()
        {
            return _archive.Select("1 = 1");
        }

        /// <summary>
        /// Saves the procedure as its current version, replacing the one before.
        /// </summary>
        public bool Add(DbOperatingProcedure op)
        {
            return _ops.Save(op);
        }

        /// <summary>
        /// Saves the changed current version, with its signatures.
        /// </summary>
        public bool SaveFlush(DbOperatingProcedure op)
        {
            return _ops.Save(op);
        }

        /// <summary>
        /// Adds this version to the archive with the event that saved it and the save comment.
        /// </summary>
        public bool ArchiveOperatingProcedure(DbOperatingProcedure op, Guid eventId, string comment)
        {
            return _archive.Insert(new DbArchivedOp { OperatingProcedureId = op.OperatingProcedureId, Name = op.Name, Version = op.Version, Json = op.Json, EventId = eventId, Comment = comment });
        }

        /// <summary>
        /// Removes the procedure from the current ones; the archive keeps every version.
        /// </summary>
        public bool DeleteOperatingProcedure(DbOperatingProcedure op)
        {
            return _ops.Delete(op.OperatingProcedureId);
        }

        /// <summary>
        /// Sets whether that version of the procedure goes to the device on sync.
        /// </summary>
        public void UpdateSync(Guid opGuid, int version, bool sync)
        {
            _ops.Rows.Execute("UPDATE " + _ops.Rows.Name + " SET Sync = @p0 WHERE OperatingProcedureId = @p1 AND Version = @p2", sync, opGuid, version);
        }
    }
}
