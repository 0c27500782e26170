using System;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// An operating procedure as listed and edited, with the ids of its signers and whether it
    /// is sent to the instrument.
    /// </summary>
    public class OpAdapter
    {
        public OpAdapter(OperatingProcedure op, List<Guid> levelOneSigners, List<Guid> levelTwoSigners, bool sync)
        {
            Op = op;
            LevelOneSigners = levelOneSigners ?? new List<Guid>();
            LevelTwoSigners = levelTwoSigners ?? new List<Guid>();
            Sync = sync;
        }

        public OperatingProcedure Op { get; set; }

        public List<Guid> LevelOneSigners { get; }

        public List<Guid> LevelTwoSigners { get; }

        public bool Sync { get; set; }

        public string Name
        {
            get { return Op.Name; }
        }

        public int Version
        {
            get { return Op.Version; }
        }

        /// <summary>
        /// 2 once signed at level two, 1 when signed at level one only, else 0.
        /// </summary>
        public int SignatureLevel
        {
            get { return LevelTwoSigners.Count > 0 ? 2 : LevelOneSigners.Count > 0 ? 1 : 0; }
        }

        /// <summary>
        /// The signature state as shown: the level reached, or DataTypesStrings.Unsigned.
        /// </summary>
        public string Signed
        {
            get { return SignatureLevel == 0 ? DataTypesStrings.Unsigned : string.Format(DataTypesStrings.SignedLevel, SignatureLevel); }
        }
    }
}
