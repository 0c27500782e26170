using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Timers;
using System.Windows.Threading;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.DataTypes;

namespace Controllers
{
    /// <summary>
    /// The session of the logged-in user: log in and out, password changes under the policy,
    /// failed log ins that disable an account, automatic log out on inactivity, and the role
    /// controllers of the user's group.
    /// </summary>
    public class UsersController
    {
        private const string _logger = "Controllers.UsersController";

        private readonly ComplianceController _complianceController;
        private readonly Dictionary<Guid, int> _failedAttempts = new Dictionary<Guid, int>();
        private bool _passwordExpired;

        /// <summary>
        /// A session controller for the users of the compliance controller's database.
        /// </summary>
        public UsersController(ComplianceController complianceController)
        {
            _complianceController = complianceController;
        }

        /// <summary>
        /// Raised when a user has logged in with a valid password.
        /// </summary>
        public ThreadedEvent<EventArgs> LoginEvent { get; } = new ThreadedEvent<EventArgs>();

        /// <summary>
        /// Raised when the user has logged out.
        /// </summary>
        public ThreadedEvent<EventArgs> LogoutEvent { get; } = new ThreadedEvent<EventArgs>();

        /// <summary>
        /// Raised when the user was logged out for inactivity.
        /// </summary>
        public ThreadedEvent<EventArgs> AutoLogoutEvent { get; } = new ThreadedEvent<EventArgs>();

        /// <summary>
        /// Raised at log in when the user's password has expired and must be changed.
        /// </summary>
        public ThreadedEvent<EventArgs> PasswordExpiredEvent { get; } = new ThreadedEvent<EventArgs>();

        /// <summary>
        /// Raised by the views once the logged-in user's data is loaded.
        /// </summary>
        public ThreadedEvent<EventArgs> SuccessfulLogin { get; } = new ThreadedEvent<EventArgs>();

        /// <summary>
        /// Dispatcher of the UI thread; sessions open and close on it when set.
        /// </summary>
        public Dispatcher UiDispatcher { get; set; }

        /// <summary>
        /// The logged-in user, or null.
        /// </summary>
        public DbUser CurrentUser { get; private set; }

        /// <summary>
        /// The user management of an administrator; null unless an administrator is logged in.
        /// </summary>
        public AdminController Admin { get; private set; }

        /// <summary>
        /// Set while an administrator or lab manager is logged in, else null.
        /// </summary>
        public LabManagerController LabManager { get; private set; }

        /// <summary>
        /// The logged-in user of any group, who works with samples; null when nobody is logged in.
        /// </summary>
        public DbUser RoutineUser { get; private set; }

        /// <summary>
        /// Logs the user in when the account is enabled and the password matches. A wrong password
        /// counts against PasswordConfiguration.LoginAttempts and disables the account when they
        /// are used up. An expired password logs the user in only to change it: PasswordExpiredEvent
        /// is raised, and the log in completes when the password is changed.
        /// </summary>
        public bool UserLogin(Guid userGuid, string userName, SecureString password)
        {
            var user = _complianceController.DatabaseManager.UsersQuery.Get(userGuid);
            if (user == null || !user.Enabled || !CheckPassword(user, Sha1Key.GetHash(password)))
            {
                return false;
            }

            Logoff(false, true);
            CurrentUser = user;
            _passwordExpired = PasswordExpired(user);
            if (_passwordExpired)
            {
                PasswordExpiredEvent.Raise();
            }
            else
            {
                StartSession();
            }
            return true;
        }

        /// <summary>
        /// Ends the session. automatic marks the log out for inactivity, which raises
        /// AutoLogoutEvent; quiet ends it without LogoutEvent, for a session that never opened
        /// (password expired and not changed) or a program that is closing.
        /// </summary>
        public void Logoff(bool automatic, bool quiet)
        {
            _complianceController.SystemConfigurationController.StopTimer();
            if (CurrentUser == null)
            {
                return;
            }

            CurrentUser = null;
            Admin = null;
            LabManager = null;
            RoutineUser = null;
            _complianceController.CurrentUserChanged();
            if (!quiet)
            {
                LogoutEvent.Raise();
            }
            if (automatic)
            {
                AutoLogoutEvent.Raise();
            }
        }

        /// <summary>
        /// Changes a password under the policy. Empty when done, else the reason it was refused:
        /// ComplianceWpfStrings.InvalidCredentials for a wrong old password (counted as a failed
        /// log in), ComplianceWpfStrings.Disabled for a disabled account, or the policy rule broken.
        /// adminReset sets a password for the user without the old one; it expires at once, so the
        /// user chooses their own at the next log in.
        /// </summary>
        public string ChangePassword(DbUser user, SecureString newPassword, SecureString confirmPassword, SecureString oldPassword, bool adminReset)
        {
            var dbUser = user == null ? null : _complianceController.DatabaseManager.UsersQuery.Get(user.UserId);
            if (dbUser == null)
            {
                return ComplianceWpfStrings.InvalidCredentials;
            }
            if (!dbUser.Enabled)
            {
                return ComplianceWpfStrings.Disabled;
            }
            if (!adminReset && !CheckPassword(dbUser, Sha1Key.GetHash(oldPassword)))
            {
                return dbUser.Enabled ? ComplianceWpfStrings.InvalidCredentials : ComplianceWpfStrings.Disabled;
            }

            var newHash = Sha1Key.GetHash(newPassword);
            var policyMessage = CheckPasswordPolicy(newPassword, confirmPassword);
            if (!string.IsNullOrEmpty(policyMessage))
            {
                return policyMessage;
            }
            if (newHash == dbUser.PasswordHash)
            {
                return ControllerStrings.PasswordNotChanged;
            }

            dbUser.PasswordHash = newHash;
            dbUser.PasswordChanged = adminReset ? 0 : new GlobalDateTime(true).UnixTime;
            if (!_complianceController.DatabaseManager.UsersQuery.Add(dbUser))
            {
                return ComplianceWpfStrings.InvalidEntry;
            }
            AddUserEvent(dbUser, string.Format(ControllerStrings.UserPasswordChanged, dbUser.UserName));

            if (CurrentUser != null && CurrentUser.UserId == dbUser.UserId)
            {
                CurrentUser = dbUser;
                if (_passwordExpired && !adminReset)
                {
                    _passwordExpired = false;
                    StartSession();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The account with the id, or null.
        /// </summary>
        public DbUser GetUser(Guid userId)
        {
            return _complianceController.DatabaseManager.UsersQuery.Get(userId);
        }

        /// <summary>
        /// The account with the id given as text (as audit events hold it), or null.
        /// </summary>
        public DbUser GetUser(string userId)
        {
            Guid id;
            return Guid.TryParse(userId, out id) ? GetUser(id) : null;
        }

        /// <summary>
        /// Disables an account that the device has disabled.
        /// </summary>
        public void SyncDisableUser(Guid userId)
        {
            var user = GetUser(userId);
            if (user != null && user.Enabled)
            {
                user.Enabled = false;
                if (_complianceController.DatabaseManager.UsersQuery.Add(user))
                {
                    AddUserEvent(user, string.Format(ControllerStrings.UserDisabledOnDevice, user.UserName));
                }
            }
        }

        /// <summary>
        /// The enabled accounts, as the device takes them on sync.
        /// </summary>
        public List<User> GetSyncValidUsers()
        {
            return _complianceController.DatabaseManager.UsersQuery.GetAll().Where(user => user.Enabled).Select(user => new User
            {
                UserName = user.UserName,
                FullName = user.FullName,
                UserGuid = user.UserId.ToString(),
                GroupId = user.GroupId
            }).ToList();
        }

        /// <summary>
        /// Empty when the password and its confirmation match and keep the length and special
        /// character rules of the policy, else the rule broken.
        /// </summary>
        internal string CheckPasswordPolicy(SecureString password, SecureString confirmPassword)
        {
            var policy = _complianceController.SystemConfigurationController.PasswordConfiguration;
            var text = new System.Net.NetworkCredential(string.Empty, password).Password ?? string.Empty;
            if (Sha1Key.GetHash(password) != Sha1Key.GetHash(confirmPassword))
            {
                return ControllerStrings.PasswordsDoNotMatch;
            }
            if (text.Length < policy.RequiredPasswordLength)
            {
                return string.Format(ControllerStrings.PasswordTooShort, policy.RequiredPasswordLength);
            }
            if (policy.SpecialCharactersEnforced && text.All(char.IsLetterOrDigit))
            {
                return ComplianceWpfStrings.SpecialCharacterRequired;
            }
            return string.Empty;
        }

        /// <summary>
        /// Lets the user log in again after the account was disabled by failed log ins.
        /// </summary>
        internal void ClearFailedAttempts(Guid userId)
        {
            _failedAttempts.Remove(userId);
        }

        /// <summary>
        /// Writes a change of an account to the audit trail, made by the logged-in user or, when
        /// nobody is logged in, by the account's own user.
        /// </summary>
        internal void AddUserEvent(DbUser user, string details)
        {
            _complianceController.EventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.USER_UPDATE, (CurrentUser ?? user).UserName, string.Empty, details));
        }

        private bool CheckPassword(DbUser user, string passwordHash)
        {
            if (user.PasswordHash == passwordHash)
            {
                _failedAttempts.Remove(user.UserId);
                return true;
            }

            int attempts;
            _failedAttempts.TryGetValue(user.UserId, out attempts);
            _failedAttempts[user.UserId] = ++attempts;
            if (attempts >= _complianceController.SystemConfigurationController.PasswordConfiguration.LoginAttempts)
            {
                user.Enabled = false;
                _complianceController.DatabaseManager.UsersQuery.Add(user);
                AddUserEvent(user, string.Format(ControllerStrings.UserDisabled, user.UserName, attempts));
            }
            return false;
        }

        private bool PasswordExpired(DbUser user)
        {
            var policy = _complianceController.SystemConfigurationController.PasswordConfiguration;
            return user.PasswordChanged == 0 || (policy.PasswordExpirationEnforced &&
                new GlobalDateTime(true).UnixTime - user.PasswordChanged > (long)policy.PasswordExpirationTimeSpan.TotalSeconds);
        }

        /// <summary>
        /// Opens the session on the UI thread, so the controllers made for the user raise their
        /// events there.
        /// </summary>
        private void StartSession()
        {
            OnUiThread(() =>
            {
                RoutineUser = CurrentUser;
                LabManager = CurrentUser.GroupId <= (int)Users.GroupValue.LabManager ? new LabManagerController { CurrentUser = CurrentUser } : null;
                Admin = CurrentUser.GroupId == (int)Users.GroupValue.Admin ? new AdminController(_complianceController) : null;
                _complianceController.CurrentUserChanged();
                _complianceController.SystemConfigurationController.StartTimer(InactivityTimeUp);
                LoginEvent.Raise();
            });
        }

        private void InactivityTimeUp(object sender, ElapsedEventArgs e)
        {
            try
            {
                OnUiThread(() => Logoff(true, false));
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Automatic log out", ex);
            }
        }

        /// <summary>
        /// Runs the action on the thread of UiDispatcher when it is set, else on this thread.
        /// </summary>
        private void OnUiThread(Action action)
        {
            if (UiDispatcher == null || UiDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UiDispatcher.Invoke((Delegate)action);
            }
        }
    }
}
