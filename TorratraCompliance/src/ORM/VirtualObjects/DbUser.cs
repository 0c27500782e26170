using System;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// A user account row. UserId is Sha1Key.GuidFromString of the user name.
    /// </summary>
    public class DbUser
    {
        /// <summary>
        /// The account's id, derived from its user name.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// The name the user logs in with.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The name shown for the user.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// The user's group, a Users.GroupValue; a lower value has more rights.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// The user's private RSA key as XML; signatures are made with it.
        /// </summary>
        public string RsaXmlParameters { get; set; }

        /// <summary>
        /// Whether the account may log in.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Sha1Key hash of the password; the password itself is never stored.
        /// </summary>
        public string PasswordHash { get; set; }

        /// <summary>
        /// Unix time of the last password change by the user. 0 means the password was set for
        /// the user and has never been changed, so it counts as expired at the next log in.
        /// </summary>
        public long PasswordChanged { get; set; }
    }
}
