using System;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// The password and session policy, kept as one row of the database. A new database starts
    /// with the defaults set here.
    /// </summary>
    public class PasswordConfiguration
    {
        /// <summary>
        /// Whether an idle user is logged out after AutomaticLogoutTime.
        /// </summary>
        public bool AutomaticLogoutEnabled { get; set; } = false;

        /// <summary>
        /// Idle time before the automatic log out.
        /// </summary>
        public TimeSpan AutomaticLogoutTime { get; set; } = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Least number of characters of a password.
        /// </summary>
        public int RequiredPasswordLength { get; set; } = 6;

        /// <summary>
        /// Failed log ins allowed before the account is disabled.
        /// </summary>
        public int LoginAttempts { get; set; } = 3;

        /// <summary>
        /// How long a password holds when PasswordExpirationEnforced is set.
        /// </summary>
        public TimeSpan PasswordExpirationTimeSpan { get; set; } = TimeSpan.FromDays(365);

        /// <summary>
        /// Whether a password must hold a special character.
        /// </summary>
        public bool SpecialCharactersEnforced { get; set; } = false;

        /// <summary>
        /// Whether passwords expire after PasswordExpirationTimeSpan.
        /// </summary>
        public bool PasswordExpirationEnforced { get; set; } = false;

        /// <summary>
        /// Whether every save asks for a comment.
        /// </summary>
        public bool SaveCommentEnforced { get; set; } = false;
    }
}
