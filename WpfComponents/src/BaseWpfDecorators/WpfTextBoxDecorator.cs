/*
 * Adds watermark text, a clear-text-button switch, and a border brush and thickness to the text
 * decorator's bindable properties, each raising its own change notification.
 */
using System.Windows.Media;

namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// A WpfTextDecorator, but also includes the necessary text box qualifications,
    /// such as border and clear text button
    /// </summary>
    public class WpfTextBoxDecorator : WpfTextDecorator
    {
        #region variables

        private string _watermark;

        private bool _enableClearTextButton;

        private int _borderThickness;

        private Brush _borderBrush;

        #endregion

        /// <summary>
        /// The base constructor runs first and sets fonts, text and validation; this one adds a
        /// gray border 1 unit thick, while Watermark stays null and the clear-text button stays
        /// off.
        /// </summary>
        public WpfTextBoxDecorator()
        {
            BorderBrush = Brushes.Gray;
            BorderThickness = 1;
        }

        public string Watermark
        {
            get => _watermark;
            set
            {
                _watermark = value;
                OnPropertyChanged("Watermark");
            }
        }

        public bool EnableClearTextButton
        {
            get => _enableClearTextButton;
            set
            {
                _enableClearTextButton = value;
                OnPropertyChanged("EnableClearTextButton");
            }
        }

        public int BorderThickness
        {
            get => _borderThickness;
            set
            {
                _borderThickness = value;
                OnPropertyChanged("BorderThickness");
            }
        }

        public Brush BorderBrush
        {
            get => _borderBrush;
            set
            {
                _borderBrush = value;
                OnPropertyChanged("BorderBrush");
            }
        }
    }
}
