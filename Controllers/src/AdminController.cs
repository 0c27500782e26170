using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;

namespace Controllers
{
    /// <summary>
    /// The administrator's user management: the list of accounts, new accounts and changes to
    /// them. Each change goes to the audit trail and raises OnUserListChanged. A password is
    /// reset through UsersController.ChangePassword with adminReset set.
    /// </summary>
    public class AdminController
    {
        private readonly ComplianceController _complianceController;

        /// <summary>
        /// User management on the database of the compliance controller.
        /// </summary>
        public AdminController(ComplianceController complianceController)
        {
            _complianceController = complianceController;
        }

        /// <summary>
        /// Raised with the list of accounts (a List of DbUser as the data) when it may have changed.
        /// </summary>
        public TypedEventSource OnUserListChanged { get; } = new TypedEventSource();

        /// <summary>
        /// Every account, enabled or not, by user name.
        /// </summary>
        public List<DbUser> GetUsers()
        {
            return _complianceController.DatabaseManager.UsersQuery.GetAll().OrderBy(user => user.UserName).ToList();
        }

        /// <summary>
        /// Raises OnUserListChanged with the current list.
        /// </summary>
        public void FireOnUserListChanged()
        {
            OnUserListChanged.RaiseInvoked(new TypedEventArgs<object>(GetUsers()));
        }

        /// <summary>
        /// Adds an enabled account with its own signing key. Its password expires at once, so the
        /// user chooses their own at the first log in. Empty when added, else the reason it was not.
        /// </summary>
        public string AddUser(string userName, string fullName, int groupId, SecureString password, SecureString confirmPassword)
        {
            var usersController = _complianceController.UsersController;
            if (!Rules.ValidateGenericName(userName))
            {
                return ControllerStrings.UserNameInvalid;
            }
            var userId = Sha1Key.GuidFromString(userName);
            if (usersController.GetUser(userId) != null)
            {
                return string.Format(ControllerStrings.UserExists, userName);
            }
            var message = usersController.CheckPasswordPolicy(password, confirmPassword);
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            var user = new DbUser
            {
                UserId = userId,
                UserName = userName,
                FullName = fullName,
                GroupId = groupId,
                RsaXmlParameters = Rsa.GetNewParameters(),
                Enabled = true,
                PasswordHash = Sha1Key.GetHash(password),
                PasswordChanged = 0
            };
            if (!_complianceController.DatabaseManager.UsersQuery.Add(user))
            {
                return ComplianceWpfStrings.InvalidEntry;
            }
            usersController.AddUserEvent(user, string.Format(ControllerStrings.UserAdded, userName, fullName, (Users.GroupValue)groupId));
            FireOnUserListChanged();
            return string.Empty;
        }

        /// <summary>
        /// Changes an account's full name, group and whether it may log in. Enabling an account
        /// clears its failed log ins.
        /// </summary>
        public bool UpdateUser(Guid userId, string fullName, int groupId, bool enabled)
        {
            var user = _complianceController.UsersController.GetUser(userId);
            if (user == null)
            {
                return false;
            }

            user.FullName = fullName;
            user.GroupId = groupId;
            user.Enabled = enabled;
            var result = _complianceController.DatabaseManager.UsersQuery.Add(user);
            if (result)
            {
                if (enabled)
                {
                    _complianceController.UsersController.ClearFailedAttempts(userId);
                }
                _complianceController.UsersController.AddUserEvent(user, string.Format(ControllerStrings.UserUpdated, user.UserName, fullName, (Users.GroupValue)groupId, enabled));
                FireOnUserListChanged();
            }
            return result;
        }
    }
}
