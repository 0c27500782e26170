using System;
using Torratra.Common;

namespace Torratra.DataTypes
{
    /// <summary>
    /// One signature as shown in signature lists and reports.
    /// </summary>
    public class SignatureAdapter
    {
        public SignatureAdapter(int level, long created, Guid user, string userName, string reason, string comment)
        {
            Level = level;
            Created = created;
            User = user;
            UserName = userName;
            Reason = reason;
            Comment = comment;
        }

        public int Level { get; }

        /// <summary>
        /// Unix time of the signature.
        /// </summary>
        public long Created { get; }

        /// <summary>
        /// Local date and time of the signature as text.
        /// </summary>
        public string DateTime
        {
            get { return new GlobalDateTime(Created).ToString(); }
        }

        public Guid User { get; }

        public string UserName { get; }

        public string Reason { get; }

        public string Comment { get; }
    }
}
