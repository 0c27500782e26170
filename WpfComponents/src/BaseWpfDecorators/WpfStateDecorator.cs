/*
 * Base bindable state shared by the decorators: an enabled flag and a WPF Visibility, each raising
 * a change notification when set.
 */
using System.Windows;

using Torratra.Helpers;


namespace WpfComponents.BaseWpfDecorators
{
    public class WpfStateDecorator : ViewModelBase
    {
        #region variables

        private bool _enabled;

        private Visibility _visibility;

        #endregion

        /// <summary>
        /// Both defaults make a new decorator enabled and visible; derived constructors run after
        /// this one and can change them.
        /// </summary>
        public WpfStateDecorator()
        {
            // By default, we want these to show
            Enabled = true;

            Visibility = Visibility.Visible;
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }
    }
}
