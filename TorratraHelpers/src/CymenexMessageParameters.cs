using MahApps.Metro.Controls.Dialogs;

namespace Torratra.Helpers
{
    /// <summary>
    /// What a message window shows: title, message, buttons and progress.
    /// </summary>
    public class CymenexMessageParameters
    {
        /// <summary>
        /// A message with an affirmative button, and a negative one when the style asks for it
        /// (named "Cancel" unless given).
        /// </summary>
        public CymenexMessageParameters(string title, string message, MessageDialogStyle style, string affirmativeButtonText,
            string negativeButtonString = null, string information = null)
        {
            Title = title;
            Message = message;
            Information = information;
            AffirmativeButtonText = affirmativeButtonText;
            AffirmativeVisibility = true;
            NegativeVisibility = style == MessageDialogStyle.AffirmativeAndNegative;
            NegativeButtonString = NegativeVisibility ? negativeButtonString ?? "Cancel" : "";
        }

        /// <summary>Title of the window.</summary>
        public string Title { get; }

        /// <summary>The message.</summary>
        public string Message { get; }

        /// <summary>Further information shown under the message; none when empty.</summary>
        public string Information { get; }

        /// <summary>Text of the affirmative button.</summary>
        public string AffirmativeButtonText { get; }

        /// <summary>Text of the negative button; empty when there is none.</summary>
        public string NegativeButtonString { get; }

        /// <summary>Whether the affirmative button shows.</summary>
        public bool AffirmativeVisibility { get; set; }

        /// <summary>Whether the negative button shows.</summary>
        public bool NegativeVisibility { get; set; }

        /// <summary>Whether a progress bar shows.</summary>
        public bool ProgressVisible { get; set; }

        /// <summary>Whether the progress bar runs without a known end.</summary>
        public bool IsIndeterminate { get; set; }

        /// <summary>Text beside the progress bar.</summary>
        public string ProgressString { get; set; } = "";
    }
}
