/*
 * Binds operating procedure signatures to level one; DbBaseSignature holds the fields and makes
 * the export copy.
 */
using System;

namespace Torratra.DataTypes.VirtualObjects.Signatures
{
    /// <summary>
    /// Level-one signature row of an operating procedure.
    /// </summary>
    public class DbOpLevelOneSignature : DbBaseSignature
    {
        public DbOpLevelOneSignature()
        {
        }

        /// <summary>
        /// Level is fixed at 1; the base gives a new SignatureId and sets Created to now.
        /// </summary>
        public DbOpLevelOneSignature(Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
            : base(1, eventId, userId, userName, reason, comment, signedHashValue, rsaXmlParameters)
        {
        }
    }
}
