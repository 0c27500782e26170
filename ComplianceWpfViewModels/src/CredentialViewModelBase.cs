using Torratra.Helpers;
using WpfComponents;
using WpfComponents.BaseWpfDecorators;

namespace ComplianceWpf.ViewModels
{
    /// <summary>
    /// The fields and commands of the credential window (LoginUC): a user name, up to three
    /// password boxes and one button. The derived view models fill them.
    /// </summary>
    public abstract class CredentialViewModelBase : ViewModelBase
    {
        private string _windowTitle;
        private string _buttonContent;
        private RelayCommand<object> _buttonCommand;
        private bool _loading;

        /// <summary>
        /// The label above the user name box.
        /// </summary>
        public WpfTextDecorator UserNameLabel { get; set; }

        /// <summary>
        /// The user name box.
        /// </summary>
        public WpfTextBoxDecorator UserNameDecorator { get; set; }

        /// <summary>
        /// The password box (the new password when changing it).
        /// </summary>
        public WpfPasswordWithLabelDecorator PasswordDecorator { get; set; }

        /// <summary>
        /// The old password box, shown only when changing the password.
        /// </summary>
        public WpfPasswordWithLabelDecorator OldPasswordDecorator { get; set; }

        /// <summary>
        /// The confirmation box, shown only when changing the password.
        /// </summary>
        public WpfPasswordWithLabelDecorator ConfirmPasswordDecorator { get; set; }

        /// <summary>
        /// The message boxes shown over the main window.
        /// </summary>
        public MessageWindows MessageWindows { get; set; }

        /// <summary>
        /// Title of the credential window.
        /// </summary>
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Text of the button.
        /// </summary>
        public string ButtonContent
        {
            get { return _buttonContent; }
            set
            {
                _buttonContent = value;
                OnPropertyChanged("ButtonContent");
            }
        }

        /// <summary>
        /// What the button does.
        /// </summary>
        public RelayCommand<object> ButtonCommand
        {
            get { return _buttonCommand; }
            set
            {
                _buttonCommand = value;
                OnPropertyChanged("ButtonCommand");
            }
        }

        /// <summary>
        /// Run when the credential window has closed.
        /// </summary>
        public RelayCommand<object> WindowClosedCommand { get; set; }

        /// <summary>
        /// True while the credentials are being checked.
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                OnPropertyChanged("Loading");
            }
        }

        /// <summary>
        /// True when a user name and a password have been entered.
        /// </summary>
        public bool CanLogin
        {
            get
            {
                return !string.IsNullOrWhiteSpace(UserNameDecorator?.Text)
                       && PasswordDecorator?.PasswordBox.SecurePassword.Length > 0;
            }
        }
    }
}
