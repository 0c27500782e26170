/*
 * Builds a CymenexMessage window bound to this view model and shows it in one of two ways.
 * QuickLaunch and LaunchWindow show it modally, blocking until it closes and returning the user's
 * yes/no answer. ShowProgressDialog and LaunchWindowAsync show it modelessly and return at once,
 * so progress can be pushed in through UpdateProgressBar and SetIndeterminate. Each launch fills
 * the button, title, message and info properties from CymenexMessageParameters, sizes the window
 * from the application's main window, places it just below the owner's top-left corner and sets
 * the owner's opacity to 0.5. The affirmative and negative commands store the answer in
 * _messageResult before closing, and LastMessageResult reads it after the window is gone.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Torratra.Helpers;

using WpfComponents.Menus;
using WpfComponents.SubWindows;

namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// Dialog view model that owns its CymenexMessage window, dims the given owner window while
    /// open and returns the user's choice.
    /// </summary>
    public class CymenexMessageViewModel : ProgressStatus
    {
        #region variables

        /// <summary>
        /// Set only by the window constructor; the close paths restore its opacity when it is set.
        /// </summary>
        private Window _mainWindow;

        /// <summary>
        /// The window from the most recent launch; every launch replaces it, and CloseDialog,
        /// Affirmative and Negative close whichever one it holds, so it is null until the first
        /// launch.
        /// </summary>
        private CymenexMessage _cymenexMessage;

        /// <summary>
        /// Reset to false before a modal show and preset to true before a modeless one. A window
        /// closed without either button therefore yields false from LaunchWindow, but true through
        /// LastMessageResult after LaunchWindowAsync.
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

        #endregion

        #region Constructors

        /// <summary>
        /// Creates empty defaults so that QuickLaunch and ShowProgressDialog can later write into
        /// TitleDecorator and MessageDecorator in place; the stored window is the one whose opacity
        /// the close paths restore.
        /// </summary>
        public CymenexMessageViewModel(Window mainWindow)
        {
            _mainWindow = mainWindow;
            // Set up commands
            AffirmativeCommand = new RelayCommand<object>(Affirmative);
            NegativeCommand = new RelayCommand<object>(Negative);

            // Set up values

            AffirmativeText = string.Empty;
            AffirmativeVisibility = true;

            NegativeText = string.Empty;
            // Always false here because NegativeText was just set to empty, so the negative button
            // appears only once a launch supplies text.
            NegativeVisibility = !string.IsNullOrEmpty(NegativeText);

            TitleDecorator = new WpfTextDecorator
            {
                Text = string.Empty,
                FontWeight = FontWeights.Bold,
                FontSize = 20
            };

            MessageDecorator = new WpfTextDecorator
            {
                Text = string.Empty,
                FontWeight = FontWeights.Normal,
                FontSize = 14
            };

            // Evaluates to false, so the info area starts hidden.
            InfoVisibility = !string.IsNullOrEmpty(string.Empty);
        }

        /// <summary>
        /// Fills every displayed property from the parameters and clears and hides the inherited
        /// progress state, so an earlier progress dialog leaves nothing behind. It then blocks in
        /// LaunchWindow and returns its answer. It writes into the existing decorators rather than
        /// replacing them, so it relies on a constructor having created them.
        /// </summary>
        public bool QuickLaunch(Window window, CymenexMessageParameters cymenexMessageParameters, UserControl uc = null)
        {
            // Set up values

            AffirmativeText = cymenexMessageParameters.AffirmativeButtonText;
            AffirmativeVisibility = true;

            NegativeText = cymenexMessageParameters.NegativeButtonString;
            // Example: NegativeButtonString "Cancel" shows a second button, while null or ""
            // leaves only the affirmative one.
            NegativeVisibility = !string.IsNullOrEmpty(NegativeText);

            TitleDecorator.Text = cymenexMessageParameters.Title;
            TitleDecorator.FontWeight = FontWeights.Bold;
            TitleDecorator.FontSize = 20;

            MessageDecorator.Text = cymenexMessageParameters.Message;
            MessageDecorator.FontWeight = FontWeights.Normal;
            MessageDecorator.FontSize = 14;

            // Only whether Information has text matters here; the text itself is not copied into
            // any property of this view model.
            InfoVisibility = !string.IsNullOrEmpty(cymenexMessageParameters.Information);


            //hide progress bar

            ProgressString = "";
            ProgressValue = 0.0;
            ProgressValueString = "";
            ProgressVisible = false;

            return LaunchWindow(window, uc);
        }


        /// <summary>
        /// This overload leaves _mainWindow null, which the close handlers skip.
        /// </summary>
        public CymenexMessageViewModel(CymenexMessageParameters cymenexMessageParameters)
        {
            // Set up commands
            AffirmativeCommand = new RelayCommand<object>(Affirmative);
            NegativeCommand = new RelayCommand<object>(Negative);

            // Set up values

            AffirmativeText = cymenexMessageParameters.AffirmativeButtonText;
            AffirmativeVisibility = true;

            NegativeText = cymenexMessageParameters.NegativeButtonString;
            NegativeVisibility = !string.IsNullOrEmpty(NegativeText);

            // Builds the decorators with the parameter text in one step; a later QuickLaunch or
            // ShowProgressDialog overwrites their text in place.
            TitleDecorator = new WpfTextDecorator {Text = cymenexMessageParameters.Title, FontWeight = FontWeights.Bold, FontSize = 20};

            MessageDecorator = new WpfTextDecorator {Text = cymenexMessageParameters.Message, FontWeight = FontWeights.Normal, FontSize = 14};

            InfoVisibility = !string.IsNullOrEmpty(cymenexMessageParameters.Information);
        }

        #endregion


        /// <summary>
        /// Meaningful after the window has closed. On the modeless path it reads true until a
        /// button or CloseDialog changes it.
        /// </summary>
        public bool LastMessageResult => _messageResult;

        /// <summary>
        /// Opens the window modally: ShowDialog blocks until the window closes. Affirmative or
        /// Negative set _messageResult before closing it, so the value returned afterwards is the
        /// button that was pressed, or false if the window was closed any other way.
        /// </summary>
        public bool LaunchWindow(Window window, UserControl uc = null)
        {
            //Proportions
            Height = 200;
            // Width follows the application's main window, not the window passed in; for example,
            // a main window 1200 wide gives Width 1200 and GridWidth 600.
            Width = Application.Current.MainWindow.ActualWidth;

            GridWidth = Width / 2;

            // Setting Owner keeps the message window above the owner and tied to it.
            _cymenexMessage = new CymenexMessage {DataContext = this, Owner = window};

            // PointToScreen gives the owner's top-left corner in physical screen pixels.
            Point screenPoint =
                window.PointToScreen(new Point(0, 0));

            var source = PresentationSource.FromVisual(window);

            // FromVisual returns null when the window is not yet connected to a presentation
            // source, for example before it is shown; Top and Left are then left as they are.
            if (source != null && source.CompositionTarget != null)
            {
                var wndTransform = source.CompositionTarget.TransformFromDevice;

                // Converts device pixels to WPF units so the position matches under display
                // scaling; at 150% scaling, screen point (300, 150) becomes (200, 100), giving
                // Left 200 and Top 130.
                var desktopPt = wndTransform.Transform(screenPoint);

                _cymenexMessage.Top = desktopPt.Y + 30;
                _cymenexMessage.Left = desktopPt.X;
            }

            if (uc != null)
            {
                // The optional control is added to the window's MainPanel before showing, so it
                // appears inside the dialog.
                _cymenexMessage.MainPanel.Children.Add(uc);
            }

            // Reset before showing so an answer from a previous launch does not carry into this
            // one.
            _messageResult = false;
            window.Opacity = 0.5;
            _cymenexMessage.ShowDialog();

            // Runs only after ShowDialog returns, so the owner stays dimmed the whole time the
            // dialog is open, however it closes.
            window.Opacity = 1;
            return _messageResult;
        }

        /// <summary>
        /// Same setup as LaunchWindow, but shown modelessly: Show returns at once and the caller
        /// keeps running while the window stays open until a button, CloseDialog or the title bar
        /// closes it.
        /// </summary>
        public void LaunchWindowAsync(Window window, UserControl uc = null)
        {
            // Preset to true, so closing through the title bar, which runs neither command, leaves
            // LastMessageResult true.
            _messageResult = true;

            //Proportions
            Height = 200;
            Width = Application.Current.MainWindow.ActualWidth;

            GridWidth = Width / 2;

            _cymenexMessage = new CymenexMessage {DataContext = this, Owner = window };

            Point screenPoint =
                window.PointToScreen(new Point(0, 0));

            var source = PresentationSource.FromVisual(window);

            if (source != null && source.CompositionTarget != null)
            {
                var wndTransform = source.CompositionTarget.TransformFromDevice;

                var desktopPt = wndTransform.Transform(screenPoint);

                _cymenexMessage.Top = desktopPt.Y + 30;
                _cymenexMessage.Left = desktopPt.X;
            }

            if (uc != null)
            {
                _cymenexMessage.MainPanel.Children.Add(uc);
            }

            window.Opacity = 0.5;
            // Closing by the title bar's close button restores the owner as well.
            _cymenexMessage.Closed += (s, e) => window.Opacity = 1;

            _cymenexMessage.Show();
        }

        #region Progress window

        /// <summary>
        /// Fills the same properties as QuickLaunch, then lets the parameters set progress
        /// visibility, indeterminate mode and both button visibilities. It opens the window
        /// modelessly so the caller can keep updating progress while it is shown.
        /// </summary>
        public void ShowProgressDialog(Window window, CymenexMessageParameters cymenexMessageParameters, UserControl uc = null)
        {
            // Set up values

            AffirmativeText = cymenexMessageParameters.AffirmativeButtonText;
            AffirmativeVisibility = true;

            NegativeText = cymenexMessageParameters.NegativeButtonString;
            NegativeVisibility = !string.IsNullOrEmpty(NegativeText);

            TitleDecorator.Text = cymenexMessageParameters.Title;
            TitleDecorator.FontWeight = FontWeights.Bold;
            TitleDecorator.FontSize = 20;


            MessageDecorator.Text = cymenexMessageParameters.Message;
            MessageDecorator.FontWeight = FontWeights.Normal;
            MessageDecorator.FontSize = 14;

            InfoVisibility = !string.IsNullOrEmpty(cymenexMessageParameters.Information);

            ProgressValue = 0;
            ProgressString = cymenexMessageParameters.ProgressString;
            ProgressVisible = cymenexMessageParameters.ProgressVisible;
            IsIndeterminate = cymenexMessageParameters.IsIndeterminate;
            // These override the visibilities computed just above, so here the parameters decide
            // button visibility even when a button's text is empty.
            AffirmativeVisibility = cymenexMessageParameters.AffirmativeVisibility;
            NegativeVisibility = cymenexMessageParameters.NegativeVisibility;


            LaunchWindowAsync(window, uc);
        }

        #endregion


        /// <summary>
        /// Closes the current window from code and records false; it needs a prior launch so that
        /// _cymenexMessage is set.
        /// </summary>
        public void CloseDialog()
        {
            _messageResult = false;
            _cymenexMessage.Close();

            _mainWindow.Opacity = 1;
        }

        /// <summary>
        /// Bound to the negative button; it records false before closing, so a modal LaunchWindow
        /// resumes with false.
        /// </summary>
        private void Negative(object obj)
        {
            _messageResult = false;
            _cymenexMessage.Close();

            if (_mainWindow != null)
                _mainWindow.Opacity = 1;
        }

        /// <summary>
        /// Bound to the affirmative button; it follows the same order as Negative but records true.
        /// </summary>
        private void Affirmative(object obj)
        {
            _messageResult = true;
            _cymenexMessage.Close();

            if (_mainWindow != null)
                _mainWindow.Opacity = 1;
        }


        public RelayCommand<object> AffirmativeCommand { get; set; }

        public RelayCommand<object> NegativeCommand { get; set; }

        /// <summary>
        /// Change notification here fires only when the whole decorator is replaced; edits to its
        /// text or font notify through the decorator's own properties.
        /// </summary>
        public WpfTextDecorator TitleDecorator
        {
            get => _titleDecorator;
            set
            {
                _titleDecorator = value;
                OnPropertyChanged("TitleDecorator");
            }
        }

        public WpfTextDecorator MessageDecorator
        {
            get => _messageDecorator;
            set
            {
                _messageDecorator = value;
                OnPropertyChanged("MessageDecorator");
            }
        }

        public string AffirmativeText
        {
            get => _affirmativeText;
            set
            {
                _affirmativeText = value;
                OnPropertyChanged("AffirmativeText");
            }
        }

        public string NegativeText
        {
            get => _negativeText;
            set
            {
                _negativeText = value;
                OnPropertyChanged("NegativeText");
            }
        }

        /// <summary>
        /// Width, Height and GridWidth are filled by each launch for the window's bindings and stay
        /// at zero until the first launch.
        /// </summary>
        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        public double GridWidth
        {
            get => _gridWidth;
            set
            {
                _gridWidth = value;
                OnPropertyChanged("GridWidth");
            }
        }

        public bool InfoVisibility
        {
            get => _infoVisibility;
            set
            {
                _infoVisibility = value;
                OnPropertyChanged("InfoVisibility");
            }
        }

        public bool AffirmativeVisibility
        {
            get => _affirmativeVisibility;
            set
            {
                _affirmativeVisibility = value;
                OnPropertyChanged("AffirmativeVisibility");
            }
        }

        public bool NegativeVisibility
        {
            get => _negativeVisibility;
            set
            {
                _negativeVisibility = value;
                OnPropertyChanged("NegativeVisibility");
            }
        }

        #region Progress Bar Updates

        /// <summary>
        /// Forwards to the inherited UpdateProgress, giving code in this assembly a way to push
        /// progress into an open progress dialog.
        /// </summary>
        internal void UpdateProgressBar(double currentValue, string progressString)
        {
            UpdateProgress(currentValue, progressString);
        }

        /// <summary>
        /// Sets the inherited IsIndeterminate flag for code in this assembly while the dialog is
        /// open.
        /// </summary>
        internal void SetIndeterminate(bool inDeterminate)
        {
            IsIndeterminate = inDeterminate;
        }


        #endregion
    }
}
