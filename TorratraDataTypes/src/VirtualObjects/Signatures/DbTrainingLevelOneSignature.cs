/*
 * Binds training set signatures to level one; DbBaseSignature holds every field and builds the
 * BaseSignature copy.
 */
using System;

namespace Torratra.DataTypes.VirtualObjects.Signatures
{
    /// <summary>
    /// Level-one signature row of a training set.
    /// </summary>
    public class DbTrainingLevelOneSignature : DbBaseSignature
    {
        /// <summary>
        /// Leaves every property at its default, Level included, so all values must be set
        /// afterwards.
        /// </summary>
        public DbTrainingLevelOneSignature()
        {
        }

        /// <summary>
        /// Sends level 1 to the base, which makes the id and time.
        /// </summary>
        public DbTrainingLevelOneSignature(Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
            : base(1, eventId, userId, userName, reason, comment, signedHashValue, rsaXmlParameters)
        {
        }
    }
}
