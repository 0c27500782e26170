using System.Threading.Tasks;
using System.Windows;
using Controllers;
using GalaSoft.MvvmLight.Ioc;
using MvvmDialogs;
using Torratra.Common;
using Torratra.Instruments.Controller;
using Torratra.Instruments.Devices;
using Torratra.ViewModels.MainArea;
using WpfComponents.UserControls.ServicePortal;
using WpfComponents.Menus;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The compliance screens of the root view model. CommandControllerFactory runs Initialize
    /// (CommandController.cs) and then InitializeCompliance; App calls InitializeEvents next.
    /// </summary>
    public partial class AlphaViewModel
    {
        /// <summary>
        /// Opens the main window and the sub windows; set by Initialize.
        /// </summary>
        public WindowController _windowManager;

        public ComplianceViewModel ComplianceVm { get; private set; }
        public SamplesViewModel SamplesVm { get; private set; }
        public OperatingProceduresViewModel OpVm { get; private set; }
        public ComplianceMainAreaViewModel MainAreaVm { get; private set; }

        /// <summary>
        /// The view models are built by CommandControllerFactory.InitializeApplication.
        /// </summary>
        public AlphaViewModel()
        {
        }

        /// <summary>
        /// Builds the samples, compliance and operating procedure view models on the spectrometer
        /// view model. SpectrometerVm.EngJsonAvailable must be set first: the library managers
        /// take their engineering mode from it.
        /// </summary>
        public void InitializeCompliance()
        {
            var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
            var messageWindows = _windowManager.MessageWindows;

            SpectrometerVm.IsVelvivel = GlobalParams.IsVelvivel;
            SamplesVm = new SamplesViewModel(_windowManager._mainWindow, messageWindows, SpectrometerVm,
                new ProgressStatus(), dialogService);
            SpectrometerVm.SamplesViewModel = SamplesVm;
            ComplianceVm = new ComplianceViewModel(ComplianceController.Singleton(), messageWindows, SpectrometerVm,
                dialogService);
            OpVm = new OperatingProceduresViewModel(_windowManager._mainWindow, messageWindows, dialogService)
            {
                EngineeringMode = SpectrometerVm.EngJsonAvailable,
                // The managers' lists are refilled in place at each log in and after a revert.
                IdentificationSetsAvailableList = ComplianceVm.LibraryManagerVm.Libraries,
                TrainingSetsAvailableList = ComplianceVm.TrainingSetManagerVm.Libraries
            };

            // A revert in the archive viewer shows the reverted version on these screens.
            var controller = ComplianceController.Singleton();
            OpVm.RefreshItemsListener(controller.OpController.RefreshEvent);
            SamplesVm.RefreshItemsListener(controller.SampleController.RefreshEvent);
            ComplianceVm.LibraryManagerVm.RefreshItemsListener(controller.LibraryController.RefreshEvent);
            ComplianceVm.TrainingSetManagerVm.RefreshItemsListener(controller.TrainingSetsController.RefreshEvent);
        }

        /// <summary>
        /// Builds the main area view model on the screens, lets it follow login, logout, sync and
        /// the audit trail, and makes it the data context of the main window's main area.
        /// </summary>
        public void InitializeEvents()
        {
            MainAreaVm = new ComplianceMainAreaViewModel(SimpleIoc.Default.GetInstance<IDialogService>())
            {
                SamplesUc = SamplesVm.Content,
                LibManagerUc = ComplianceVm.LibraryManagerVm.ManagerUc,
                LibViewerUc = ComplianceVm.LibraryManagerVm.ViewerUc,
                TrainingSetManagerUc = ComplianceVm.TrainingSetManagerVm.ManagerUc,
                TrainingSetViewerUc = ComplianceVm.TrainingSetManagerVm.ViewerUc,
                OpManagerUc = OpVm.OpManagerUc,
                OpViewerUc = OpVm.OpViewerUc,
                SyncSummaryUc = ComplianceVm.SyncSummaryVm.SyncSummaryUc,
                AuditTrailUc = ComplianceVm.EventViewerVm.EventViewerUc,
                ServicePortalUc = new ServiceView { DataContext = this }
            };
            MainAreaVm.InitializeEvents();
            // The login screen is built each time the login opens.
            ComplianceVm.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(ComplianceViewModel.LoginTabContent))
                {
                    MainAreaVm.LoginUc = ComplianceVm.LoginTabContent;
                    MainAreaVm.RaisePropertyChanged(nameof(ComplianceMainAreaViewModel.LoginUc));
                }
            };
            MainAreaVm.SyncListener(ComplianceVm.SyncEvent);
            MainAreaVm.SyncFinishListener(ComplianceVm.SyncSummaryVm.SyncFinishEvent);
            MainAreaVm.OpenAuditTrailListener(ComplianceVm.OpenAuditTrailEvent);
            MainAreaVm.LeaveAuditTrailListener(ComplianceVm.EventViewerVm.LeaveAuditTrailEvent);
            MainAreaVm.ServicePortalListener(ComplianceVm.ServicePortalEvent);

            // The menu and the rest of the main window work on this view model.
            if (_windowManager._mainWindow.FindName("MainGrid") is FrameworkElement mainGrid)
            {
                mainGrid.DataContext = this;
            }
            if (_windowManager._mainWindow.FindName("MainAreaCompliance") is FrameworkElement mainArea)
            {
                mainArea.DataContext = MainAreaVm;
            }
        }

        /// <summary>
        /// Run as the service portal opens: builds its service view model for the logged-in user
        /// and the spectrometer of now, and fills it from the device when one is connected. Its
        /// exit goes back to the samples screen.
        /// </summary>
        public async void OpenServicePortal()
        {
            var complianceController = ComplianceController.Singleton();
            // Without a connected device it gets a spectrometer that is not connected, so its device
            // commands stay disabled.
            var serviceVm = new ServiceViewModel(o => MainAreaVm.Navigator.SamplesTab.IsChecked = true, SpectrometerVm.Spectrometer ?? new Spectrometer(),
                complianceController.EventController.Add, complianceController.CurrentUser.UserName);
            ServicePortalVm.ServiceVm = serviceVm;
            var controller = SpectrometerController.Current;
            if (SpectrometerVm.IsConnected && controller != null)
            {
                DeviceInformation device = null;
                DeviceVoltages voltages = null;
                // Busy until Initialize has given it the device, which its commands use.
                serviceVm.IsDeviceBusy = true;
                await Task.Run(() =>
                {
                    device = controller.LoadInformation();
                    voltages = controller.LoadVoltages();
                });
                serviceVm.IsDeviceBusy = false;
                serviceVm.Initialize(device, voltages);
            }
        }
    }
}
