using System;
using System.Collections.Generic;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// The current version of an operating procedure: the procedure as JSON, its columns for
    /// listing, whether it goes to the device, and its signatures.
    /// </summary>
    public class DbOperatingProcedure
    {
        public DbOperatingProcedure()
        {
        }

        /// <summary>
        /// A row holding the procedure's JSON.
        /// </summary>
        public DbOperatingProcedure(Guid opGuid, int version, string name, string json)
        {
            OperatingProcedureId = opGuid;
            Version = version;
            Name = name;
            Json = json;
        }

        public Guid OperatingProcedureId { get; set; }

        public int Version { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The OperatingProcedure as JSON.
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Whether the procedure is sent to the device on sync.
        /// </summary>
        public bool Sync { get; set; }

        /// <summary>
        /// The event that saved this version.
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// Unix time this version was saved.
        /// </summary>
        public long Created { get; set; }

        /// <summary>
        /// The row's own data; the row is its own record.
        /// </summary>
        public DbOperatingProcedure Data => this;

        public List<DbOpLevelOneSignature> LevelOneSignatures { get; set; } = new List<DbOpLevelOneSignature>();

        public List<DbOpLevelTwoSignature> LevelTwoSignatures { get; set; } = new List<DbOpLevelTwoSignature>();
    }
}
