/*
 * Holds the state of a progress bar: its value, the value's display text, a message, whether it is
 * visible and whether it is indeterminate. Each property setter raises a change notification
 * through the base class's OnPropertyChanged. UpdateProgress is the one method here that moves
 * this state together: it ignores negative values, formats the value, and resets everything once
 * the value reaches 100. UpdateProgressInvoked runs the same update through the application
 * dispatcher, so code running off the UI thread can report progress.
 */
using Torratra.Helpers;
using System;
using System.Windows;

#nullable enable
namespace WpfComponents.Menus
{
    public class ProgressStatus : ViewModelBase
    {
        #region Members
        // standard member to store the value
        private string _progressString;
        private string _progressValueString;
        private double _progressValue;
        private bool _progressVisible;
        private bool _isIndeterminate;
        #endregion

        /// <summary>
        /// The bar starts hidden with empty text. IsIndeterminate starts true, and UpdateProgress
        /// never changes it, so only outside code can switch it off.
        /// </summary>
        public ProgressStatus()
        {
            ProgressValue = 0;
            ProgressVisible = false;
            ProgressString = String.Empty;
            ProgressValueString = String.Empty;
            IsIndeterminate = true;
        }

        /// <summary>
        /// Invoke a progress bar update via the dispatcher
        /// </summary>
        /// <param name="currentValue">Current Value</param>
        /// <param name="progressString">Progress String</param>
        public void UpdateProgressInvoked(double currentValue, string progressString = "")
        {
            // Dispatcher.Invoke is synchronous, so the calling thread waits until the UI thread
            // has applied the update.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateProgress(currentValue, progressString);
            });
        }
        /// <summary>
        /// Update the progress status. Negative values are ignored; reaching 100 hides the progress bar
        /// </summary>
        /// <param name="currentValue">Current Value</param>
        /// <param name="progressString">Progress String</param>
        public void UpdateProgress(double currentValue, string progressString = "")
        {
            // A negative value changes nothing at all, so the bar keeps whatever state it had
            // before.
            if (currentValue >= 0)
            {
                if (!ProgressVisible)
                    ProgressVisible = true;

                ProgressValue = currentValue;
                // "##.0" keeps one decimal and drops a leading zero: 42.5 gives "42.5", 0.5 gives
                // ".5", 0 gives ".0" and 100 gives "100.0".
                string value = currentValue.ToString("##.0");
                ProgressValueString = $"{value}/100 %";
                ProgressString = progressString;

                // auto hide the progress bar after completion
                if (Math.Abs(ProgressValue - 100) < 1e-6)
                {
                    // The reset clears the old value and text, so the next run starts from a
                    // hidden, empty bar.
                    ProgressVisible = false;
                    ProgressValue = 0;
                    ProgressValueString = String.Empty;
                    ProgressString = String.Empty;
                }
            }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }
        public bool ProgressVisible
        {
            get { return _progressVisible; }
            set
            {
                _progressVisible = value;
                OnPropertyChanged(nameof(ProgressVisible));
            }
        }
        public string ProgressValueString
        {
            get { return _progressValueString; }
            set
            {
                _progressValueString = value;
                OnPropertyChanged(nameof(ProgressValueString));
            }
        }
        public string ProgressString
        {
            get { return _progressString; }
            set
            {
                _progressString = value;
                OnPropertyChanged(nameof(ProgressString));
            }
        }
        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set
            {
                _isIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }
    }
}
