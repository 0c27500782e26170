/*
 * Keeps a password box, an error label and a surrounding border as WPF control instances inside a
 * bindable object, along with a text decorator for the caption. SetErrorState and ClearErrorState
 * switch those controls between an error look, with a coloured border and a message label, and a
 * plain look that uses the password box's own border. ErrorState and ErrorTooltip mirror the
 * current mode for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Torratra.Helpers;

namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// A combination of a label and text box
    /// </summary>
    public class WpfPasswordWithLabelDecorator : ViewModelBase
    {
        #region variables

        private WpfTextDecorator _textDecorator;

        /// <summary>
        /// An actual control rather than a plain value, so replacing it through its setter swaps
        /// the whole control, and the new instance starts empty.
        /// </summary>
        private PasswordBox _passwordBox;

        private Label _label;
        private Border _border;

        private string _errorTooltip;

        private Visibility _visibility;

        private bool _errorState;

        #endregion


        /// <summary>
        /// The controls must exist before ClearErrorState runs, since it writes to all three; the
        /// label and border start collapsed.
        /// </summary>
        public WpfPasswordWithLabelDecorator()
        {
            TextDecorator = new WpfTextDecorator();
            PasswordBox = new PasswordBox();

            Label = new Label {Visibility = Visibility.Collapsed};
            Border = new Border {Visibility = Visibility.Collapsed};

            ClearErrorState();
        }

        public WpfTextDecorator TextDecorator
        {
            get => _textDecorator;
            set
            {
                _textDecorator = value;
                OnPropertyChanged("TextDecorator");
            }
        }

        public PasswordBox PasswordBox
        {
            get => _passwordBox;
            set
            {
                _passwordBox = value;
                OnPropertyChanged("PasswordBox");
            }
        }

        public Label Label
        {
            get => _label;
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }

        public Border Border
        {
            get => _border;
            set
            {
                _border = value;
                OnPropertyChanged("Border");
            }
        }

        public string ErrorTooltip
        {
            get => _errorTooltip;
            set
            {
                _errorTooltip = value;
                OnPropertyChanged("ErrorTooltip");
            }
        }

        /// <summary>
        /// Visibility of the decorator as a whole, separate from the individual controls; the
        /// constructor never sets it, so it starts at Visibility.Visible, the enum's default value.
        /// </summary>
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Used to show the label and border messages
        /// Also will set the border seperator AND text colour
        /// </summary>
        public bool ErrorState
        {
            get => _errorState;
            set
            {
                _errorState = value;
                OnPropertyChanged("ErrorState");
            }
        }

        /// <summary>
        /// Used to set an error message on the text box 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="brush">Background colour for the border and label</param>
        /// <param name="tooltip"></param>
        public void SetErrorState(string message, Brush brush, string tooltip = null)
        {
            ErrorState = true;

            // The border takes over the outline: it becomes visible at thickness 1 in the given
            // brush while the password box's own border drops to 0, so only one outline shows.
            Border.Visibility = Visibility.Visible;
            Border.BorderBrush = brush;
            Border.BorderThickness = new Thickness(1);

            Label.Visibility = Visibility.Visible;

            // Text box needs to hide its border
            PasswordBox.BorderThickness = new Thickness(0);

            // The same brush serves as the border colour and the label background, with white text
            // on top; a null brush leaves both without colour.
            Label.Background = brush;
            Label.Foreground = Brushes.White;

            ErrorTooltip = tooltip;

            // Set last; the label keeps this content even after ClearErrorState collapses it.
            Label.Content = message;
        }

        /// <summary>
        /// Used to clear up the text box error state
        /// </summary>
        public void ClearErrorState()
        {
            // Reverses the error look except for Border.Visibility, so after a first error the
            // border stays visible but draws nothing at thickness 0 with a transparent brush. The
            // password box gets its 1-unit border back.
            ErrorState = false;
            Border.BorderThickness = new Thickness(0);
            PasswordBox.BorderThickness = new Thickness(1);

            Border.BorderBrush = Brushes.Transparent;

            Label.Visibility = Visibility.Collapsed;

            // Cleared to null so no error tooltip remains once the error is gone.
            ErrorTooltip = null;
        }
    }
}
