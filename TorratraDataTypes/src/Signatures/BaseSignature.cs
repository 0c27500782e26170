using System;

namespace Torratra.DataTypes.Signatures
{
    /// <summary>
    /// A signature as carried inside an exported object: who signed, when, why, and the signed
    /// hash with the signer's public key to check it.
    /// </summary>
    [Serializable]
    public class BaseSignature
    {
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
    }
}
