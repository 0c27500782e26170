using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Connections;
using Torratra.Instruments.Firmware;

namespace Torratra.Instruments.Devices
{
    /// <summary>
    /// The instrument as the program sees it: opens the session on ComPort, picks the device class
    /// from the processor the instrument reports and hands every call on to it. The port name
    /// "Demo" opens the built-in DemoSession instead of a serial port.
    /// </summary>
    public class Spectrometer : IDisposable
    {
        private const string _logger = "Torratra.Instruments.Devices.Spectrometer";

        /// <summary>
        /// Port name that selects the simulated instrument.
        /// </summary>
        public const string DemoPort = "Demo";

        private static readonly string[] AcquisitionTypeNames = { "Uncalibrated", "Referenced", "Calibrated", "Baselined" };

        private IComPortSession _session;
        private DeviceBase _device;
        private IOs _ios;
        private SpecializedDevicesSettings _specializedDevicesSettings;
        private readonly TimeSpan _quickTimeout = new TimeSpan(0, 0, 0, 2);

        public Spectrometer()
        {
            MqxVersion = new Version();
            VcommVersion = new Version();
            KernelVersion = new Version();
            WagonHoundVersion = new Version();
            DeviceModelName = string.Empty;
            DeviceSerialNumber = string.Empty;
            DeviceData = new List<string>();
            DeviceRange = new List<int>();
            DeviceLaserpwrs = new List<int>();
            CalibrationResponse = new List<string>();
        }

        public event EventHandler<EventArgs> UsbDisconnected;

        #region Connection

        public string ComPort { get; set; }
        public bool IsConnected { get; private set; }
        public bool IsBusy { get; private set; }

        /// <summary>
        /// The device class in use, as its acquisition side (Linux, Profiler, Mqx, MqxHandheld).
        /// </summary>
        public IAcquisition _iAcquisition { get; private set; }

        /// <summary>
        /// Set when the device is a Profiler, null otherwise.
        /// </summary>
        public IProfilerAcquisition ProfilerAcquisition { get; private set; }

        /// <summary>
        /// Set when the device reports dual-stepper raster (has raster 02), null otherwise.
        /// </summary>
        public IDualStepperAcquisition DualStepperAcquisition { get; private set; }

        /// <summary>
        /// Opens the session, identifies the instrument and reads what it offers.
        /// </summary>
        public async Task<ERR> Connect(SpecializedDevicesSettings specializedDevicesSettings, bool isVelvivel)
        {
            var err = new ERR(false);
            IsBusy = true;
            try
            {
                _specializedDevicesSettings = specializedDevicesSettings ?? new SpecializedDevicesSettings();
                // A serial port comes as the caption VComSelector lists, " Mira M-2 (COM3)".
                var demo = ComPort == DemoPort;
                _session = demo ? (IComPortSession)new DemoSession() : new PInvokePort();
                _session.UsbDisconnected += Session_UsbDisconnected;
                err = await _session.InitSession(err, demo ? ComPort : VComSelector.ParseComString(ComPort));
                if (!err.IsAnError)
                {
                    await Task.Run(() => { err = Identify(err); });
                }
                if (err.IsAnError)
                {
                    await _session.CleanSession(new ERR(false));
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Connect", ex);
                err.SetError(ErrorCodeEnum.ComOpenFailed, "Connect failed");
            }
            IsConnected = !err.IsAnError;
            IsBusy = false;
            return err;
        }

        /// <summary>
        /// Picks the device class from "has processor" (1 Linux, 2 Mqx, 4 MqxHandheld) and reads
        /// the identity, versions and capabilities.
        /// </summary>
        private ERR Identify(ERR err)
        {
            var processor = _session.StandardInteger("has processor", _quickTimeout);
            if (processor.Error.IsAnError)
            {
                return processor.Error;
            }
            DeviceProcessor = processor.Response;
            DeviceProfiler = ReadCapability("has profiler") == 1;
            switch (DeviceProcessor)
            {
                case 1:
                    _device = DeviceProfiler
                        ? new Profiler(null, _specializedDevicesSettings, _session)
                        : new Linux(null, _specializedDevicesSettings, _session);
                    break;
                case 2:
                    _device = new Mqx(_session);
                    break;
                case 4:
                    _device = new MqxHandheld(_session);
                    break;
                default:
                    err.SetError(ErrorCodeEnum.UnknownDevice, string.Format("Processor [{0}]", DeviceProcessor));
                    return err;
            }
            DeviceInterfaceType = DeviceProcessor;
            _iAcquisition = (IAcquisition)_device;
            _ios = (IOs)_device;
            ProfilerAcquisition = _device as IProfilerAcquisition;

            var model = _device.ModelName;
            var serial = _device.DeviceSerialNumber;
            var firmware = _device.MqxVersion;
            foreach (var response in new[] { model, serial, firmware })
            {
                if (response.Error.IsAnError)
                {
                    return response.Error;
                }
            }
            DeviceModelName = model.Response;
            DeviceSerialNumber = serial.Response;
            MqxVersion = ReadVersion(firmware);
            VcommVersion = ReadVersion(_device.VcommVersion);
            KernelVersion = ReadVersion(_device.LinuxVersion);
            WagonHoundVersion = ReadVersion(_session.StandardTerminated("software wagonhound", _quickTimeout));
            _ios.MqxFirmwareVersion = MqxVersion;
            _ios.VcommFirmwareVersion = VcommVersion;
            _ios.KernelFirmwareVersion = KernelVersion;

            var data = _session.StandardTerminated("has data", _quickTimeout).Response;
            DeviceData = AcquisitionTypeNames.Where((name, i) => i < data.Length && data[i] == '1').ToList();
            DeviceWavelength = ReadCapability("has wavelength");
            var range = _device.HasRange.Response;
            DeviceRange = range.Length >= 8
                ? new List<int> { int.Parse(range.Substring(0, 4)), int.Parse(range.Substring(4, 4)) }
                : new List<int>();
            DeviceLaserpwrs = Enumerable.Range(0, Math.Max(ReadCapability("has laserpwrs"), 1) + 1).ToList();
            DeviceRaster = ReadCapability("has raster");
            DeviceMatching = ReadCapability("has matching");
            DeviceJson = ReadCapability("has json");
            DeviceDeviceLibrary = ReadCapability("has device_lib");
            DeviceDrs = ReadCapability("has drs") == 1;
            DeviceEncryptedLibrary = ReadCapability("has encrypted_lib");
            DeviceEng = ReadCapability("has eng");
            LaserClass3B = _device.DeviceLaserPower.Response.Contains("3B");
            DualStepperAcquisition = DeviceRaster == 2 ? new DualStepper(_session) : null;
            return err;
        }

        /// <summary>
        /// A capability the device reports as a number; 0 when it does not answer.
        /// </summary>
        private int ReadCapability(string command)
        {
            var response = _session.StandardInteger(command, _quickTimeout);
            return response.Error.IsAnError ? 0 : response.Response;
        }

        /// <summary>
        /// The digits and dots of a version reply ("V2.29" gives 2.29); 0.0 when there are none.
        /// </summary>
        private static Version ReadVersion(StringResponse response)
        {
            Version version;
            var text = new string(response.Response.Where(c => char.IsDigit(c) || c == '.').ToArray());
            return !response.Error.IsAnError && Version.TryParse(text, out version) ? version : new Version();
        }

        private void Session_UsbDisconnected(object sender, EventArgs e)
        {
            IsConnected = false;
            UsbDisconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Closes the session; deviceConnected says whether the instrument can still be talked to.
        /// </summary>
        public async Task Disconnect(bool deviceConnected)
        {
            if (_session != null)
            {
                await _session.CleanSession(new ERR(false), deviceConnected);
            }
            IsConnected = false;
        }

        /// <summary>
        /// Closes the session after the instrument resets (firmware update).
        /// </summary>
        public async Task CleanSession()
        {
            await Disconnect(false);
        }

        /// <summary>
        /// Checks that the instrument still answers.
        /// </summary>
        public async Task<ERR> HeartBeat()
        {
            var err = new ERR(false);
            if (_session == null || !IsConnected)
            {
                err.SetError(ErrorCodeEnum.ComUnreachable, "Not connected");
                return err;
            }
            await Task.Run(() => { err = _session.StandardTerminated(string.Empty, _quickTimeout).Error; });
            return err;
        }

        public void Dispose()
        {
            if (_session != null)
            {
                _session.UsbDisconnected -= Session_UsbDisconnected;
                _session.Dispose();
                _session = null;
            }
            IsConnected = false;
        }

        #endregion

        #region Device information

        public string DeviceModelName { get; private set; }
        public string DeviceSerialNumber { get; private set; }
        public Version MqxVersion { get; private set; }
        public Version VcommVersion { get; private set; }
        public Version KernelVersion { get; private set; }
        public Version WagonHoundVersion { get; private set; }
        public int DeviceProcessor { get; private set; }
        public int DeviceInterfaceType { get; private set; }
        public bool DeviceDrs { get; private set; }
        public bool DeviceProfiler { get; private set; }
        public bool LaserClass3B { get; private set; }

        /// <summary>
        /// Acquisition types the device offers, from the digits of "has data".
        /// </summary>
        public List<string> DeviceData { get; private set; }

        public int DeviceWavelength { get; private set; }

        /// <summary>
        /// 0 no raster, 1 raster, 2 dual stepper.
        /// </summary>
        public int DeviceRaster { get; private set; }

        public int DeviceMatching { get; private set; }
        public int DeviceEng { get; private set; }
        public int DeviceJson { get; private set; }
        public int DeviceDeviceLibrary { get; private set; }
        public int DeviceEncryptedLibrary { get; private set; }

        /// <summary>
        /// Lower and upper wavenumber of the range.
        /// </summary>
        public List<int> DeviceRange { get; private set; }

        /// <summary>
        /// Laser power levels from 0 (off) to the count "has laserpwrs" reports.
        /// </summary>
        public List<int> DeviceLaserpwrs { get; set; }

        #endregion

        #region Acquisition

        public bool ReferenceFirst
        {
            get { return _device != null && _device.ReferenceFirst; }
            set { if (_device != null) _device.ReferenceFirst = value; }
        }

        public bool Continuous
        {
            get { return _device != null && _device.Continuous; }
            set { if (_device != null) _device.Continuous = value; }
        }

        /// <summary>
        /// The spectrum of the last acquisition; null until one has been downloaded.
        /// </summary>
        public SpectrumItem LastStoredAcquisition { get; private set; }

        public Task<ERR> InterlockStatus(ERR err) => _iAcquisition.InterlockStatus(err);

        /// <summary>
        /// drs has a Linux device send its DRS configuration with this acquisition.
        /// </summary>
        public async Task<ERR> InitiateAcquisition(ERR err, int laserPower, string rasterPower, bool referencing, bool calibrated, bool baselined,
            bool autoIntegration, int averages, int methodNumber, double integrationTime, double maxAutoIntegrationTime, bool drs = false)
        {
            var linux = _device as Linux;
            if (linux != null)
            {
                linux.IsDrs = drs;
            }
            return await Busy(() => _iAcquisition.InitiateAcquisition(err, laserPower, rasterPower, referencing, calibrated, baselined,
                autoIntegration, averages, methodNumber, integrationTime, maxAutoIntegrationTime));
        }

        /// <summary>
        /// Fires the acquisition set up before and downloads its spectrum into
        /// LastStoredAcquisition.
        /// </summary>
        public async Task<ERR> StartAcquisition(ERR err, bool matching = false)
        {
            return await Busy(async () => await Download(await _iAcquisition.StartAcquisition(err, matching)));
        }

        /// <summary>
        /// Runs the operating procedure synced to the device under opGuid and downloads its
        /// result.
        /// </summary>
        public async Task<ERR> StartOpAcquisition(ERR err, bool matching, Guid opGuid)
        {
            var linux = _device as Linux;
            if (linux == null)
            {
                err.SetError(ErrorCodeEnum.InvalidFirmware, "Operating procedures need a Linux device");
                return err;
            }
            return await Busy(async () =>
            {
                await Task.Run(() =>
                {
                    var response = _session.StandardTerminated(string.Format("start op {0}", opGuid.ToString("N")), new TimeSpan(0, 0, 2, 0));
                    err = response.Error;
                    linux.SpectraDownloadFilePath = response.Response;
                });
                return await Download(err);
            });
        }

        private async Task<ERR> Download(ERR err)
        {
            LastStoredAcquisition = null;
            if (!err.IsAnError)
            {
                err = await _ios.DownloadSpectrum(err);
                if (!err.IsAnError && _ios.LastDownloadedSpectraList != null)
                {
                    LastStoredAcquisition = _ios.LastDownloadedSpectraList.FirstOrDefault();
                }
            }
            return err;
        }

        public Task<ERR> TerminateAcquisition(ERR err) => _iAcquisition.TerminateAcquisition(err);

        public Task<ERR> LaserPowerOff(ERR err) => _iAcquisition.LaserPowerOff(err);

        public async Task RasterOff()
        {
            await Task.Run(() => _iAcquisition.RaserOff());
        }

        /// <summary>
        /// Sends "cal" with the given timeout in milliseconds; the reply lines are left in
        /// CalibrationResponse.
        /// </summary>
        public async Task<ERR> Calibrate(ERR err, int timeout)
        {
            var response = await Command(err, "cal start", TimeSpan.FromMilliseconds(timeout));
            CalibrationResponse = response.Response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return response.Error;
        }

        public IEnumerable<string> CalibrationResponse { get; private set; }

        public async Task<ERR> CalTypeTolueneAcetonitrile(ERR err) => (await Command(err, "cal type TA", _quickTimeout)).Error;

        public async Task<ERR> CalTypeAbs(ERR err) => (await Command(err, "cal type ABS", _quickTimeout)).Error;

        public async Task<ERR> CalStart(ERR err) => (await Command(err, "cal start", new TimeSpan(0, 0, 1, 30))).Error;

        public async Task<ERR> SetCalPeaks(ERR err, List<double> peaks)
        {
            if (peaks == null)
            {
                err.SetError(ErrorCodeEnum.ArgumentException, "No calibration peaks");
                return err;
            }
            var command = "cal peaks " + string.Join(" ", peaks.Select(p => p.ToString(CultureInfo.InvariantCulture)));
            return (await Command(err, command, _quickTimeout)).Error;
        }

        /// <summary>
        /// Validates the calibration; the chi squared value of the reply is left in ChiSquared.
        /// </summary>
        public async Task<ERR> CalValidate(ERR err)
        {
            var response = await Command(err, "cal validate", new TimeSpan(0, 0, 2, 0));
            var line = response.Response.Split('\r', '\n').FirstOrDefault(l => l.IndexOf("chi", StringComparison.OrdinalIgnoreCase) >= 0);
            ChiSquared = line == null ? string.Empty : line.Substring(line.LastIndexOfAny(new[] { ':', '=' }) + 1).Trim();
            return response.Error;
        }

        public string ChiSquared { get; private set; }

        #endregion

        #region Terminal

        /// <summary>
        /// Reply of the last SendGenericCommand.
        /// </summary>
        public string TerminalResponse { get; private set; }

        /// <summary>
        /// Reply of the last TerminalExecuteMethod.
        /// </summary>
        public string TerminalExecutionResponse { get; private set; }

        /// <summary>
        /// Sends a command typed by the user; timeoutExtension adds seconds to the quick timeout.
        /// </summary>
        public async Task<ERR> SendGenericCommand(string command, float timeoutExtension = 0)
        {
            var response = await Command(new ERR(false), command, _quickTimeout + TimeSpan.FromSeconds(timeoutExtension));
            TerminalResponse = response.Response;
            return response.Error;
        }

        /// <summary>
        /// Runs one of the predefined terminal methods; Empty sends text as typed.
        /// </summary>
        public async Task<ERR> TerminalExecuteMethod(ERR err, string text, TerminalMethods method)
        {
            if (method == TerminalMethods.EerpomUpdate)
            {
                var settings = _device as IFirmwareSettings;
                if (settings == null)
                {
                    err.SetError(ErrorCodeEnum.InvalidFirmware, "No EEPROM update on this device");
                    return err;
                }
                var result = await settings.EepromUpdate(err, text);
                TerminalExecutionResponse = result.Item2;
                return result.Item1;
            }
            var commands = new Dictionary<TerminalMethods, string>
            {
                { TerminalMethods.EepromReset, "eeprom reset" },
                { TerminalMethods.DateAndTime, "datetime" },
                { TerminalMethods.FirmwareVersion, "software firmware" },
                { TerminalMethods.Interlocks, "status magsw" },
                { TerminalMethods.LaserPowerOff, "laserpwr off" },
                { TerminalMethods.LaserPowerOn, "laserpwr on" },
                { TerminalMethods.ModelName, "software model" },
                { TerminalMethods.HasAll, "has all" },
                { TerminalMethods.RasterOff, "raster off" },
                { TerminalMethods.RasterOn, "raster on" },
                { TerminalMethods.SerialNumber, "software serial" },
                { TerminalMethods.Empty, text }
            };
            var response = await Command(err, commands[method], _quickTimeout);
            TerminalExecutionResponse = response.Response;
            return response.Error;
        }

        /// <summary>
        /// Sends one command unless err already holds an error.
        /// </summary>
        private async Task<StringResponse> Command(ERR err, string command, TimeSpan timeout)
        {
            if (err.IsAnError || _session == null)
            {
                err.SetError(ErrorCodeEnum.ComUnreachable, "Not connected");
                return new StringResponse(err, string.Empty);
            }
            return await Busy(() => Task.Run(() => _session.StandardTerminated(command, timeout)));
        }

        /// <summary>
        /// Keeps IsBusy set while the call runs.
        /// </summary>
        private async Task<T> Busy<T>(Func<Task<T>> call)
        {
            IsBusy = true;
            try
            {
                return await call();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Libraries

        public List<string> StjLibraryList => _ios?.StjLibraryList;

        /// <summary>
        /// The Zalvodex libraries are the device's Wysri libraries.
        /// </summary>
        public List<string> ZalvodexLibraryList => _ios?.WysriLibraryList;

        public List<string> EnabledUserLibraryList => _ios?.EnabledUserLibraryList;
        public List<string> DisabledUserLibraryList => _ios?.DisabledUserLibraryList;
        public List<string> CurrentUserLibraryContents => _ios?.CurrentUserLibraryContents;
        public List<SpectrumItem> LastDownloadedSpectraList => _ios?.LastDownloadedSpectraList;
        public string StjLibraryVersion => _ios?.StjLibraryVersion;

        public Task<ERR> ListStjLibraries(ERR err) => Busy(() => _ios.ListStjLibraries(err));

        public Task<ERR> ListZalvodexLibraries(ERR err) => Busy(() => _ios.ListWysriLibraries(err));

        public Task<ERR> ListUserLibraries(ERR err) => Busy(() => _ios.ListUserLibraries(err));

        public Task<ERR> GetStjLibraryVersion(ERR err) => Busy(() => _ios.GetStjLibraryVersion(err));

        public Task<ERR> EnableDisableStjLibrary(ERR err, EnableDisable enableDisable, string libraryName) =>
            Busy(() => _ios.EnableDisableStjLibrary(err, enableDisable, libraryName));

        public Task<ERR> EnableDisableZalvodexLibrary(ERR err, EnableDisable enableDisable, string libraryName) =>
            Busy(() => _ios.EnableDisableWysriLibrary(err, enableDisable, libraryName));

        public Task<ERR> EnableDisableUserLibrary(ERR err, EnableDisable enableDisable, string libraryName) =>
            Busy(() => _ios.EnableDisableUserLibrary(err, enableDisable, libraryName));

        /// <summary>
        /// Names of the folder ".recent", which holds the acquisitions made on the instrument: the
        /// samples screen and the library screen import from it under their own group names.
        /// </summary>
        private static readonly string[] RecentNames = { ".recent", "Imported_From_Instrument", "Import_from_Instrument" };

        /// <summary>
        /// User libraries sit in the enabled or disabled folder; the RecentNames give ".recent".
        /// </summary>
        private static string UserLibraryPath(string library, bool enabled)
        {
            return RecentNames.Contains(library) ? ".recent" : string.Format("{0}/{1}", enabled ? "enabled" : "disabled", library);
        }

        public Task<ERR> ListUserLibraryContents(ERR err, string library, bool enabled = true) =>
            Busy(() => _ios.ListUserLibraryContents(err, UserLibraryPath(library, enabled)));

        /// <summary>
        /// Downloads one spectrum file of a user library into LastDownloadedSpectraList.
        /// </summary>
        public Task<ERR> DownloadUserSpectra(ERR error, string library, string fileName, bool enabled = true)
        {
            _ios.SpectraDownloadFilePath = string.Format("/torratra/userspectra/{0}/{1}", UserLibraryPath(library, enabled), fileName);
            return Busy(() => _ios.DownloadSpectrum(error));
        }

        /// <summary>
        /// Deletes the files of a user library; the trailing "/" keeps the folder itself.
        /// </summary>
        public Task<ERR> DeleteLibrary(ERR err, string library, bool enabled = true)
        {
            var path = RecentNames.Contains(library) ? ".recent" : UserLibraryPath(library, enabled) + "/";
            return Busy(() => _ios.DeleteLibrary(err, path));
        }

        public Task<ERR> UploadUserLibrarySpectra(ERR err, SpectrumItem spectrumItem, string library)
        {
            var settings = new JsonSerializerSettings { ContractResolver = new SpectrumItemContractResolver() };
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new List<SpectrumItem> { spectrumItem }, settings));
            return Busy(() => _ios.UploadUserLibrarySpectra(err, data, library, spectrumItem.Name));
        }

        public async Task<ERR> UploadAccessFile(ERR err, string filePath)
        {
            if (err.IsAnError)
            {
                return err;
            }
            if (!File.Exists(filePath))
            {
                err.SetError(ErrorCodeEnum.FilePathInvalid, filePath);
                return err;
            }
            return await Busy(() => _ios.UploadAccessFile(err, File.ReadAllBytes(filePath)));
        }

        /// <summary>
        /// Uploads the library files (.srd, .srt, then the .txt names) of an encrypted library
        /// zip.
        /// </summary>
        public async Task<ERR> UploadZalvodexLibrary(ERR err, string zipFilePath)
        {
            if (err.IsAnError)
            {
                return err;
            }
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ZipFile.ExtractToDirectory(zipFilePath, folder);
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .OrderBy(f => Path.GetExtension(f) == ".txt").ToList();
                err = await Busy(() => _ios.UploadEncryptedLibrary(err, files));
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "UploadZalvodexLibrary", ex);
                err.SetError(ErrorCodeEnum.UploadLibrary, zipFilePath);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            return err;
        }

        public Task<ERR> UploadWysriLibrary(ERR err, string zipFilePath) => UploadZalvodexLibrary(err, zipFilePath);

        #endregion

        #region Firmware and logs

        /// <summary>
        /// Updates the firmware from the images the program carries, when the versions call for
        /// it.
        /// </summary>
        public async Task<ERR> UpdateDeviceFirmware(ERR err)
        {
            var update = FirmwareUpdateManager.FirmwareVersionManager(err, MqxVersion, _ios, DeviceProcessor, VcommVersion);
            if (err.IsAnError || !update.Item2)
            {
                return err;
            }
            _ios.MqxFirmwareFilePath = update.Item3;
            _ios.VcommFirmwareFilePath = update.Item4;
            err = await Busy(() => _ios.UpdateDeviceFirmware(err));
            if (!err.IsAnError)
            {
                await CleanSession();
            }
            return err;
        }

        /// <summary>
        /// Updates the firmware from a package zip holding the MQX (Vybrid) and VCOMM images.
        /// </summary>
        public async Task<ERR> UpdateVybridFirmwareWithPackage(ERR err, string packagePath)
        {
            if (err.IsAnError)
            {
                return err;
            }
            var package = ZippingTools.ExtractZipFileToListOfTuples(packagePath, SecurityStrings.FirmwarePackage);
            var mqx = package.FirstOrDefault(f => f.Item1.Contains("Vybrid"));
            var vcomm = package.FirstOrDefault(f => f.Item1.Contains("VCOMM"));
            if (mqx == null || vcomm == null)
            {
                err.SetError(ErrorCodeEnum.InvalidFirmware, packagePath);
                return err;
            }
            err = await Busy(() => _ios.UpdateLinuxMqxFirmware(err, mqx.Item2, vcomm.Item2));
            await CleanSession();
            return err;
        }

        public async Task<ERR> SoftwareTransfer(ERR err, bool on)
        {
            var linux = _device as Linux;
            if (!err.IsAnError && linux != null)
            {
                await Task.Run(() => { err = linux.SoftwareTransfer(on); });
            }
            return err;
        }

        /// <summary>
        /// Reads the device logs and writes them to filePath; for null, to a new file in the
        /// diagnostics folder. True when the logs could not be read.
        /// </summary>
        public async Task<bool> DownloadLogFiles(string filePath)
        {
            var err = await Busy(() => _ios.DownloadLogFiles(new ERR(false)));
            if (err.IsAnError)
            {
                return true;
            }
            if (filePath == null)
            {
                Directory.CreateDirectory(DataLocations.Load().Diagnostics);
                filePath = Path.Combine(DataLocations.Load().Diagnostics, string.Format("VCOMM_Log_File_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")));
            }
            File.WriteAllText(filePath, _ios.CombinedLogFiles.ToString().Replace("\n", "\r\n"));
            return false;
        }

        #endregion
    }
}
