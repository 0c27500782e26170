using System;

namespace WpfComponents.BaseWpfDecorators
{
    /// <summary>
    /// WpfCheckBoxDecorator binds to a WPF CheckBox.
    /// </summary>
    public class WpfCheckBoxDecorator : WpfTextDecorator
    {
        #region variables

        private bool _isChecked;

        #endregion

        public WpfCheckBoxDecorator()
        {
            IsChecked = false;
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // This allows for an event to be updated

                _isChecked = value;
                // The callback runs before WPF is notified, and its return value is ignored.
                OnChecked?.Invoke();

                // Update WPF
                OnPropertyChanged("IsChecked");

            }
        }

        /// <summary>
        /// For binding to events that will determine whether the check box is 'checked'
        /// </summary>
        public Func<bool> OnChecked { get; set; }
    }
}
