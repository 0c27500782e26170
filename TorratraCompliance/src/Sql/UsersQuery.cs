using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// User accounts and the password policy.
    /// </summary>
    public class UsersQuery
    {
        private const string _logger = "Torratra.Compliance.Sql.UsersQuery";

        /// <summary>
        /// User name of the administrator account of a new database.
        /// </summary>
        internal const string FirstUserName = "admin";

        /// <summary>
        /// Sha1Key hash of the administrator's first password (see README).
        /// </summary>
        private const string _firstPasswordHash = "98DE0AE0AD3D329BD69F55F80647D660C3F1AF44";

        private readonly Table<DbUser> _users;
        private readonly Table<PasswordConfiguration> _passwordConfiguration;

        internal UsersQuery(DatabaseManager db)
        {
            _users = new Table<DbUser>(db, "Users", nameof(DbUser.UserId));
            _passwordConfiguration = new Table<PasswordConfiguration>(db, "PasswordConfiguration");
        }

        /// <summary>
        /// The account with that id, or null.
        /// </summary>
        public DbUser Get(Guid userId)
        {
            return _users.Select("UserId = @p0", userId).FirstOrDefault();
        }

        /// <summary>
        /// Every account, enabled or not.
        /// </summary>
        public List<DbUser> GetAll()
        {
            return _users.Select("1 = 1");
        }

        /// <summary>
        /// Writes the account, adding it or replacing the one with the same id.
        /// </summary>
        public bool Add(DbUser user)
        {
            return _users.Insert(user);
        }

        /// <summary>
        /// The password policy in force.
        /// </summary>
        public PasswordConfiguration GetPasswordConfiguration()
        {
            return _passwordConfiguration.Select("1 = 1").FirstOrDefault();
        }

        /// <summary>
        /// Replaces the password policy.
        /// </summary>
        public bool SavePasswordConfiguration(PasswordConfiguration configuration)
        {
            return _passwordConfiguration.Delete("1 = 1") && _passwordConfiguration.Insert(configuration);
        }

        /// <summary>
        /// Gives a new database its administrator, whose first password has already expired, and
        /// the default password policy.
        /// </summary>
        internal void CreateFirstAccount()
        {
            Add(new DbUser
            {
                UserId = Sha1Key.GuidFromString(FirstUserName),
                UserName = FirstUserName,
                FullName = "Administrator",
                GroupId = (int)Users.GroupValue.Admin,
                RsaXmlParameters = Rsa.GetNewParameters(),
                Enabled = true,
                PasswordHash = _firstPasswordHash,
                PasswordChanged = 0
            });
            SavePasswordConfiguration(new PasswordConfiguration());
        }
    }
}
