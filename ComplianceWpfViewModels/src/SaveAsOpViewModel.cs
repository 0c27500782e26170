/*
 * Turns the shared credential window into a one-field prompt for the name to save an operating
 * procedure under: the password fields are collapsed and the title, button and label texts are
 * set. CreateAndLaunchWindow shows it modally over the main window, hooks it to the auto-logout
 * event and hands its Event to the activity timer. CloseWindow closes it and drops the reference.
 */
using System.Windows;
using ComplianceWpf.Resources;
using Controllers;
using Torratra.Common;
using Torratra.Compliance.Resources;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.UserControls.Login;


namespace ComplianceWpf.ViewModels
{
    public class SaveAsOpViewModel : CredentialViewModelBase
    {
        #region PRIVATE FIELDS
        /// <summary>
        /// Null before CreateAndLaunchWindow and after CloseWindow, so CloseWindow needs a launched
        /// window.
        /// </summary>
        private CredentialWindow _renameWindow;
        private readonly Window _mainWindow;
        #endregion

        #region [PUBLIC CONSTRUCTOR]

        public SaveAsOpViewModel(Window mainWindow)
        {
            _mainWindow = mainWindow;
            InitUi();
        }
        #endregion [CONSTRUCTOR]

        #region [PUBLIC METHODS]
        
        public void CloseWindow()
        {
            _renameWindow.Close();
            _renameWindow = null;
        }///end CloseWindow()
        public void CreateAndLaunchWindow()
        {
            _renameWindow = new CredentialWindow(this, false)
            {
                Height = 120,
                Owner = _mainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Connects the window to the users controller's auto-logout event.
            _renameWindow.AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);

            // Passes the window's Event to the controller's timer reset listener.
            ComplianceController.Singleton().ResetTimerListener(_renameWindow.Event);
            // Modal: the call returns only once the window closes.
            _renameWindow.ShowDialog();
        }///end CreateAndLaunchWindow()

        #endregion [PUBLIC METHODS]

        #region [PRIVATE METHODS]
        /// <summary>
        /// Create the UI Elements and initialise them accordingly
        /// </summary>
        private void InitUi()
        {
            UserNameDecorator = new WpfTextBoxDecorator();
            UserNameLabel = new WpfTextDecorator { FontWeight = FontWeights.SemiBold };

            // Only the name box is used, so all three password fields are collapsed.
            PasswordDecorator = new WpfPasswordWithLabelDecorator { Visibility = Visibility.Collapsed };
            ConfirmPasswordDecorator = new WpfPasswordWithLabelDecorator { Visibility = Visibility.Collapsed };
            OldPasswordDecorator = new WpfPasswordWithLabelDecorator { Visibility = Visibility.Collapsed };

            WindowTitle = DataTypesStrings.SaveOpAs;
            ButtonContent = DataTypesStrings.Save;
            UserNameLabel.Text = DataTypesStrings.Name;

        }///end InitUi()
        #endregion [PRIVATE METHODS]

    }///end class SaveAsOpViewModel
}
