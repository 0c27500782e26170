using System.Windows;
using Torratra.Compliance.Resources;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;

namespace ComplianceWpf.ViewModels
{
    /// <summary>
    /// The credentials, reason and comment entered in the signature window; the caller reads them
    /// after the window was confirmed and hands them to the controller that signs.
    /// </summary>
    public class SignatureViewModel : ViewModelBase
    {
        private string _reason;

        public SignatureViewModel()
        {
            UserNameDecorator = new WpfTextBoxDecorator();
            CommentTextBoxDecorator = new WpfTextBoxDecorator();
            PasswordDecorator = new WpfPasswordWithLabelDecorator
                { TextDecorator = { Text = ComplianceWpfStrings.Password, FontWeight = FontWeights.SemiBold } };
        }

        /// <summary>
        /// The name of the user who signs.
        /// </summary>
        public WpfTextBoxDecorator UserNameDecorator { get; private set; }

        /// <summary>
        /// The password of the user who signs.
        /// </summary>
        public WpfPasswordWithLabelDecorator PasswordDecorator { get; private set; }

        /// <summary>
        /// The comment stored with the signature.
        /// </summary>
        public WpfTextBoxDecorator CommentTextBoxDecorator { get; private set; }

        /// <summary>
        /// The reason stored with the signature.
        /// </summary>
        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                OnPropertyChanged("Reason");
            }
        }
    }
}
