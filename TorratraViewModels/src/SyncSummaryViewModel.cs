/*
 * Backs the sync summary screen, which shows the current operation, the item count and a grid of
 * the items synced so far. The constructor subscribes weakly to three event sources on the device
 * sync controller. Each handler updates one bound property: the operation text, the count text, or
 * a new grid row. Sync clears the previous results, awaits the controller's MainSync and holds
 * CanLeaveSync false until that finishes. SyncFinishLeave raises SyncFinishEvent for whoever
 * listens.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Torratra.Common;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.Helpers;

namespace Torratra.ViewModels
{
    public class SyncSummaryViewModel : ViewModelBase
    {
        private string _currentSyncOperation;
        private Controllers.DeviceSyncController _deviceSyncController;
        private ObservableCollection<SyncGridItem> _currentSyncItem;
        private string _currentSyncItemCount;
        private bool _canLeaveSync;
        /// <summary>
        /// This is raised only by SyncFinishLeave.
        /// </summary>
        public EventSource SyncFinishEvent = new EventSource();

        public SyncSummaryViewModel(Controllers.DeviceSyncController deviceSyncController)
        {
            _deviceSyncController = deviceSyncController;
            // These subscriptions are weak, so the controller's event sources do not keep this
            // view model alive.
            SyncTypeChangeListener(_deviceSyncController.SyncTypeChanged);
            SyncItemChangedListener(_deviceSyncController.SyncItemChanged);
            SyncItemCountChangedListener(_deviceSyncController.SyncItemCountChanged);
            _currentSyncItem = new ObservableCollection<SyncGridItem>();
            _canLeaveSync = true;
            // The control is built after the collection is created, so it binds to a non-null
            // CurrentSyncItem.
            SyncSummaryUc = new WpfComponents.UserControls.SyncUc {DataContext = this};
        }

        public System.Windows.Controls.UserControl SyncSummaryUc { get; set; }

        public Controllers.DeviceSyncController DeviceSyncController
        {
            get { return _deviceSyncController; }
            set { _deviceSyncController = value; }
        }

        /// <summary>
        /// The notification string must match this property name as spelled, or bindings to it will
        /// not refresh.
        /// </summary>
        public string CurrentSynceOperation
        {
            get { return _currentSyncOperation; }
            set { _currentSyncOperation = value; OnPropertyChanged("CurrentSynceOperation"); }
        }

        public string CurrentSyncItemCount
        {
            get { return _currentSyncItemCount; }
            set
            {
                _currentSyncItemCount = value; OnPropertyChanged("CurrentSyncItemCount" );
            }
        }

        public ObservableCollection<SyncGridItem> CurrentSyncItem
        {
            get { return _currentSyncItem; } 
        }

        /// <summary>
        /// This is false only while Sync awaits MainSync. No change notification is raised, so
        /// bindings see the value only when they read it.
        /// </summary>
        public bool CanLeaveSync
        {
            get { return _canLeaveSync; }
        }

        /// <summary>
        /// Callers cannot await this method. If MainSync throws, the line that sets _canLeaveSync
        /// back to true is skipped.
        /// </summary>
        public async void Sync(bool LaserClass3B, string DeviceSerialNumber)
        {
            _canLeaveSync = false;
            // Clearing before MainSync empties the grid and texts of the last sync, so the summary
            // shows this sync's items when it ends; the text fields are cleared without
            // notification, so bound labels keep their old text until the next event.
            ClearData();
            await _deviceSyncController.MainSync(LaserClass3B, DeviceSerialNumber);
            _canLeaveSync = true; 
        }

        public bool SyncFinishLeave()
        {
            // The method always returns true after raising the event.
            SyncFinishEvent.RaiseInvoked();
            return true;
        }

        private void SyncTypeChangeListener(SyncEventSource source)
        {
            WeakEventManager<SyncEventSource, SynceUpdatedEventArgs>.AddHandler(source, "Event", SyncTypeChangeHandler);
        }
        private void SyncTypeChangeHandler(object source, SynceUpdatedEventArgs eventArgs)
        {
            CurrentSynceOperation = eventArgs.SyncString;
        }
        private void SyncItemCountChangedListener(SyncEventSource source)
        {
            WeakEventManager<SyncEventSource, SynceUpdatedEventArgs>.AddHandler(source, "Event", SyncItemCountChangeHandler);
        }
        private void SyncItemCountChangeHandler(object source, SynceUpdatedEventArgs eventArgs)
        {
            CurrentSyncItemCount= eventArgs.SyncString;
        }
        private void SyncItemChangedListener(SyncEventSource source)
        {
            WeakEventManager<SyncEventSource, SynceUpdatedEventArgs>.AddHandler(source, "Event", SyncItemChangedHandler);
        }
        private void SyncItemChangedHandler(object source, SynceUpdatedEventArgs eventArgs)
        {
            // The collection is bound to the view, so rows are added on the UI thread. Invoke
            // blocks until the row is added, so the notification below follows it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // SyncString must hold at least three comma-separated parts. For example, "a,b,c"
                // becomes SyncGridItem("a","b","c"). Extra parts are ignored, and fewer than three
                // throw an index exception.
                var names = eventArgs.SyncString.Split(',');
                _currentSyncItem.Add(new SyncGridItem(names[0],names[1],names[2]));
            });
            OnNamedPropertyChanged("CurrentSyncItem");

        }

        private void ClearData()
        {
            _currentSyncItem.Clear();
            _currentSyncItemCount = string.Empty;
            _currentSyncOperation = string.Empty;
        }
    }
}
