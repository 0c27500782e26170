/*
 * Binds library signatures to level one; DbBaseSignature holds every field and makes the export
 * copy.
 */
using System;

namespace Torratra.DataTypes.VirtualObjects.Signatures
{
    /// <summary>
    /// Level-one signature row of a library.
    /// </summary>
    public class DbLibraryLevelOneSignature : DbBaseSignature
    {
        public DbLibraryLevelOneSignature()
        {
        }

        /// <summary>
        /// Passes level 1 to the base, which adds a new SignatureId and the current time as
        /// Created.
        /// </summary>
        public DbLibraryLevelOneSignature(Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
            : base(1, eventId, userId, userName, reason, comment, signedHashValue, rsaXmlParameters)
        {
        }
    }
}
