using System;
using System.Diagnostics;
using System.IO;
using Torratra.Common;

namespace Torratra.ViewModels
{
    /// <summary>
    /// Installs the instrument's USB drivers from the driver package Drivers.zip beside the
    /// program, unpacked into DataLocations' Drivers folder.
    /// </summary>
    public class DriverInstaller
    {
        private const string _logger = "Torratra.ViewModels.DriverInstaller";
        private readonly string _driverFolder = DataLocations.Load().Drivers;

        /// <summary>
        /// True when the Drivers folder holds a driver (.inf) after unpacking.
        /// </summary>
        public bool ExtractDriver()
        {
            try
            {
                var package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers.zip");
                if (File.Exists(package))
                {
                    ZippingTools.FastUnZipToDirectory(package, _driverFolder);
                }
                return Directory.GetFiles(_driverFolder, "*.inf").Length > 0;
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "ExtractDriver", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the Drivers folder, which holds the installation directions.
        /// </summary>
        public void LaunchDirections()
        {
            Process.Start(_driverFolder);
        }

        /// <summary>
        /// Adds and installs the drivers with pnputil, which asks for administrator rights; true
        /// when it succeeds.
        /// </summary>
        public bool InstallDriver()
        {
            try
            {
                var startInfo = new ProcessStartInfo("pnputil.exe",
                    $"/add-driver \"{Path.Combine(_driverFolder, "*.inf")}\" /install")
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "InstallDriver", ex);
                return false;
            }
        }
    }
}
