using System.Windows;

using Torratra.Helpers;

using WpfComponents.BaseWpfDecorators;

namespace WpfComponents
{
    /// <summary>
    /// The program's modal message boxes, shown as CymenexMessage windows over the owner window.
    /// </summary>
    public class MessageWindows
    {
        private const string _logger = "WpfComponents.MessageWindows";

        private readonly Window _owner;

        private readonly CymenexMessageViewModel _messageViewModel;

        /// <summary>
        /// Creates the message boxes for the given owner window, which is dimmed while one is open.
        /// </summary>
        public MessageWindows(Window owner)
        {
            _owner = owner;
            _messageViewModel = new CymenexMessageViewModel(owner);
        }

        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        public void CymenexMessageOkay(string title, string message, string info = "")
        {
            Launch(title, message, info, "OK", string.Empty);
        }

        /// <summary>
        /// Shows a message with OK and Cancel buttons; true when the user chose OK.
        /// </summary>
        public bool CymenexMessageOkayCancel(string title, string message, string info = "")
        {
            return Launch(title, message, info, "OK", "Cancel");
        }

        /// <summary>
        /// Shows a question with Yes and No buttons; true when the user chose Yes.
        /// </summary>
        public bool CymenexMessageYesNo(string title, string message, string info = "")
        {
            return Launch(title, message, info, "Yes", "No");
        }

        /// <summary>
        /// Shows a message laid out by the given parameters.
        /// </summary>
        public void CymenexMessageCustom(CymenexMessageParameters parameters)
        {
            _messageViewModel.QuickLaunch(_owner, parameters);
        }

        private bool Launch(string title, string message, string info, string affirmativeText, string negativeText)
        {
            _messageViewModel.TitleDecorator.Text = title;
            _messageViewModel.MessageDecorator.Text = message;
            _messageViewModel.InfoVisibility = !string.IsNullOrEmpty(info);

            _messageViewModel.AffirmativeText = affirmativeText;
            _messageViewModel.AffirmativeVisibility = true;
            _messageViewModel.NegativeText = negativeText;
            _messageViewModel.NegativeVisibility = !string.IsNullOrEmpty(negativeText);

            _messageViewModel.ProgressVisible = false;

            return _messageViewModel.LaunchWindow(_owner);
        }
    }
}
