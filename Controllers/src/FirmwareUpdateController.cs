/*
 * Tracks one firmware update for the current spectrometer in a FirmwareUpdateDesktop package,
 * recording device information and EEPROM before the update and again after it. The package is
 * stored as JSON named by serial number and zipped as CurrentUpgrade_<serial>.zip under the
 * firmware upgrade location, so a pending upgrade can later be found, unzipped and reloaded by
 * CheckCurrentUpgrade. The package must be assigned before InitializeFirmwarePackage, and
 * UpdateFolder must be set before saving or zipping. _deviceSerialNum is shared state that names
 * every file. Most steps catch and log exceptions instead of throwing; CurrentUpgradesWaiting,
 * RestoreEeprom and FactoryResetEeprom do not catch.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.DataTypes.FirmwareUpdate;
using Torratra.Instruments.Controller;

namespace Controllers
{
    public class FirmwareUpdateController : IDisposable
    {
        /// <summary>
        /// Category name passed to every SystemLogger call here.
        /// </summary>
        private const string _logger = "Torratra.Controllers.FirmwareUpdate";
        private FirmwareUpdateDesktop _currentFirmwareUpdate;
        private string _updateFolder;
        private bool _isRebooting;
        /// <summary>
        /// Set by the package setter and by InitializeFirmwarePackage; used in the JSON and zip
        /// file names.
        /// </summary>
        private string _deviceSerialNum;

        public FirmwareUpdateController()
        {
        }

        public void Dispose()
        {
            timeoutTimer?.Dispose();
            GC.SuppressFinalize(this);
        }

        public Timer timeoutTimer { get; set; }

        public FirmwareUpdateDesktop CurrentFirmwareUpdatePackage
        {
            get => _currentFirmwareUpdate;
            set
            {
                _currentFirmwareUpdate = value;
                // Reads SerialNumber straight away, so assigning null throws a
                // NullReferenceException.
                _deviceSerialNum = _currentFirmwareUpdate.SerialNumber;
            }
        }

        public string UpdateFolder
        {
            get => _updateFolder;
            set
            {
                // Assigning a path guarantees that the folder exists before any save or zip uses
                // it.
                _updateFolder = value;
                if (!Directory.Exists(_updateFolder))
                    Directory.CreateDirectory(_updateFolder);
            }
        }

        public bool WaitingForReboot
        {
            get => _isRebooting;
            set => _isRebooting = value;
        }

        public DeviceInformationBase DownloadDeviceInformation()
        {
            return SpectrometerController.Current.BuildDeviceInformationBase();
        }

        public DeviceEeprom DownloadDeviceEeprom()
        {
            return SpectrometerController.Current.FactoryGet();
        }

        /// <summary>
        /// Needs CurrentFirmwareUpdatePackage already assigned; otherwise the null dereference is
        /// caught and logged, and nothing is recorded. PackageVersion and WagonHoundVersion are
        /// stored as empty strings.
        /// </summary>
        public void InitializeFirmwarePackage(SpectrometerType type, string kernelVersion, string mqxVersion,
            string vcommVersion)
        {
            try
            {
                CurrentFirmwareUpdatePackage.Model = SpectrometerController.Current.ModelText;
                _deviceSerialNum = CurrentFirmwareUpdatePackage.SerialNumber = SpectrometerController.Current.SerialNumber;

                CurrentFirmwareUpdatePackage.OldVersion = new FirmwarePackage
                {
                    DeviceType = type,
                    DeviceTypeName = SpectrometerController.Current.ModelText,
                    KernelVersion = kernelVersion,
                    MqxFoxCreekVersion = mqxVersion,
                    PackageVersion = string.Empty,
                    VcommNorthForkVersion = vcommVersion,
                    WagonHoundVersion = string.Empty
                };
                CurrentFirmwareUpdatePackage.OldDeviceInformation = DownloadDeviceInformation();
                // The EEPROM is attached to the device information fetched on the line above, so
                // the order matters.
                CurrentFirmwareUpdatePackage.OldDeviceInformation.DeviceEeprom = DownloadDeviceEeprom();
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error Initializing FirmwarePackage.", e);
            }
        }

        public void SaveFirmwarePackage()
        {
            try
            {
                // Written as <UpdateFolder>/<serial>.json, the same name CheckCurrentUpgrade reads
                // back.
                var path = Path.Combine(UpdateFolder, $"{_deviceSerialNum}.json");
                JsonTools.SerializeFile(CurrentFirmwareUpdatePackage, path);
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Failed to Save Updates ", e);
            }
        }

        /// <summary>
        /// Scans the firmware upgrade folder for paths containing CurrentUpgrade, then keeps those
        /// whose file name contains the serial anywhere, case-insensitively. For example, with
        /// serial ABC123, CurrentUpgrade_ABC123.zip is unzipped into FirmwareUpgrade/ABC123, and
        /// ABC123/ABC123.json is loaded. If several files match, the last one processed wins. A
        /// failure stops the scan but leaves any earlier true result.
        /// </summary>
        public bool CheckCurrentUpgrade(string deviceSerialNumber)
        {
            var foundUpgrade = false;

            try
            {
                var currentFiles = Directory.GetFiles(DataLocations.Load().FirmwareUpgrade)
                    .Where(n => n.IndexOf("CurrentUpgrade", StringComparison.OrdinalIgnoreCase) >= 0)
                    .ToArray();

                foreach (var file in currentFiles)
                {
                    var info = new FileInfo(file);
                    if (info.Name.IndexOf(deviceSerialNumber, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        UpdateFolder = Path.Combine(DataLocations.Load().FirmwareUpgrade,
                            $"{deviceSerialNumber}");

                        ZippingTools.FastUnZipToDirectory(
                            file,
                            UpdateFolder,
                            true,
                            false);

                        var firmwareUpdateDesktopPackage = JsonTools.DeserializeFile<FirmwareUpdateDesktop>(
                            Path.Combine(DataLocations.Load().FirmwareUpgrade,
                                $"{deviceSerialNumber}", $"{deviceSerialNumber}.json"));

                        foundUpgrade = true;
                        // Going through the property also resets _deviceSerialNum from the loaded
                        // package.
                        CurrentFirmwareUpdatePackage = firmwareUpdateDesktopPackage;
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error Checking Upgrade or Unzipping upgrade", e);
            }

            return foundUpgrade;
        }

        public bool CurrentUpgradesWaiting()
        {
            // Throws if the folder is missing, since nothing here catches.
            var currentFiles = Directory.GetFiles(DataLocations.Load().FirmwareUpgrade)
                .Where(n => n.IndexOf("CurrentUpgrade", StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray();

            return currentFiles.Any();
        }

        /// <summary>
        /// Writes the package JSON, then zips UpdateFolder into a sibling zip in its parent folder,
        /// for example C:\fw\CurrentUpgrade_X becomes C:\fw\CurrentUpgrade_X.zip. Only then is the
        /// folder deleted recursively. If zipping throws, the folder is kept.
        /// </summary>
        public void SetupCurrentUpgradePackage()
        {
            try
            {
                var path = Path.Combine(DataLocations.Load().FirmwareUpgrade,
                    $"CurrentUpgrade_{_deviceSerialNum}",
                    $"{_deviceSerialNum}.json");
                JsonTools.SerializeFile(CurrentFirmwareUpdatePackage, path);

                ZippingTools.FastZipDirectory(UpdateFolder,
                    Path.Combine(Path.GetDirectoryName(UpdateFolder),
                        $"CurrentUpgrade_{_deviceSerialNum}.zip"), true, false);

                Directory.Delete(UpdateFolder, true);
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Setup Upgrade Package Failed", e);
            }
        }

        public void BuildUpgradedFirmwarePackage()
        {
            try
            {
                // Same capture as InitializeFirmwarePackage, stored as the post-update state.
                CurrentFirmwareUpdatePackage.NewDeviceInformation = DownloadDeviceInformation();
                CurrentFirmwareUpdatePackage.NewDeviceInformation.DeviceEeprom = DownloadDeviceEeprom();
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error building DeviceInformation after update.", e);
            }
        }

        /// <summary>
        /// Compares by System.Version, so "1.2" and "1.2.0" count as a mismatch because their Build
        /// parts are -1 and 0. A null or malformed package string throws, which is logged, and err
        /// is returned unchanged. IsAnError is only ever set to true here, never cleared.
        /// </summary>
        public ERR CompareDeviceInformation(ERR err, Version newMqxFcVersion, Version newVcommNfVersion)
        {
            try
            {
                if (newMqxFcVersion != new Version(CurrentFirmwareUpdatePackage.NewVersion.MqxFoxCreekVersion) ||
                    newVcommNfVersion != new Version(CurrentFirmwareUpdatePackage.NewVersion.VcommNorthForkVersion))
                {
                    err.IsAnError = true;
                    err.ErrorMessage = "Version mismatch";
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error comparing versions update.", e);
            }

            return err;
        }

        public ERR RestoreEeprom(ERR err)
        {
            // Uploads the pre-update EEPROM captured by InitializeFirmwarePackage and inverts the
            // success flag into IsAnError.
            err.IsAnError = !SpectrometerController.Current.UploadRestoreEeprom(CurrentFirmwareUpdatePackage
                .OldDeviceInformation
                .DeviceEeprom);

            return err;
        }

        public ERR FactoryResetEeprom(ERR err)
        {
            err.IsAnError = !SpectrometerController.Current.ResetEeprom();
            return err;
        }

        public void CleanUp()
        {
            try
            {
                // File.Delete does not throw when the zip is already gone. The file is looked for
                // directly under the firmware upgrade folder.
                var path = Path.Combine(DataLocations.Load().FirmwareUpgrade,
                    $"CurrentUpgrade_{_deviceSerialNum}.zip");
                File.Delete(path);
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, $"CurrentUpgrade_{_deviceSerialNum}.zip", e);
            }
        }
    }
}
