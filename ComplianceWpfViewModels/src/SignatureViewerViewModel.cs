/*
 * Supplies the title and size bindings for a signature viewer window and closes that window when
 * the auto-logout event fires.
 */
using System.Windows;
using ComplianceWpf.WpfObjects;
using Controllers;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using Torratra.Compliance.Resources;

namespace ComplianceWpf.ViewModels
{
    public class SignatureViewerViewModel : ViewModelBase
    {
        #region [PRIVATE FIELDS]
        private string _windowTitle;
        private int _windowWidth;
        private int _windowHeight;
        private readonly SignatureViewerWindow _sigViewerWindow;
        #endregion

        #region [PUBLIC METHODS]

        public SignatureViewerViewModel(SignatureViewerWindow sigViewerWindow)
        {
            WindowTitle = ComplianceWpfStrings.Signatures;

            // The listener is registered weakly, so the event source does not keep this view model
            // alive.
            AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
            _sigViewerWindow = sigViewerWindow;
        }///end ctor()

        #endregion [PUBLIC METHODS]

        #region [PUBLIC PROPERTIES]
        // Begin Get/Set for WindowHeight and WindowWidth
        public string WindowTitle
        {
            get
            {
                return _windowTitle;
            }
            set
            {
                _windowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Width and height raise change notifications so a bound window follows them; nothing here
        /// sets them.
        /// </summary>
        public int WindowWidth
        {
            get
            {
                return _windowWidth;
            }
            set
            {
                _windowWidth = value;
                OnPropertyChanged("WindowWidth");
            }
        }
        public int WindowHeight
        {
            get
            {
                return _windowHeight;
            }
            set
            {
                _windowHeight = value;
                OnPropertyChanged("WindowHeight");
            }
        }
        #endregion
        #region [PRIVATE METHODS]
        private void AutoLogoutListener(ThreadedEvent<System.EventArgs> source)
        {
            // The string names the event on the source type that WeakEventManager subscribes to.
            WeakEventManager<ThreadedEvent<System.EventArgs>, System.EventArgs>.AddHandler(source, "Event", AutoLogoutHandler);
        }

        private void AutoLogoutHandler(object sender, System.EventArgs e)
        {
            // Closes the window passed to the constructor, so auto-logout does not leave
            // signatures on screen.
            _sigViewerWindow.Close();
        }
        #endregion [PRIVATE METHODS]
    }
}
