/*
 * Sample signature rows use the base class's add and remove calls, one table per level.
 */
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// Signatures of samples.
    /// </summary>
    public class SampleSignatureQuery : SignatureQuery<DbSampleLevelOneSignature, DbSampleLevelTwoSignature>
    {
        /// <summary>
        /// Both tables pass unchanged to the base class, which keeps them.
        /// </summary>
        internal SampleSignatureQuery(Table<DbSampleLevelOneSignature> levelOne, Table<DbSampleLevelTwoSignature> levelTwo)
            : base(levelOne, levelTwo)
        {
        }
    }
}
