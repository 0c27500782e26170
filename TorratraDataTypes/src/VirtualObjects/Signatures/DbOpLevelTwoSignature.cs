/*
 * Binds operating procedure signatures to level two; DbBaseSignature holds the fields and makes
 * the export copy.
 */
using System;

namespace Torratra.DataTypes.VirtualObjects.Signatures
{
    /// <summary>
    /// Level-two signature row of an operating procedure.
    /// </summary>
    public class DbOpLevelTwoSignature : DbBaseSignature
    {
        public DbOpLevelTwoSignature()
        {
        }

        /// <summary>
        /// Level is fixed at 2; the base gives a new SignatureId and sets Created to now.
        /// </summary>
        public DbOpLevelTwoSignature(Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
            : base(2, eventId, userId, userName, reason, comment, signedHashValue, rsaXmlParameters)
        {
        }
    }
}
