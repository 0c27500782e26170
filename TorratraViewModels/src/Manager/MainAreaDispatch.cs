/*
 * Switches the single visible main-area view between registered dispatch controls, each identified
 * by its DispatchKey. AddElement registers controls, and Configure supplies the setter that
 * receives the chosen control's view index; Configure has to be called before any switch, because
 * both switch paths invoke that setter. SetControl runs the leave and launch checks on the
 * captured synchronization context and reports whether the requested control ended up current.
 * ForceSetControl skips every check.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torratra.ViewModels.Manager
{
    public class MainAreaDispatch
    {
        #region Fields
        /// <summary>
        /// Captured on the thread that constructs the instance. Send later runs the switch on it
        /// and blocks the caller until it is done, so construct this on the UI thread.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        /// <summary>
        /// Guards only reads and writes of the current control.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// One control per key; a later registration replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, IWpfDispatchControl> _dispatchControls = new Dictionary<string, IWpfDispatchControl>();
        private Action<int> _setActive;
        private IWpfDispatchControl _currentDispatchControl;
        #endregion

        #region Ctor
        public MainAreaDispatch()
        {
        }
        #endregion

        #region Properties
        public IWpfDispatchControl CurrentDispatchControl
        {
            get
            {
                _lock.EnterReadLock();
                var retval = _currentDispatchControl;
                _lock.ExitReadLock();
                return retval;
            }

            set
            {
                _lock.EnterWriteLock();
                _currentDispatchControl = value;
                _lock.ExitWriteLock();
            }
        }

        #endregion

        #region Public Methods

        public void Configure(Action<int> setter)
        {
            _setActive = setter;
        }

        public void AddElement(IWpfDispatchControl control)
        {
            if (_dispatchControls.ContainsKey(control.DispatchKey))
            {
                // A duplicate key replaces the earlier control instead of throwing as Add would.
                _dispatchControls[control.DispatchKey] = control;
                return;
            }

            _dispatchControls.Add(control.DispatchKey, control);
        }

        public bool SetControl(string dispatchKey)
        {
            var retval = false;

            if (_dispatchControls.ContainsKey(dispatchKey))
            {
                var disc = _dispatchControls[dispatchKey];
                // Send is synchronous, so the comparison below sees the outcome of DoSetControl.
                _context.Send(DoSetControl, disc);
                // True when the requested control is current after the attempt. Example: if
                // "Sample" is already current and is requested again, the leave checks are
                // skipped, and the result is true even if its BeforeLaunch returns false.
                retval = CurrentDispatchControl == disc;
            }

            return retval;
        }

        private void DoSetControl(object state)
        {
            var disc = state as IWpfDispatchControl;

            if (disc != null)
            {
                var canLeave = true;

                // Leave checks run only when switching to a different control; a null current
                // control, as on the first switch, always allows leaving.
                if (CurrentDispatchControl != disc)
                {
                    // The && short-circuits, so BeforeLeave runs only when CanLeave allowed it.
                    // The target's BeforeLaunch then runs only when leaving was allowed.
                    canLeave = CurrentDispatchControl == null || (CurrentDispatchControl.CanLeave() && CurrentDispatchControl.BeforeLeave());
                }

                if (canLeave && disc.BeforeLaunch())
                {
                    // The setter gets the view index from Launch before the control is recorded as
                    // current.
                    _setActive.Invoke(disc.Launch());
                    CurrentDispatchControl = disc;
                }
            }
        }


        public void ForceSetControl(string dispatchKey)
        {
            if (_dispatchControls.ContainsKey(dispatchKey))
            {
                var disc = _dispatchControls[dispatchKey];
                // An unknown key is ignored silently.
                _context.Send(DoForceSetControl, disc);
            }
        }

        /// <summary>
        /// Calls none of CanLeave, BeforeLeave or BeforeLaunch, so no view can refuse this switch.
        /// </summary>
        private void DoForceSetControl(object state)
        {
            var disc = state as IWpfDispatchControl;
            if (disc != null)
            {
                _setActive.Invoke(disc.Launch());
                CurrentDispatchControl = disc;
            }
        }
        
        #endregion
    }
}
