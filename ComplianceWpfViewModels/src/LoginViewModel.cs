/*
 * Drives a dialog with two modes: signing a user in, and changing the current user's password
 * after InitializeChangePassword. The constructor builds the login layout and weakly subscribes
 * UserLoggedIn to the users controller's success event, which clears and re-enables the inputs.
 * Login checks the credentials off the UI thread and marks the password field on failure.
 * ChangePassword turns the controller's response text into a field error or a success event. The
 * _passwordExpired and _forceLogout flags carry state from InitializeChangePassword to
 * WindowClosed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torratra.Compliance.Resources;
using Controllers;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.UserControls.Login;

namespace ComplianceWpf.ViewModels
{
    public class LoginViewModel : CredentialViewModelBase
    {
        public event EventHandler<EventArgs> SuccessfulLogin;
        private ComplianceController ComplianceController { get; }
        /// <summary>
        /// InitializeChangePassword sets both flags, and a successful ChangePassword clears
        /// _forceLogout; WindowClosed logs the user off only while both are true.
        /// </summary>
        private bool _passwordExpired;
        private bool _forceLogout;

        public LoginViewModel(ComplianceController complianceController, MessageWindows messageWindows)
        {
            MessageWindows = messageWindows;
            ComplianceController = complianceController;
            InitializeUi();
        }

        public void InitializeUi()
        {
            WindowTitle = ComplianceWpfStrings.Login;
            // The CanUserLogin predicate disables the button while Loading is true.
            ButtonCommand = new RelayCommand<object>((Login), CanUserLogin);
            ButtonContent = ComplianceWpfStrings.Login;
            WindowClosedCommand = new RelayCommand<object>(WindowClosed);
            PasswordDecorator = new WpfPasswordWithLabelDecorator()
                { TextDecorator = { Text = ComplianceWpfStrings.Password, FontWeight = FontWeights.SemiBold } };
            UserNameDecorator = new WpfTextBoxDecorator{Watermark =  ComplianceWpfStrings.Example_jdoe };
            UserNameLabel = new WpfTextDecorator() { Text = ComplianceWpfStrings.UserName, FontWeight = FontWeights.SemiBold };
            OldPasswordDecorator = new WpfPasswordWithLabelDecorator();
            ConfirmPasswordDecorator = new WpfPasswordWithLabelDecorator();
            // The old and confirm password fields stay collapsed until InitializeChangePassword
            // shows them.
            OldPasswordDecorator.Visibility = Visibility.Collapsed;
            ConfirmPasswordDecorator.Visibility = Visibility.Collapsed;
            // Subscribes on the singleton's users controller, not on the injected one.
            UserLoggedInSuccessfully(ComplianceController.Singleton().UsersController.SuccessfulLogin);
        }

        private bool CanUserLogin(object obj)
        {
            return CanLogin && !Loading;
        }


        private void UserLoggedInSuccessfully(ThreadedEvent<EventArgs> successfulLogin)
        {
            // WeakEventManager finds the member named "Event" on the ThreadedEvent by that name
            // and holds the handler weakly, so the subscription alone does not keep this view
            // model alive; the string must match that member exactly.
            System.Windows.WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(successfulLogin, "Event", UserLoggedIn);
        }

        private void UserLoggedIn(object sender, EventArgs e)
        {
            PasswordDecorator.ClearErrorState();
            UserNameDecorator.Text = string.Empty;
            PasswordDecorator.PasswordBox.Password = string.Empty;
            Loading = false;
            PasswordDecorator.PasswordBox.IsEnabled = true;
            UserNameDecorator.Enabled = true;
        }

        private void WindowClosed(object obj)
        {
            // Logs off only when a window opened for an expired password closes before
            // ChangePassword succeeds; a voluntary change or a completed change closes without
            // logging off.
            if (_passwordExpired && _forceLogout)
            {
                ComplianceController.UsersController.Logoff(false, true);
            }
        }

        public void InitializeChangePassword(bool passwordExpired)
        {
            _passwordExpired = passwordExpired;
            _forceLogout = true;
            WindowTitle = ComplianceWpfStrings.ChangePassword;
            ButtonCommand = new RelayCommand<object>((ChangePassword));
            ButtonContent = ComplianceWpfStrings.Change;
            PasswordDecorator.TextDecorator.Text = ComplianceWpfStrings.NewPassword;
            PasswordDecorator.Label.Visibility = Visibility.Collapsed;
            PasswordDecorator.Border.Visibility = Visibility.Collapsed;

            ConfirmPasswordDecorator.TextDecorator.Text = ComplianceWpfStrings.ConfirmPassword;
            ConfirmPasswordDecorator.TextDecorator.FontWeight = FontWeights.SemiBold;
            ConfirmPasswordDecorator.Visibility = Visibility.Visible;

            OldPasswordDecorator.TextDecorator.Text = ComplianceWpfStrings.OldPassword;
            OldPasswordDecorator.TextDecorator.FontWeight = FontWeights.SemiBold;
            OldPasswordDecorator.Visibility = Visibility.Visible;

            UserNameDecorator.Visibility = Visibility.Collapsed;
            UserNameLabel.Visibility = Visibility.Collapsed;
        }

        private void ChangePassword(object param)
        {
            ConfirmPasswordDecorator.ClearErrorState();
            OldPasswordDecorator.ClearErrorState();
            string authResponse = ComplianceController.UsersController.ChangePassword(ComplianceController.CurrentUser, PasswordDecorator.PasswordBox.SecurePassword,
                ConfirmPasswordDecorator.PasswordBox.SecurePassword, OldPasswordDecorator.PasswordBox.SecurePassword, false);
            // A null or empty response means success. Other text is compared with the localized
            // resource strings, so the controller must return exactly those values to reach their
            // branches; anything else is shown as-is under the confirm field.
            if (string.IsNullOrEmpty(authResponse))
            {
                // Cleared before anything else, so closing the window from here on no longer logs
                // the user off.
                _forceLogout = false;
                SuccessfulLogin?.Invoke(this, EventArgs.Empty);
                MessageWindows.CymenexMessageOkay(ComplianceWpfStrings.PasswordChanged, ComplianceWpfStrings.PasswordChangeSuccessful, string.Empty);
            }
            else if (authResponse == ComplianceWpfStrings.InvalidCredentials)
            {
                OldPasswordDecorator.SetErrorState(authResponse, Brushes.Red);
            }
            else if (authResponse == ComplianceWpfStrings.Disabled)
            {
                MessageWindows.CymenexMessageOkay(ComplianceWpfStrings.AccountDisabled, ComplianceWpfStrings.AccountDisabledContactAdmin, string.Empty);
                PasswordDecorator.SetErrorState(ComplianceWpfStrings.InvalidCredentials, Brushes.Red);
            }
            else
            {
                ConfirmPasswordDecorator.SetErrorState(authResponse, Brushes.Red);
            }
        }

        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        private async void Login(object param)
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            string userName = UserNameDecorator.Text.Trim();
            // Set before the background call so CanUserLogin reports false while the check runs.
            Loading = true;
            bool successfulLogin = false;
            // UserLogin runs on a thread-pool thread; the await resumes on the UI context, so the
            // code below can touch the decorators.
            await Task.Factory.StartNew(() =>
            {
                successfulLogin = ComplianceController.UsersController.UserLogin(Sha1Key.GuidFromString(userName), userName,
                     PasswordDecorator.PasswordBox.SecurePassword);
            });
            if (!successfulLogin)
            {
                Loading = false;
                // The same key from the trimmed name is used only to tell a disabled account
                // apart; an unknown user gets just the generic error below.
                DbUser user = ComplianceController.UsersController.GetUser(Sha1Key.GuidFromString(userName));
                if (user != null && user.Enabled == false)
                {
                    MessageWindows.CymenexMessageOkay(ComplianceWpfStrings.AccountDisabled, ComplianceWpfStrings.AccountDisabledContactAdmin, string.Empty);
                }
                PasswordDecorator.SetErrorState(ComplianceWpfStrings.InvalidCredentials, Brushes.Red);
            }
            else
            {
                // On success Loading stays true and the inputs stay disabled until UserLoggedIn
                // runs from the success event.
                PasswordDecorator.PasswordBox.IsEnabled = false;
                UserNameDecorator.Enabled = false;
            }
        }
    }
}
