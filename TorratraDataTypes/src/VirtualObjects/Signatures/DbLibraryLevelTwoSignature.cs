/*
 * Binds library signatures to level two; DbBaseSignature holds every field and makes the export
 * copy.
 */
using System;

namespace Torratra.DataTypes.VirtualObjects.Signatures
{
    /// <summary>
    /// Level-two signature row of a library.
    /// </summary>
    public class DbLibraryLevelTwoSignature : DbBaseSignature
    {
        public DbLibraryLevelTwoSignature()
        {
        }

        /// <summary>
        /// Passes level 2 to the base, which adds a new SignatureId and the current time as
        /// Created.
        /// </summary>
        public DbLibraryLevelTwoSignature(Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
            : base(2, eventId, userId, userName, reason, comment, signedHashValue, rsaXmlParameters)
        {
        }
    }
}
