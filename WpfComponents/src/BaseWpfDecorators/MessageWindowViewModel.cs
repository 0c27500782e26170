/*
 * Holds the bindable state of a message window built on MVVM Light: title, message and button
 * decorators, size, screen position, and a progress bar with its text. It does not own a window.
 * Instead it dims the application's main window, and when the affirmative or negative command or
 * CloseDialog runs it restores that window and raises RequestClose, leaving the actual close to
 * whoever listens. The chosen answer stays readable in LastMessageResult. Progress arrives through
 * UpdateProgress, either directly or marshalled onto the UI thread by UpdateProgressInvoked, and
 * the bar hides and resets itself on reaching 100.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// Close requests travel outward through RequestClose; this class never holds a reference to a
    /// window.
    /// </summary>
    public class MessageWindowViewModel : ViewModelBase, IiCloseable
    {
        #region variables

        /// <summary>
        /// False until the affirmative command sets it; Negative and CloseDialog set it back to
        /// false.
        /// </summary>
        private bool _messageResult;
        private WpfTextDecorator _titleDecorator;
        private WpfTextDecorator _messageDecorator;
        private string _affirmativeText;
        private string _negativeText;
        private double _width;
        private double _height;
        private double _gridWidth;
        private bool _infoVisibility;
        private bool _affirmativeVisibility;
        private bool _negativeVisibility;
        private string _progressString;
        private string _progressValueString;
        private double _progressValue;
        private bool _progressVisible;
        private bool _isIndeterminate;
        /// <summary>
        /// Top and Left are computed only by the parameterless constructor, in WPF units, so a
        /// window can bind its position to them.
        /// </summary>
        private double _left;
        private double _top;


        /// <summary>
        /// Raised with this instance as sender and empty arguments by each close path; with no
        /// subscriber nothing closes, though the main window is still restored.
        /// </summary>
        public event EventHandler<EventArgs> RequestClose;

        public ICommand CloseCommand { get; private set; }
        #endregion
        /// <summary>
        /// PreferredConstructor tells MVVM Light's SimpleIoc to use this constructor when it
        /// creates the view model. The constructor sets placeholder text, hides the progress bar,
        /// and sizes and places the window from Application.Current.MainWindow. It then dims that
        /// window and makes it unfocusable until a close path restores it, so merely constructing
        /// the object has that visible effect.
        /// </summary>
        [PreferredConstructor]
        public MessageWindowViewModel()
        {
            // Set up commands
            
            AffirmativeCommand = new RelayCommand<object>(Affirmative);
            NegativeCommand = new RelayCommand<object>(Negative);

            // Set up values

            AffirmativeText = string.Empty;
            AffirmativeVisibility = true;

            NegativeText = string.Empty;
            // False at this point, since NegativeText is empty.
            NegativeVisibility = !string.IsNullOrEmpty(NegativeText);

            TitleDecorator = new WpfTextDecorator
            {
                Text = "Default",
                FontWeight = FontWeights.Bold,
                FontSize = 20
            };

            MessageDecorator = new WpfTextDecorator
            {
                Text = "Default",
                FontWeight = FontWeights.Normal,
                FontSize = 14
            };

            // Always false, so the info area starts hidden.
            InfoVisibility = !string.IsNullOrEmpty(string.Empty);

            //hide progress bar

            ProgressValue = 0.0;
            ProgressVisible = false;
            ProgressString = string.Empty;
            ProgressValueString = string.Empty;

            // Starts indeterminate; SetIndeterminate or the parameters constructor change it.
            IsIndeterminate = true;

            //Proportions
            Height = 200;
            // Example: a main window 1200 wide gives Width 1200 and GridWidth 600.
            Width = Application.Current.MainWindow.ActualWidth;

            // Calculate the position to put this window in.
            var screenPoint =
                Application.Current.MainWindow.PointToScreen(new System.Windows.Point(0, 0));

            var source = PresentationSource.FromVisual(Application.Current.MainWindow);

            // When the main window has no presentation source yet, Top and Left stay at zero.
            if (source?.CompositionTarget != null)
            {
                var wndTransform = source.CompositionTarget.TransformFromDevice;

                // Converts physical pixels to WPF units; at 150% scaling, screen point (300, 150)
                // becomes (200, 100), so Top is 130 and Left 200.
                var desktopPt = wndTransform.Transform(screenPoint);

                Top = desktopPt.Y + 30;
                Left = desktopPt.X;
            }


            GridWidth = Width / 2;

            // Reduce opacity
            Application.Current.MainWindow.Opacity = 0.5;
            // Paired with the restore in CloseDialog, Affirmative and Negative, which set
            // Focusable back to true and opacity to 1.
            Application.Current.MainWindow.Focusable = false;
        }

        public bool LastMessageResult => _messageResult;

        /// <summary>
        /// Sets only size and grid width; commands, decorators and position keep their defaults,
        /// and the main window's opacity ends at 1.
        /// </summary>
        public MessageWindowViewModel(UserControl uc = null)
        {
            Height = 200;
            Width = Application.Current.MainWindow.ActualWidth;

            GridWidth = Width / 2;

            Application.Current.MainWindow.Opacity = 0.5;

            Application.Current.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// This overload reads Width, Height and position from nothing, so they stay at zero.
        /// </summary>
        public MessageWindowViewModel(Torratra.Helpers.CymenexMessageParameters cymenexMessageParameters, UserControl uc = null)
        {
            // Builds everything from the parameters, including progress settings and explicit
            // button visibilities. It does not touch the main window's opacity or focus, although
            // the close paths still set both back.
            AffirmativeCommand = new RelayCommand<object>(Affirmative);
            NegativeCommand = new RelayCommand<object>(Negative);

            // Set up values

            AffirmativeText = cymenexMessageParameters.AffirmativeButtonText;
            AffirmativeVisibility = true;

            NegativeText = cymenexMessageParameters.NegativeButtonString;
            NegativeVisibility = !string.IsNullOrEmpty(NegativeText);

            TitleDecorator = new WpfTextDecorator();
            TitleDecorator.Text = cymenexMessageParameters.Title;
            TitleDecorator.FontWeight = FontWeights.Bold;
            TitleDecorator.FontSize = 20;


            MessageDecorator = new WpfTextDecorator();
            MessageDecorator.Text = cymenexMessageParameters.Message;
            MessageDecorator.FontWeight = FontWeights.Normal;
            MessageDecorator.FontSize = 14;

            InfoVisibility = !string.IsNullOrEmpty(cymenexMessageParameters.Information);

            ProgressValue = 0;
            ProgressString = cymenexMessageParameters.ProgressString;
            ProgressVisible = cymenexMessageParameters.ProgressVisible;
            IsIndeterminate = cymenexMessageParameters.IsIndeterminate;
            // Replaces the visibility computed from the button texts above, so the parameters have
            // the final say.
            AffirmativeVisibility = cymenexMessageParameters.AffirmativeVisibility;
            NegativeVisibility = cymenexMessageParameters.NegativeVisibility;
        }

        /// <summary>
        /// Closes from code with a false answer; like the commands, it restores the main window
        /// before raising RequestClose, so the owner is usable again whatever the listener does.
        /// </summary>
        public void CloseDialog()
        {
            Application.Current.MainWindow.Opacity = 1;
            Application.Current.MainWindow.Focusable = true;
            _messageResult = false;

            if (RequestClose != null)
                RequestClose(this, new EventArgs());
        }

        /// <summary>
        /// Bound to the negative button; it records false before raising RequestClose, so a
        /// listener reading LastMessageResult sees this answer.
        /// </summary>
        private void Negative(object obj)
        {
            // Restore opacity
            Application.Current.MainWindow.Opacity = 1;
            Application.Current.MainWindow.Focusable = true;
            _messageResult = false;

            if (RequestClose != null)
                RequestClose(this, new EventArgs());
        }

        /// <summary>
        /// Bound to the affirmative button and the only path that records true.
        /// </summary>
        private void Affirmative(object obj)
        {
            Application.Current.MainWindow.Opacity = 1;
            Application.Current.MainWindow.Focusable = true;
            _messageResult = true;

            if (RequestClose != null)
                RequestClose(this, new EventArgs());
        }

        public RelayCommand<object> AffirmativeCommand { get; set; }

        public RelayCommand<object> NegativeCommand { get; set; }

        /// <summary>
        /// Each progress property raises its own notification, so UpdateProgress produces one
        /// change notification per property it sets.
        /// </summary>
        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                RaisePropertyChanged("ProgressValue");
            }
        }
        
        public bool ProgressVisible
        {
            get => _progressVisible;
            set
            {
                _progressVisible = value;
                RaisePropertyChanged("ProgressVisible");
            }
        }

        public String ProgressValueString
        {
            get => _progressValueString;
            set
            {
                _progressValueString = value;
                RaisePropertyChanged("ProgressValueString");
            }
        }

        public string ProgressString
        {
            get => _progressString;
            set
            {
                _progressString = value;
                RaisePropertyChanged("ProgressString");
            }
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                _isIndeterminate = value;
                RaisePropertyChanged("IsIndeterminate");
            }
        }

        public WpfTextDecorator TitleDecorator
        {
            get => _titleDecorator;
            set
            {
                _titleDecorator = value;
                RaisePropertyChanged("TitleDecorator");
            }
        }

        public WpfTextDecorator MessageDecorator
        {
            get => _messageDecorator;
            set
            {
                _messageDecorator = value;
                RaisePropertyChanged("MessageDecorator");
            }
        }

        public string AffirmativeText
        {
            get => _affirmativeText;
            set
            {
                _affirmativeText = value;
                RaisePropertyChanged("AffirmativeText");
            }
        }

        public string NegativeText
        {
            get => _negativeText;
            set
            {
                _negativeText = value;
                RaisePropertyChanged("NegativeText");
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                _top = value;
                RaisePropertyChanged("Top");
            }
        }

        public double Left
        {
            get => _left;
            set
            {
                _left = value;
                RaisePropertyChanged("Left");
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public double GridWidth
        {
            get => _gridWidth;
            set
            {
                _gridWidth = value;
                RaisePropertyChanged("GridWidth");
            }
        }

        public bool InfoVisibility
        {
            get => _infoVisibility;
            set
            {
                _infoVisibility = value;
                RaisePropertyChanged("InfoVisibility");
            }
        }

        public bool AffirmativeVisibility
        {
            get => _affirmativeVisibility;
            set
            {
                _affirmativeVisibility = value;
                RaisePropertyChanged("AffirmativeVisibility");
            }
        }

        public bool NegativeVisibility
        {
            get => _negativeVisibility;
            set
            {
                _negativeVisibility = value;
                RaisePropertyChanged("NegativeVisibility");
            }
        }

        #region Progress Bar Updates

        /// <summary>  
        /// Update Progress Invoked just in case we are not on the original thread.  
        /// </summary>  
        /// <param name="currentValue"></param>  
        public void UpdateProgressInvoked(double currentValue, string progressString = "")
		{  
	        // Dispatcher.Invoke runs UpdateProgress synchronously on the UI thread and blocks the
	        // calling thread until it finishes, so bound properties change only on that thread;
	        // called from the UI thread, it runs directly.
	        Application.Current.Dispatcher.Invoke(() => UpdateProgress(currentValue, progressString));  
        }  


        /// <summary>
        /// Ignores negative values, so -1 leaves the bar untouched. Otherwise it shows the bar,
        /// stores the value and text, and formats the value with "##.0": 42.34 gives "42.3/100 %",
        /// 5 gives "5.0/100 %", and 0.5 gives ".5/100 %" because # digits are optional. A value
        /// within 0.000001 of 100 then hides the bar and clears the value and both strings.
        /// </summary>
        public void UpdateProgress(double currentValue, string progressString = "")
        {
            if (currentValue >= 0)
            {
                if (!ProgressVisible)
                {
                    ProgressVisible = true;
                }

                ProgressValue = currentValue;

                // The format uses the current culture's decimal separator.
                var progressValueString = currentValue.ToString("##.0");

                ProgressValueString = $"{progressValueString}/100 %";

                ProgressString = progressString;

                // The tolerance avoids exact equality on doubles; a value past 100, such as 101,
                // does not reach this reset and stays shown.
                if (Math.Abs(ProgressValue - 100) < 0.000001)
                {
                    ProgressVisible = false;
                    ProgressValue = 0;
                    ProgressValueString = string.Empty;
                    ProgressString = string.Empty;
                }
            }
        }

        /// <summary>
        /// Internal entry point for code in this assembly; unlike UpdateProgressInvoked, it runs on
        /// the calling thread.
        /// </summary>
        internal void UpdateProgressBar(double currentValue, string progressString)
        {
            UpdateProgress(currentValue, progressString);
        }

        /// <summary>
        /// Switches the bar between indeterminate and value-driven mode.
        /// </summary>
        internal void SetIndeterminate(bool inDeterminate)
        {
            IsIndeterminate = inDeterminate;

        }


        #endregion
    }
}
