using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;


namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// TextDecorator is used in XAML and will bind to a TextBlock
    /// using the default style information, it will also do basic validation on text,
    /// you can specify whether you want live validation or not at the time.
    /// This class can be derived from, to make use of XAML style
    /// </summary>
    public class WpfTextDecorator : WpfStateDecorator, IDataErrorInfo
    {
        #region variables

        private HorizontalAlignment _horizontalAlignment;
        private VerticalAlignment _verticalAlignment;

        private Brush _foreground;
        private Brush _disabledForeground;

        private FontWeight _fontWeight;
        private FontStyle _fontStyle;
        private FontStretch _fontStretch;
        private float _fontSize;

        private FontFamily _fontFamily;

        /// <summary>
        /// The internal value of the text to be bound
        /// </summary>
        private string _text;

        #endregion


        /// <summary>
        /// Defaults give black Segoe UI 12 text, centred, that always passes validation until
        /// ValidateTextFunc is replaced.
        /// </summary>
        public WpfTextDecorator()
        {
            Foreground = Brushes.Black;
            DisabledForeground = Brushes.Gray;

            FontWeight = FontWeights.Normal;
            FontStyle = FontStyles.Normal;
            FontStretch = FontStretches.Normal;
            FontSize = 12;

            FontFamily = new FontFamily("Segoe UI");

            Text = string.Empty;

            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;

            // Never changed in this class; callers maintain it.
            IsDirty = false;

            //Validation set by default
            ValidateTextFunc = Default;
            ValidateTextMessage = "Invalid";
            ErrorState = false;
        }


        public bool IsDirty { get; set; }

        public HorizontalAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set
            {
                _horizontalAlignment = value;
                OnPropertyChanged("HorizontalAlignment");
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                _verticalAlignment = value;
                OnPropertyChanged("VerticalAlignment");
            }
        }

        public Brush DisabledForeground
        {
            get => _disabledForeground;
            set
            {
                _disabledForeground = value;
                OnPropertyChanged("DisabledForeground");
            }
        }

        public Brush Foreground
        {
            get => _foreground;
            set
            {
                _foreground = value;
                OnPropertyChanged("Foreground");
            }
        }


        public FontWeight FontWeight
        {
            get => _fontWeight;
            set
            {
                _fontWeight = value;
                OnPropertyChanged("FontWeight");
            }
        }

        public FontStyle FontStyle
        {
            get => _fontStyle;
            set
            {
                _fontStyle = value;
                OnPropertyChanged("FontStyle");
            }
        }

        public FontStretch FontStretch
        {
            get => _fontStretch;
            set
            {
                _fontStretch = value;
                OnPropertyChanged("FontStretch");
            }
        }

        public float FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public FontFamily FontFamily
        {
            get => _fontFamily;
            set
            {
                _fontFamily = value;
                OnPropertyChanged("FontFamily");
            }
        }

        /// <summary>
        /// Value of the text will this will bind to the decorator and the decorator
        /// will update itself
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                // TextChanged is called after WPF is notified, and its return value is ignored.
                _text = value;
                OnPropertyChanged("Text");

                // This allows for an event to be updated 
                if (TextChanged != null)
                    TextChanged(value);
            }
        }

        /// <summary>
        /// For binding to events that will determine whether the text is valid
        /// </summary>
        public Func<string, bool> ValidateTextFunc { get; set; }

        /// <summary>
        /// So we can bind to Text's changed event, for a public event to occur,
        /// to update the user so they know text has changed
        /// </summary>
        public Func<string, bool> TextChanged { get; set; }

        public string ValidateTextMessage { get; set; }

        /// <summary>
        /// A plain auto-property with no change notification, so bindings to it do not update.
        /// </summary>
        public bool ErrorState { get; set; }

        /// <summary>
        /// Runs the validator on the current text.
        /// </summary>
        private bool ValidateText => ValidateTextFunc(Text);

        /// <summary>
        /// If the user nor ValidateTextFunc is assigned, Default is used
        /// </summary>
        private bool Default(string str)
        {
            return true;
        }


        /// <summary>
        /// IDataErrorInfo implementation
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                // Only the Text column is validated; this indexer also sets ErrorState as a side
                // effect.
                if (columnName == "Text")
                {
                    if (!ValidateText)
                    {
                        // ErrorState follows the last validation: valid text clears it below.
                        ErrorState = true;
                        return ValidateTextMessage;
                    }

                    ErrorState = false;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// IDataErrorInfo implementation
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Need for code behind to know when Error has been updated
        /// </summary>
        public event EventHandler<EventArgs> UpdateTextBindingEvent;

        #region Error Handling

        /// <summary>
        /// Raises UpdateTextBindingEvent so code behind can refresh the binding and make WPF query
        /// the indexer again.
        /// </summary>
        public void UpdateError(bool errorState, string message)
        {
            ErrorState = errorState;
            ValidateTextMessage = message;

            UpdateTextBindingEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises no event, so a displayed error stays until the binding is next validated.
        /// </summary>
        public void ClearError()
        {
            ErrorState = false;
        }

        #endregion
    }
}
