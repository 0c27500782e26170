using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Controllers;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.Helpers;
using WpfComponents;
using WpfComponents.BaseWpfDecorators;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The data context of the user configuration window, which the administrator opens: the list
    /// of accounts, a new account, and changes to the selected one. The list is filled from the
    /// admin controller's OnUserListChanged.
    /// </summary>
    public class UserConfigurationViewModel : ViewModelBase
    {
        private const string _logger = "Torratra.ViewModels.UserConfigurationViewModel";

        private List<DbUser> _users;
        private DbUser _selectedUser;
        private string _fullName;
        private Users.GroupValue _group;
        private bool _enabled;
        private string _newUserName;
        private string _newFullName;
        private Users.GroupValue _newGroup = Users.GroupValue.User;

        /// <summary>
        /// Listens to the user list of the logged in administrator.
        /// </summary>
        public UserConfigurationViewModel(ComplianceController complianceController)
        {
            ComplianceController = complianceController;
            MessageWindows = new MessageWindows(Application.Current.MainWindow);

            NewPasswordDecorator = new WpfPasswordWithLabelDecorator { TextDecorator = { Text = ComplianceWpfStrings.Password, FontWeight = FontWeights.SemiBold } };
            NewConfirmPasswordDecorator = new WpfPasswordWithLabelDecorator { TextDecorator = { Text = ComplianceWpfStrings.ConfirmPassword, FontWeight = FontWeights.SemiBold } };
            ResetPasswordDecorator = new WpfPasswordWithLabelDecorator { TextDecorator = { Text = ComplianceWpfStrings.NewPassword, FontWeight = FontWeights.SemiBold } };
            ResetConfirmPasswordDecorator = new WpfPasswordWithLabelDecorator { TextDecorator = { Text = ComplianceWpfStrings.ConfirmPassword, FontWeight = FontWeights.SemiBold } };

            AddUserCommand = new RelayCommand<object>(AddUser, o => !string.IsNullOrWhiteSpace(NewUserName));
            UpdateUserCommand = new RelayCommand<object>(UpdateUser, o => SelectedUser != null);
            ResetPasswordCommand = new RelayCommand<object>(ResetPassword, o => SelectedUser != null);

            WeakEventManager<TypedEventSource, TypedEventArgs<object>>.AddHandler(complianceController.UsersController.Admin.OnUserListChanged, "Event", UserListChanged);
        }

        /// <summary>
        /// The controller whose administrator manages the accounts.
        /// </summary>
        public ComplianceController ComplianceController { get; }

        /// <summary>
        /// The message boxes that show why a change was refused.
        /// </summary>
        public MessageWindows MessageWindows { get; }

        /// <summary>
        /// Every account, enabled or not.
        /// </summary>
        public List<DbUser> UserList
        {
            get { return _users; }
            set
            {
                _users = value;
                OnPropertyChanged("UserList");
            }
        }

        /// <summary>
        /// The groups an account can be in.
        /// </summary>
        public Users.GroupValue[] Groups { get; } = (Users.GroupValue[])Enum.GetValues(typeof(Users.GroupValue));

        /// <summary>
        /// The account being changed; selecting one loads its full name, group and state.
        /// </summary>
        public DbUser SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                _selectedUser = value;
                OnPropertyChanged("SelectedUser");
                FullName = value?.FullName;
                Group = (Users.GroupValue)(value?.GroupId ?? (int)Users.GroupValue.User);
                Enabled = value?.Enabled ?? false;
            }
        }

        /// <summary>
        /// The selected account's full name as edited.
        /// </summary>
        public string FullName
        {
            get { return _fullName; }
            set
            {
                _fullName = value;
                OnPropertyChanged("FullName");
            }
        }

        /// <summary>
        /// The selected account's group as edited.
        /// </summary>
        public Users.GroupValue Group
        {
            get { return _group; }
            set
            {
                _group = value;
                OnPropertyChanged("Group");
            }
        }

        /// <summary>
        /// Whether the selected account may log in, as edited.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// The new password of the selected account.
        /// </summary>
        public WpfPasswordWithLabelDecorator ResetPasswordDecorator { get; }

        /// <summary>
        /// The confirmation of the selected account's new password.
        /// </summary>
        public WpfPasswordWithLabelDecorator ResetConfirmPasswordDecorator { get; }

        /// <summary>
        /// The user name of the account to add.
        /// </summary>
        public string NewUserName
        {
            get { return _newUserName; }
            set
            {
                _newUserName = value;
                OnPropertyChanged("NewUserName");
            }
        }

        /// <summary>
        /// The full name of the account to add.
        /// </summary>
        public string NewFullName
        {
            get { return _newFullName; }
            set
            {
                _newFullName = value;
                OnPropertyChanged("NewFullName");
            }
        }

        /// <summary>
        /// The group of the account to add.
        /// </summary>
        public Users.GroupValue NewGroup
        {
            get { return _newGroup; }
            set
            {
                _newGroup = value;
                OnPropertyChanged("NewGroup");
            }
        }

        /// <summary>
        /// The first password of the account to add.
        /// </summary>
        public WpfPasswordWithLabelDecorator NewPasswordDecorator { get; }

        /// <summary>
        /// The confirmation of the first password.
        /// </summary>
        public WpfPasswordWithLabelDecorator NewConfirmPasswordDecorator { get; }

        /// <summary>
        /// Adds the new account.
        /// </summary>
        public RelayCommand<object> AddUserCommand { get; }

        /// <summary>
        /// Saves the full name, group and state of the selected account.
        /// </summary>
        public RelayCommand<object> UpdateUserCommand { get; }

        /// <summary>
        /// Sets the selected account's password; the user must change it at the next log in.
        /// </summary>
        public RelayCommand<object> ResetPasswordCommand { get; }

        /// <summary>
        /// Takes the new list and keeps the same account selected.
        /// </summary>
        private void UserListChanged(object sender, TypedEventArgs<object> eventArgs)
        {
            var selectedId = SelectedUser?.UserId;
            UserList = (List<DbUser>)eventArgs.Data;
            SelectedUser = UserList.FirstOrDefault(user => user.UserId == selectedId);
        }

        private void AddUser(object param)
        {
            var message = ComplianceController.UsersController.Admin.AddUser(NewUserName, NewFullName, (int)NewGroup,
                NewPasswordDecorator.PasswordBox.SecurePassword, NewConfirmPasswordDecorator.PasswordBox.SecurePassword);
            if (!string.IsNullOrEmpty(message))
            {
                MessageWindows.CymenexMessageOkay(ViewModelStrings.SAVE_FAILURE, message);
                return;
            }
            NewUserName = string.Empty;
            NewFullName = string.Empty;
            NewGroup = Users.GroupValue.User;
            NewPasswordDecorator.PasswordBox.Password = string.Empty;
            NewConfirmPasswordDecorator.PasswordBox.Password = string.Empty;
        }

        private void UpdateUser(object param)
        {
            if (!ComplianceController.UsersController.Admin.UpdateUser(SelectedUser.UserId, FullName, (int)Group, Enabled))
            {
                MessageWindows.CymenexMessageOkay(ViewModelStrings.SAVE_FAILURE, ComplianceWpfStrings.InvalidEntry);
            }
        }

        private void ResetPassword(object param)
        {
            var message = ComplianceController.UsersController.ChangePassword(SelectedUser, ResetPasswordDecorator.PasswordBox.SecurePassword,
                ResetConfirmPasswordDecorator.PasswordBox.SecurePassword, null, true);
            if (!string.IsNullOrEmpty(message))
            {
                MessageWindows.CymenexMessageOkay(ViewModelStrings.SAVE_FAILURE, message);
                return;
            }
            ResetPasswordDecorator.PasswordBox.Password = string.Empty;
            ResetConfirmPasswordDecorator.PasswordBox.Password = string.Empty;
            MessageWindows.CymenexMessageOkay(ComplianceWpfStrings.PasswordChanged, string.Format(ControllerStrings.UserPasswordChanged, SelectedUser.UserName));
        }
    }
}
