/*
 * Operating procedure signature rows get the base class's add and remove calls, one table per
 * level.
 */
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Signatures of operating procedures.
    /// </summary>
    public class OpSignatureQuery : SignatureQuery<DbOpLevelOneSignature, DbOpLevelTwoSignature>
    {
        /// <summary>
        /// Deletion matches rows by each table's key.
        /// </summary>
        internal OpSignatureQuery(Table<DbOpLevelOneSignature> levelOne, Table<DbOpLevelTwoSignature> levelTwo)
            : base(levelOne, levelTwo)
        {
        }
    }
}
