using System;
using System.Collections.Generic;
using Torratra.Helpers;

namespace Torratra.ViewModels.MainArea
{
    /// <summary>
    /// The buttons of MainAreaNavigator, one per main area screen. One button is checked at a time,
    /// and which ones show follows the logged-in user, sync and the audit trail.
    /// </summary>
    public class MainAreaNavigatorViewModel : ViewModelBase
    {
        private readonly List<MainAreaButtonViewModel> _buttons;

        public MainAreaNavigatorViewModel()
        {
            LoginTab = new MainAreaButtonViewModel(CheckStateChanged, "Login");
            SamplesTab = new MainAreaButtonViewModel(CheckStateChanged, "Sample");
            LibrariesTab = new MainAreaButtonViewModel(CheckStateChanged, "LibrarySelect");
            TrainingSetsTab = new MainAreaButtonViewModel(CheckStateChanged, "ModelSelect");
            OPsTab = new MainAreaButtonViewModel(CheckStateChanged, "OPSelect");
            SyncSummaryTab = new MainAreaButtonViewModel(CheckStateChanged, "SyncSummary");
            ServicePortalTab = new MainAreaButtonViewModel(CheckStateChanged, "ServicePortal");
            AuditTrailTab = new MainAreaButtonViewModel(CheckStateChanged, "AuditTrail");
            _buttons = new List<MainAreaButtonViewModel>
            {
                LoginTab, SamplesTab, LibrariesTab, TrainingSetsTab, OPsTab, SyncSummaryTab, ServicePortalTab, AuditTrailTab
            };
            SetLoginVisibility();
        }

        public MainAreaButtonViewModel LoginTab { get; }
        public MainAreaButtonViewModel SamplesTab { get; }
        public MainAreaButtonViewModel LibrariesTab { get; }
        public MainAreaButtonViewModel TrainingSetsTab { get; }
        public MainAreaButtonViewModel OPsTab { get; }
        public MainAreaButtonViewModel SyncSummaryTab { get; }
        public MainAreaButtonViewModel ServicePortalTab { get; }
        public MainAreaButtonViewModel AuditTrailTab { get; }

        /// <summary>
        /// Logged out: only the login button shows, checked.
        /// </summary>
        public void SetLoginVisibility()
        {
            foreach (var button in _buttons)
            {
                button.IsVisible = button == LoginTab;
            }
            Check(LoginTab);
        }

        /// <summary>
        /// Logged in: every user has samples, lab managers the libraries, training sets and
        /// procedures too. The login opens the samples screen.
        /// </summary>
        public void SetGroupVisibility(bool hasLabManager)
        {
            SamplesTab.IsVisible = true;
            LibrariesTab.IsVisible = hasLabManager;
            TrainingSetsTab.IsVisible = hasLabManager;
            OPsTab.IsVisible = hasLabManager;
            Check(SamplesTab);
        }

        /// <summary>
        /// A sync started: its summary shows.
        /// </summary>
        public void SetSyncVisibility()
        {
            SyncSummaryTab.IsVisible = true;
            SyncSummaryTab.IsChecked = true;
        }

        /// <summary>
        /// The sync summary was left after the sync finished.
        /// </summary>
        public void SetSyncFinishVisibility()
        {
            SyncSummaryTab.IsVisible = false;
        }

        public void SetServicePortalVisibility(bool isVisible)
        {
            ServicePortalTab.IsVisible = isVisible;
        }

        public void SetAuditTrailVisibility()
        {
            AuditTrailTab.IsVisible = true;
            AuditTrailTab.IsChecked = true;
        }

        public void SetLeaveAuditTrailVisibility()
        {
            AuditTrailTab.IsVisible = false;
        }

        /// <summary>
        /// Shows a button checked without switching the screen.
        /// </summary>
        private void Check(MainAreaButtonViewModel checkedButton)
        {
            foreach (var button in _buttons)
            {
                button.NoEventCheck(button == checkedButton);
            }
        }

        private bool CheckStateChanged(Guid key, bool isChecked)
        {
            if (isChecked)
            {
                foreach (var button in _buttons)
                {
                    if (button.Key != key)
                    {
                        button.NoEventCheck(false);
                    }
                }
            }
            return isChecked;
        }
    }
}
