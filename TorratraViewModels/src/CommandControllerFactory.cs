using System.Windows;
using Torratra.Common;
using Torratra.DataTypes.UserSettings;

namespace Torratra.ViewModels
{
    /// <summary>
    /// Builds the root view model at start.
    /// </summary>
    public static class CommandControllerFactory
    {
        /// <summary>
        /// Creates the window manager, which builds the main window, reads the settings files from
        /// DataLocations and builds the view models of viewModel.
        /// </summary>
        public static void InitializeApplication(Application app, AlphaViewModel viewModel)
        {
            var windowManager = new WindowController(app, GlobalParams.IsVelvivel);
            var dataLocations = DataLocations.Load();
            var engineeringConfiguration =
                JsonTools.DeserializeFile<EngineeringConfiguration>(dataLocations.EngineeringConfiguration);

            viewModel.Initialize(windowManager,
                LoadSettings<UserSettings>(dataLocations.UserSettings),
                engineeringConfiguration ?? new EngineeringConfiguration(),
                LoadSettings<SpecializedDevicesSettings>(dataLocations.SpecializedDevicesSettings));
            viewModel.SpectrometerVm.EngJsonAvailable = engineeringConfiguration != null;
            viewModel.InitializeCompliance();
        }

        /// <summary>
        /// Reads a settings file; a missing or unreadable file gives the defaults.
        /// </summary>
        public static T LoadSettings<T>(string fileName) where T : class, new()
        {
            return JsonTools.DeserializeFile<T>(fileName) ?? new T();
        }
    }
}
