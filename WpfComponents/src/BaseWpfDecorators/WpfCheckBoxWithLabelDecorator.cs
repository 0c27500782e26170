/*
 * Groups a label's text decorator and a check box decorator into one bindable unit, with a single
 * Visible flag that shows or collapses both and a tooltip for the whole pair.
 */
using System.Windows;

using Torratra.Helpers;


namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// A combination of a label and check box
    /// </summary>
    public class WpfCheckBoxWithLabelDecorator : ViewModelBase
    {
        #region variables

        private WpfTextDecorator _textDecorator;
        private WpfCheckBoxDecorator _checkBoxDecorator;

        private bool _visible;

        private string _toolTip;
        #endregion


        /// <summary>
        /// The decorators are created before Visible is set, because its setter writes to both of
        /// them.
        /// </summary>
        public WpfCheckBoxWithLabelDecorator()
        {
            CheckBoxDecorator = new WpfCheckBoxDecorator();
            TextDecorator = new WpfTextDecorator();

            Visible = true;
        }

        public WpfCheckBoxDecorator CheckBoxDecorator
        {
            get => _checkBoxDecorator;
            set
            {
                _checkBoxDecorator = value;
                OnPropertyChanged("CheckBoxDecorator");
            }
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
        
        /// <summary>
        /// Gets and sets the visibility of the UI controls within this decorator
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;

                // Collapsed rather than Hidden, so a hidden pair takes no layout space. The setter
                // needs both decorators to be non-null, and a decorator assigned later keeps its
                // own Visibility until Visible is set again.
                if (_visible)
                {
                    CheckBoxDecorator.Visibility = Visibility.Visible;
                    TextDecorator.Visibility = Visibility.Visible;
                }
                else
                {
                    CheckBoxDecorator.Visibility = Visibility.Collapsed;
                    TextDecorator.Visibility = Visibility.Collapsed;
                }

                OnPropertyChanged("Visible");
            }
        }


        /// <summary>
        /// Tooltip for the full decorator
        /// </summary>
        public string ToolTip
        {
            get => _toolTip;
            set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }
    }
}
