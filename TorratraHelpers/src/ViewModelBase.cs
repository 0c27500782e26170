using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torratra.Helpers
{
    /// <summary>
    /// Base of the view models and decorators: tells bindings which property changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes; a null or empty name means all of them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the calling property, or the one named.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property named, from outside its setter.
        /// </summary>
        protected void OnNamedPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
