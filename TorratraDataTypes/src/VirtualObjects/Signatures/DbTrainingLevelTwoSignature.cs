/*
 * Binds training set signatures to level two; DbBaseSignature holds every field and builds the
 * BaseSignature copy.
 */
using System;

namespace Torratra.DataTypes.VirtualObjects.Signatures
{
    /// <summary>
    /// Level-two signature row of a training set.
    /// </summary>
    public class DbTrainingLevelTwoSignature : DbBaseSignature
    {
        /// <summary>
        /// Leaves every property at its default, Level included, so all values must be set
        /// afterwards.
        /// </summary>
        public DbTrainingLevelTwoSignature()
        {
        }

        /// <summary>
        /// Sends level 2 to the base, which makes the id and time.
        /// </summary>
        public DbTrainingLevelTwoSignature(Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
            : base(2, eventId, userId, userName, reason, comment, signedHashValue, rsaXmlParameters)
        {
        }
    }
}
