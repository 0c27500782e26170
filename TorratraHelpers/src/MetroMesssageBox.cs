using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace Torratra.Helpers
{
    /// <summary>
    /// Message boxes over the main window, from any thread.
    /// </summary>
    public class MetroMesssageBox
    {
        /// <summary>
        /// Tells the user something; done when the user has acknowledged it.
        /// </summary>
        public static Task OKBox(string title, string message)
        {
            return Show(title, message, "OK", null);
        }

        /// <summary>
        /// Tells the user something from any thread; returns when the user has acknowledged it.
        /// </summary>
        public static void OkBoxInvoke(string title, string message)
        {
            Application.Current.Dispatcher.Invoke(() => OKBox(title, message));
        }

        /// <summary>
        /// Asks Yes or No; true for Yes.
        /// </summary>
        public static Task<bool> YesNoBox(string title, string message)
        {
            return Show(title, message, "Yes", "No");
        }

        /// <summary>
        /// Asks Continue or Cancel; true for Continue.
        /// </summary>
        public static Task<bool> ContinueCancelBox(string title, string message)
        {
            return Show(title, message, "Continue", "Cancel");
        }

        /// <summary>
        /// Asks Yes or Continue (go on without); true for Yes.
        /// </summary>
        public Task<bool> YesContinueBox(string title, string message)
        {
            return Show(title, message, "Yes", "Continue");
        }

        private static async Task<bool> Show(string title, string message, string affirmative, string negative)
        {
            var settings = new MetroDialogSettings
            {
                AffirmativeButtonText = affirmative,
                NegativeButtonText = negative ?? "",
                AnimateShow = true
            };
            MessageDialogStyle style = negative == null ? MessageDialogStyle.Affirmative : MessageDialogStyle.AffirmativeAndNegative;
            MessageDialogResult result = await Application.Current.Dispatcher.Invoke(() =>
                DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, title, message, style, settings));
            return result == MessageDialogResult.Affirmative;
        }
    }
}
