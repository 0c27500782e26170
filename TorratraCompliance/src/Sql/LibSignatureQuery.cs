/*
 * Library signature rows get the base class's add and remove calls, one table per level.
 */
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Signatures of libraries.
    /// </summary>
    public class LibSignatureQuery : SignatureQuery<DbLibraryLevelOneSignature, DbLibraryLevelTwoSignature>
    {
        /// <summary>
        /// Removing a signature needs each table to be keyed, as by SignatureId.
        /// </summary>
        internal LibSignatureQuery(Table<DbLibraryLevelOneSignature> levelOne, Table<DbLibraryLevelTwoSignature> levelTwo)
            : base(levelOne, levelTwo)
        {
        }
    }
}
