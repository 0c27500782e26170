/*
 * Starts the WPF application by registering a dialog service and checking that the installed .NET
 * version is at least 4.6 and that the trial period has not run out. If either check fails, it
 * shows a message box and shuts down. Otherwise it sets the global parameters and shows a splash
 * screen, then builds the AlphaViewModel and launches the main window. It then registers every
 * main-area dispatch control under a string key, shows an optional beta notice, applies the
 * Velvivel theme and may open the compliance login window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using MvvmDialogs;
using Torratra.Common;
using Torratra.ViewModels;
using GalaSoft.MvvmLight.Threading;
using Torratra.ViewModels.WpfDispatchControls;
using IDispatchControl = Torratra.ViewModels.IWpfDispatchControl;
using Torratra.ViewModels.Manager;
using Torratra.Helpers;
using MahApps.Metro.Controls.Dialogs;
using Controllers;

namespace MiraCal
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Cut-off for the trial check, read only when _canExpire is true.
        /// </summary>
        private readonly DateTime _expiration = new DateTime(2016, 11, 30);
        private readonly Version _requiredDotNetVersion = new Version(4, 6);

        /// <summary>
        /// While false, CheckDateTime skips the date comparison and reports not expired.
        /// </summary>
        private readonly bool _canExpire = false;

        AlphaViewModel _alphaViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Registered before the version and date checks, so the dialog service is in the
            // container even when startup stops early.
            SimpleIoc.Default.Register<IDialogService>(() => new DialogService());

            bool proceed = CheckDotNetVersion();

            // A false result means CheckDotNetVersion has already shown its message and called
            // Shutdown, so nothing else runs.
            if (proceed)
            {
                bool dateReady = CheckDateTime();

                if (dateReady)
                {
                    GlobalParams.IsVelvivel = true;
                    GlobalParams.IsCompliance = true;
                    GlobalParams.SoftwareVersion = new Version(3, 0, 1);
                    GlobalParams.DateTimeString = "yyyy-MM-dd HH:mm:sszzz";
                    // Adds the format string as an application resource under the key
                    // "DateTimeFormat", so resource lookups can reach it as well as code that
                    // reads GlobalParams.
                    Resources.Add("DateTimeFormat", GlobalParams.DateTimeString);
                    SplashScreen splashScreen = new SplashScreen("g12.ico");
                    // Passing true lets WPF close the splash screen on its own once the
                    // application has loaded.
                    splashScreen.Show(true);

                    var viewModel = new AlphaViewModel();
                    CommandControllerFactory.InitializeApplication(this, viewModel);
                    // Event wiring comes after InitializeApplication has been given the view
                    // model.
                    viewModel.InitializeEvents();

                    viewModel._windowManager.LaunchMainWindow(WindowStartupLocation.CenterScreen,
                        WindowState.Normal);

                    ConfigureDispatchControl(viewModel);

                    // The notice appears only when BetaVersion holds text, and it shows the
                    // software version above that text.
                    if (!string.IsNullOrEmpty(GlobalParams.BetaVersion))
                    {
                        CymenexMessageParameters parameters = new CymenexMessageParameters("Beta Version",
                            $"Software Version: {GlobalParams.SoftwareVersion}\n\n{GlobalParams.BetaVersion}",
                            MessageDialogStyle.Affirmative, "OK");

                        viewModel._windowManager.MessageWindows.CymenexMessageCustom(parameters);
                    }

                    ApplicationColorManager colorManager = new ApplicationColorManager();
                    colorManager.UpdateToVelvivelTheme();

                    // Opens the login window by running the compliance view model's command; the
                    // command is given a new object as its parameter.
                    if (GlobalParams.IsCompliance)
                    {
                        viewModel.ComplianceVm.OpenLoginWindowCommand.Execute(new object());
                    }
                }
                else
                {
                    MessageBox.Show("Trial Has Expired", "Software Expired", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                    Shutdown();
                }
            }
        }

        private bool CheckDateTime()
        {
            bool hasNotExpired;
            if (_canExpire)
            {
                DateTime now = DateTime.Now;
                // DateTime.Compare gives a negative, zero or positive value. Because of "<= 0",
                // running at exactly the expiration instant still counts as not expired.
                int timeCompare = DateTime.Compare(now, _expiration);
                hasNotExpired = timeCompare <= 0;
            }
            else
            {
                hasNotExpired = true;
            }

            return hasNotExpired;
        }

        private bool CheckDotNetVersion()
        {
            bool canProceed = false;
            // The required version is compared against this value. For example, 4.5.1 is below 4.6
            // because the minor part 5 is less than 6, so the check fails.
            Version installedDotNetVersion = GlobalParams.Get45Or451FromRegistry();

            if (installedDotNetVersion >= _requiredDotNetVersion)
            {
                canProceed = true;
            }
            else
            {
                string notInstalled = "Less than .NET 4.5";
                // Versions below 4.5 are reported with the fixed text. Others, such as 4.5.1, are
                // shown as their own version string.
                string installedVersion =
                    installedDotNetVersion < new Version(4, 5) ? notInstalled : installedDotNetVersion.ToString();
                MessageBox.Show(
                    $".NET Framework Incompatible\nVersion Required: {_requiredDotNetVersion}\nVersion Installed: {installedVersion}",
                    "Incorrect Framework Installed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Shuts the application down here and then returns false, so the caller only has
                // to stop.
                Shutdown();
            }
            return canProceed;
        }

        /// <summary>
        /// Keeps the view model in a field and adds each screen to the main area under a string
        /// key. The manager and viewer controls for operations, libraries and training sets share
        /// one view model per pair.
        /// </summary>
        private void ConfigureDispatchControl(AlphaViewModel alphaViewModel)
        {
            _alphaViewModel = alphaViewModel;
            MainAreaDispatch mainAreaDispatch = MainWpfManager.Instance.MainArea;

            IDispatchControl loginDispatchControl = new LoginDispatchControl("Login", alphaViewModel.ComplianceVm.LoginVm);
            mainAreaDispatch.AddElement(loginDispatchControl);

            IDispatchControl sampleDispatchControl = new SampleDispatchControl("Sample", alphaViewModel.SamplesVm);
            mainAreaDispatch.AddElement(sampleDispatchControl);

            IDispatchControl operationDispatchControl = new OpManagerDispatchControl("OPSelect", _alphaViewModel.OpVm);
            mainAreaDispatch.AddElement(operationDispatchControl);

            IDispatchControl opViewerDispatchControl = new OpViewerDispatchControl("OPEdit", _alphaViewModel.OpVm);
            mainAreaDispatch.AddElement(opViewerDispatchControl);

            IDispatchControl libMgrDispatch = new LibraryManagerDispatchControl("LibrarySelect",
                _alphaViewModel.ComplianceVm.LibraryManagerVm);
            mainAreaDispatch.AddElement(libMgrDispatch);

            IDispatchControl libViewerDispatch = new LibraryViewerDispatchControl("LibraryEdit",
                _alphaViewModel.ComplianceVm.LibraryManagerVm);
            mainAreaDispatch.AddElement(libViewerDispatch);

            IDispatchControl tsMgrDispatch = new TrainingSetManagerDispatchControl("ModelSelect",
                _alphaViewModel.ComplianceVm.TrainingSetManagerVm);
            mainAreaDispatch.AddElement(tsMgrDispatch);

            IDispatchControl tsViewerDispatch = new TrainingSetViewerDispatchControl("ModelEdit",
                _alphaViewModel.ComplianceVm.TrainingSetManagerVm);
            mainAreaDispatch.AddElement(tsViewerDispatch);

            IDispatchControl syncSumControl = new SyncSummaryDispatchControl("SyncSummary",
                _alphaViewModel.ComplianceVm.SyncSummaryVm);
            mainAreaDispatch.AddElement(syncSumControl);

            IDispatchControl servicePortalDispatch = new ServicePortalDispatchControl("ServicePortal", _alphaViewModel);
            mainAreaDispatch.AddElement(servicePortalDispatch);

            IDispatchControl auditTrailDispatch = new AuditTrailDispatchControl("AuditTrail",
                _alphaViewModel.ComplianceVm.EventViewerVm);
            mainAreaDispatch.AddElement(auditTrailDispatch);

            // Selected after all controls are added, so the main area starts on the login screen.
            mainAreaDispatch.SetControl("Login");
        }
    }
}
