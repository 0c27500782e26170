using System;
using System.Collections.Generic;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;

namespace Controllers
{
    /// <summary>
    /// Base of the operating procedure store: the calls every store of procedures answers, and the
    /// conversion between a procedure and the JSON its database row holds.
    /// </summary>
    public abstract class OpRecordBase
    {
        /// <summary>
        /// Loads a version of a procedure, or a new empty procedure when createNew is set.
        /// </summary>
        public abstract OpAdapter Load(Guid opGuid, int version, bool createNew);

        /// <summary>
        /// Saves the procedure being edited as its next version.
        /// </summary>
        public abstract bool SaveCurrent(EventAction action, int oldVersion = 0);

        /// <summary>
        /// Whether a current version of the procedure exists.
        /// </summary>
        public abstract bool OperatingProcedureExists(Guid opGuid);

        /// <summary>
        /// Takes a version of a procedure out of the current procedures; it stays in the archive.
        /// </summary>
        public abstract bool Archive(Guid opGuid, int version);

        /// <summary>
        /// Every current procedure.
        /// </summary>
        public abstract List<OpAdapter> GetAll();

        /// <summary>
        /// The object as the JSON a database row holds.
        /// </summary>
        protected string AsText(object item)
        {
            return JsonTools.Serialize(item);
        }

        /// <summary>
        /// The procedure in the JSON with the ids of its signers; no JSON gives a new procedure.
        /// </summary>
        protected OpAdapter AsObject(string json, List<Guid> levelOneSigners, List<Guid> levelTwoSigners, bool sync)
        {
            var op = string.IsNullOrEmpty(json) ? new OperatingProcedure() : JsonTools.Deserialize<OperatingProcedure>(json);
            return new OpAdapter(op, levelOneSigners, levelTwoSigners, sync);
        }

        /// <summary>
        /// The procedure of a row for listing: its signatures are given only as the signers' ids.
        /// </summary>
        protected OpAdapter LazyLoad(DbOperatingProcedure dbOp, List<Guid> levelOneSigners, List<Guid> levelTwoSigners, bool sync)
        {
            return AsObject(dbOp.Json, levelOneSigners, levelTwoSigners, sync);
        }
    }
}
