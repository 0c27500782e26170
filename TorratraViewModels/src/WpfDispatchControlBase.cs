/*
 * Common implementation of IWpfDispatchControl for the main-area dispatcher. Subclasses supply the
 * three guards the dispatcher calls when switching views. They also set UcIndex, which Launch
 * returns as the view index handed to the dispatcher's setter. The data context is kept untyped
 * and cast by each subclass to the view model it expects.
 */
using System.Windows.Controls;

namespace Torratra.ViewModels
{
    public abstract class WpfDispatchControlBase : IWpfDispatchControl
    {
        /// <summary>
        /// A context of the wrong type makes the subclass casts throw InvalidCastException.
        /// </summary>
        protected object _dataContext;
        protected int UcIndex;

        private UserControl _control;

        public abstract bool BeforeLaunch();
        public abstract bool CanLeave();
        public abstract bool BeforeLeave();

        protected WpfDispatchControlBase()
        {
            _dataContext = null;
            _control = null;
        }

        #region IWpfDispatchControl implementation
        /// <summary>
        /// Stores the context before the key; the result is whatever the key overload returns.
        /// </summary>
        public bool Configure(string key, object dataContext)
        {
            _dataContext = dataContext;
            return Configure(key);
        }

        public string DispatchKey { get; private set; }

        public virtual bool Configure(string key)
        {
            DispatchKey = key;
            return string.IsNullOrEmpty(key);
        }
        /// <summary>
        /// Returns the index stored by the subclass constructor.
        /// </summary>
        public virtual int Launch()
        {
            return UcIndex;
        }
        #endregion
    }
}
