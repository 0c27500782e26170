/*
 * Backs one toggle button in the main-area navigation. Checking a button that has a dispatch key
 * asks the shared main-area dispatcher to switch to that view. A refused switch reverts the check,
 * and a successful one reports the button's Key and new state to the callback supplied by the
 * owner. NoEventCheck sets the state for display only.
 */
using System;
using Torratra.Helpers;
using Torratra.ViewModels.Manager;

namespace Torratra.ViewModels.MainArea
{
    public class MainAreaButtonViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Called with the button's Key and new state only after a successful switch; its bool
        /// result is not used here.
        /// </summary>
        private readonly Func<Guid, bool, bool> _checkStateChanged;
        private bool _isChecked;
        private bool _isVisible;
        #endregion
        #region Ctor
        public MainAreaButtonViewModel(Func<Guid, bool, bool> checkStateChanged)
        {
            _checkStateChanged = checkStateChanged;
            // Each instance gets a fresh Guid, so the callback can tell buttons apart even when
            // two share a dispatch key.
            Key = Guid.NewGuid();
            DispatchKey = string.Empty;
        }

        public MainAreaButtonViewModel(Func<Guid, bool, bool> checkStateChanged, string dispatchKey) : this(checkStateChanged)
        {
            DispatchKey = dispatchKey;
        }
        #endregion

        #region Properties
        public Guid Key { get; private set; }
        /// <summary>
        /// Updates the checked state and notifies bindings without dispatching or calling the
        /// callback.
        /// </summary>
        public void NoEventCheck(bool isChecked)
        {
            _isChecked = isChecked;
            OnNamedPropertyChanged("IsChecked");
        }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                
                // Only setting true on a button with a key dispatches. Unchecking, or checking a
                // button with an empty key, just stores the value.
                if (_isChecked && !string.IsNullOrEmpty(DispatchKey))
                {
                    if (!MainWpfManager.Instance.MainArea.SetControl(DispatchKey))
                    {
                        // SetControl returns false for an unknown key or when the current view or
                        // the target refuses, so the button falls back to unchecked.
                        _isChecked = false;
                    }
                    else
                    {
                        _checkStateChanged(Key, _isChecked);
                    }
                }
                // Raised in every branch, so a reverted check shows as unchecked in the view.
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public string DispatchKey { get; set; }
        #endregion
    }
}
