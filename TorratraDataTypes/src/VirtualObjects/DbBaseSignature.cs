using System;
using Torratra.Common;
using Torratra.DataTypes.Signatures;

namespace Torratra.DataTypes.VirtualObjects
{
    /// <summary>
    /// Database row of one signature; the level-one and level-two rows of each object kind
    /// derive from it.
    /// </summary>
    public abstract class DbBaseSignature
    {
        protected DbBaseSignature()
        {
        }

        /// <summary>
        /// A new signature made now, with a new id.
        /// </summary>
        protected DbBaseSignature(int level, Guid eventId, Guid userId, string userName, string reason, string comment, byte[] signedHashValue, string rsaXmlParameters)
        {
            SignatureId = Guid.NewGuid();
            Created = new GlobalDateTime(true).UnixTime;
            Level = level;
            EventId = eventId;
            User = userId;
            UserName = userName;
            Reason = reason;
            Comment = comment;
            SignedHashValue = signedHashValue;
            RsaXmlParameters = rsaXmlParameters;
        }

        public Guid SignatureId { get; set; }

        public long Created { get; set; }

        public int Level { get; set; }

        public Guid EventId { get; set; }

        /// <summary>
        /// The signer's user id.
        /// </summary>
        public Guid User { get; set; }

        public string UserName { get; set; }

        public string Reason { get; set; }

        public string Comment { get; set; }

        public byte[] SignedHashValue { get; set; }

        /// <summary>
        /// The signer's public key as RSA XML parameters.
        /// </summary>
        public string RsaXmlParameters { get; set; }

        public BaseSignature ToBaseSignature()
        {
            return new BaseSignature
            {
                SignatureId = SignatureId,
                Created = Created,
                Level = Level,
                EventId = EventId,
                User = User,
                UserName = UserName,
                Reason = Reason,
                Comment = Comment,
                SignedHashValue = SignedHashValue,
                RsaXmlParameters = RsaXmlParameters
            };
        }
    }
}
