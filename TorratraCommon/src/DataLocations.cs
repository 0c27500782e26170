/*
 * Builds one shared set of paths under the machine-wide application data folder and makes sure its
 * folders exist before any caller gets them. The static constructor runs once, on first use of the
 * class. It creates the instance and then the root, errors, Drivers, Temp and FirmwareUpgrade
 * folders. Load hands out that same instance on every call. Paths to the JSON files are only
 * combined here and are never created or checked.
 */
namespace Torratra.Common
{
    using System;
    using System.IO;

    public class DataLocations
    {
        static DataLocations()
        {
            // CommonData has to be set first, because every other path property is combined from
            // it.
            _locations = new DataLocations
            {
                CommonData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CYMENEX")
            };
            if (!Directory.Exists(_locations.CommonData))
            {
                Directory.CreateDirectory(_locations.CommonData);
            }
            if (!Directory.Exists(_locations.ErrorsFolder))
            {
                Directory.CreateDirectory(_locations.ErrorsFolder);
            }

            // Drivers is a stored value, not a computed one, so it is assigned here.
            // CreateDirectory also creates any missing parent folders, and it does nothing when
            // the folder already exists.
            _locations.Drivers = Path.Combine(_locations.CommonData, "Drivers");
            if (!Directory.Exists(_locations.Drivers))
            {
                Directory.CreateDirectory(_locations.Drivers);
            }
            if (!Directory.Exists(_locations.Temp))
            {
                Directory.CreateDirectory(_locations.Temp);
            }
            if (!Directory.Exists(_locations.FirmwareUpgrade))
            {
                Directory.CreateDirectory(_locations.FirmwareUpgrade);
            }
        }

        /// <summary>
        /// Private, so Load is the only way to get an instance.
        /// </summary>
        private DataLocations()
        {
        }

        public static DataLocations Load()
        {
            return _locations;
        }

        public string CommonData { get; private set; }
        public string Drivers { get; private set; }
        public string UserSettings
        {
            get { return Path.Combine(CommonData, "UserSettings.json"); }
        }

        public string EngineeringConfiguration
        {
            get { return Path.Combine(CommonData, "EngConfig.json"); }
        }
        public string SpecializedDevicesSettings
        {
            get { return Path.Combine(CommonData, "SpecializedDevices.json"); }
        }
        public string ErrorsFolder
        {
            get { return Path.Combine(CommonData, "errors"); }
        }

        public string Temp
        {
            get { return Path.Combine(CommonData, "Temp"); }
        }

        public string Diagnostics
        {
            get { return Path.Combine(CommonData, "Diagnostics"); }
        }

        public string FirmwareUpgrade
        {
            get { return Path.Combine(CommonData, "FirmwareUpgrade"); }
        }

        private static DataLocations _locations;
    }
}
