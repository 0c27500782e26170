// Stands in for the message dialogs of the MahApps.Metro library (not served here): the question
// is asked through a WPF message box and the user's answer is returned.
using System.Threading.Tasks;
using System.Windows;

using MahApps.Metro.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// The buttons a message dialog offers.
    /// </summary>
    public enum MessageDialogStyle
    {
        /// <summary>One button that acknowledges the message.</summary>
        Affirmative,
        /// <summary>An affirmative and a negative button.</summary>
        AffirmativeAndNegative
    }

    /// <summary>
    /// The button the user chose.
    /// </summary>
    public enum MessageDialogResult
    {
        /// <summary>The negative button, or the dialog was closed.</summary>
        Negative,
        /// <summary>The affirmative button.</summary>
        Affirmative
    }

    /// <summary>
    /// Options of a message dialog.
    /// </summary>
    public class MetroDialogSettings
    {
        /// <summary>Text of the affirmative button.</summary>
        public string AffirmativeButtonText { get; set; } = "OK";

        /// <summary>Text of the negative button.</summary>
        public string NegativeButtonText { get; set; } = "Cancel";

        /// <summary>Whether the dialog is shown with an animation (a message box has none).</summary>
        public bool AnimateShow { get; set; } = true;
    }

    /// <summary>
    /// Shows message dialogs over a window.
    /// </summary>
    public static class DialogManager
    {
        /// <summary>
        /// Asks the user and returns the chosen button. A message box cannot rename its buttons, so
        /// when the settings name them the names are added under the message.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            bool twoButtons = style == MessageDialogStyle.AffirmativeAndNegative;
            if (twoButtons)
            {
                message += "\n\nYes: " + settings.AffirmativeButtonText + "    No: " + settings.NegativeButtonText;
            }

            var dispatcher = window != null ? window.Dispatcher : Application.Current.Dispatcher;
            MessageBoxResult answer = dispatcher.Invoke(() => window != null
                ? MessageBox.Show(window, message, title, twoButtons ? MessageBoxButton.YesNo : MessageBoxButton.OK)
                : MessageBox.Show(message, title, twoButtons ? MessageBoxButton.YesNo : MessageBoxButton.OK));

            return Task.FromResult(answer == MessageBoxResult.Yes || answer == MessageBoxResult.OK
                ? MessageDialogResult.Affirmative
                : MessageDialogResult.Negative);
        }
    }
}
