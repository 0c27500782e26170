/*
 * Keeps the compliance main area's navigator in step with session, sync, service-portal and
 * audit-trail events. InitializeEvents attaches the login and logout handlers directly to the
 * users controller, while the Listener methods attach the other handlers through WPF weak events.
 * Every handler only calls a visibility method on Navigator, except login, which also switches the
 * main area to the "Sample" view.
 */
using System.Windows;
using System.Windows.Controls;
using Torratra.Common;
using Controllers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using MvvmDialogs;
using Torratra.ViewModels.Manager;
using WpfComponents;

namespace Torratra.ViewModels.MainArea
{
    public class ComplianceMainAreaViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Navigator; assign through the property so bindings get the change
        /// notification.
        /// </summary>
        private MainAreaNavigatorViewModel _navigator;

        private readonly IDialogService dialogService;

        [PreferredConstructor]
        public ComplianceMainAreaViewModel(IDialogService dialogService)
        {
            // The navigator is created before anything can subscribe, so handlers attached
            // afterwards find one in place.
            Navigator = new MainAreaNavigatorViewModel();
            this.dialogService = dialogService;
        }

        /// <summary>
        /// Must be called after construction for login and logout to reach the navigator. These are
        /// ordinary subscriptions, so each call adds another pair of handlers, and the users
        /// controller holds a strong reference to this view model.
        /// </summary>
        internal void InitializeEvents()
        {
            var usersController = ComplianceController.Singleton().UsersController;
            usersController.SuccessfulLogin.Event += LoginEventOnEvent;
            usersController.LogoutEvent.Event += LogoutEventOnEvent;
        }

        public UserControl LoginUc { get; set; }
        public UserControl SamplesUc { get; set; }
        public UserControl LibManagerUc { get; set; }
        public UserControl LibViewerUc { get; set; }
        public UserControl TrainingSetManagerUc { get; set; }
        public UserControl TrainingSetViewerUc { get; set; }
        public UserControl OpManagerUc { get; set; }
        public UserControl OpViewerUc { get; set; }
        public UserControl SyncSummaryUc { get; set; }
        public UserControl ServicePortalUc { get; set; }
        public UserControl AuditTrailUc { get; set; }


        private void LogoutEventOnEvent(object sender, System.EventArgs eventArgs)
        {
            Navigator.SetLoginVisibility();
        }

        private void LoginEventOnEvent(object sender, System.EventArgs eventArgs)
        {
            // The group flag is true when the users controller reports a lab manager. The switch
            // to "Sample" goes through the shared dispatcher, and its result is ignored here, so a
            // refused or unregistered key leaves the current view in place.
            Navigator.SetGroupVisibility(ComplianceController.Singleton().UsersController.LabManager != null);
            MainWpfManager.Instance.MainArea.SetControl("Sample");
        }

        /// <summary>
        /// WeakEventManager keeps only a weak reference to this view model, so the source does not
        /// keep it alive. The source must expose an event named "Event", which the manager finds by
        /// name.
        /// </summary>
        public void SyncListener(EventSource source)
        {
            WeakEventManager<EventSource, System.EventArgs>.AddHandler(source, "Event", SyncEventOnEvent);
        }

        private void SyncEventOnEvent(object sender, System.EventArgs eventArgs)
        {
            Navigator.SetSyncVisibility();
        }

        public void SyncFinishListener(EventSource source)
        {
            WeakEventManager<EventSource, System.EventArgs>.AddHandler(source, "Event", SyncFinishOnEvent);
        }

        private void SyncFinishOnEvent(object sender, System.EventArgs eventArgs)
        {
            Navigator.SetSyncFinishVisibility();
        }

        public void ServicePortalListener(TypedEventSource source)
        {
            // Same weak pattern, but with typed arguments whose payload the handler below reads.
            WeakEventManager<TypedEventSource, TypedEventArgs<object>>.AddHandler(source, "Event", ServicePortalVisibilityChanged);
        }

        private void ServicePortalVisibilityChanged(object sender, TypedEventArgs<object> eventArgs)
        {
            // Data must be a boxed bool; any other payload makes the cast throw.
            Navigator.SetServicePortalVisibility((bool)eventArgs.Data);
        }


        public void OpenAuditTrailListener(EventSource source)
        {
            WeakEventManager<EventSource, System.EventArgs>.AddHandler(source, "Event", OpenAuditTrailOnEvent);
        }

        private void OpenAuditTrailOnEvent(object sender, System.EventArgs eventArgs)
        {
            Navigator.SetAuditTrailVisibility();
        }
        public void LeaveAuditTrailListener(EventSource source)
        {
            WeakEventManager<EventSource, System.EventArgs>.AddHandler(source, "Event", LeaveAuditTrailOnEvent);
        }

        private void LeaveAuditTrailOnEvent(object sender, System.EventArgs eventArgs)
        {
            Navigator.SetLeaveAuditTrailVisibility();
        }
        
        public MainAreaNavigatorViewModel Navigator
        {
            get { return _navigator; }
            set
            {
                _navigator = value;
                // Raising the change lets bindings to Navigator pick up a replaced navigator.
                this.RaisePropertyChanged(() => Navigator);
            }
        }
    }
}
