/*
 * Training set signature rows use the base class's add and remove calls, one table per level.
 */
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Signatures of training sets.
    /// </summary>
    public class TrainingSignatureQuery : SignatureQuery<DbTrainingLevelOneSignature, DbTrainingLevelTwoSignature>
    {
        /// <summary>
        /// Each removal deletes the row whose key matches the given signature.
        /// </summary>
        internal TrainingSignatureQuery(Table<DbTrainingLevelOneSignature> levelOne, Table<DbTrainingLevelTwoSignature> levelTwo)
            : base(levelOne, levelTwo)
        {
        }
    }
}
