using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Connections;
using Torratra.Instruments.Controller;
using MahApps.Metro.Controls;
using System.Windows;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using System.IO;
using System.Reflection;
using Torratra.DataTypes.Methods;


namespace Torratra.Instruments.Devices
{
    public class Linux : DeviceBase, IOs, IAcquisition, IFirmwareSettings
    {
        protected DeviceState DeviceState { get; set; }
        private const string _logger = "Torratra.Instruments.Devices.Linux";

        public string AutoAcquisitionWaitTime { get; set; }

        public string SpectraDownloadFilePath { get; set; }
        public List<SpectrumItem> LastDownloadedSpectraList { get; set; }
        public List<String> StjLibraryList { get; set; }
        public List<String> WysriLibraryList { get; set; }
        public List<String> RecentAcquisitionList { get; set; }
        public List<String> EnabledUserLibraryList { get; set; }
        public List<String> DisabledUserLibraryList { get; set; }
        public List<String> CurrentUserLibraryContents { get; set; }
        public String MqxFirmwareFilePath { get; set; }
        public String VcommFirmwareFilePath { get; set; }
        public Version MqxFirmwareVersion { get; set; }
        public Version VcommFirmwareVersion { get; set; }
        public Version KernelFirmwareVersion { get; set; }
        byte[] EmbeddedResource { get; set; }

        public StringBuilder CombinedLogFiles { get; set; }
        private readonly String[] pruneStrings = new String[] { "\\", "'", "\"", "`", "<", ">", "|", ";", " ", "\t", "\n", "(", ")", "[", "]", "?", "#", "$", "^", "&", "*", "=" };
        public SpecializedDevicesSettings _specializedDevicesSettings;
        private readonly int _maxFileDownloadAttempt = 5;
        protected IRxValidate _rxValidate;
        private readonly System.Globalization.CultureInfo _culture;
        private string _stjListing;
        private string _a5Version;
        public int FirstWavenumber { get; set; }
        public string SerialNumber { get; set; }
        public int Wavelength { get; set; }
        public List<int> Laserpwrs { get; set; }
        public double IntegrationTime { get; set; }
        public string StjLibraryVersion { get; set; }
        public Boolean IsDrs { get; set; }
        readonly DrsSettings _drsState;
        public Boolean UseSha1 { get; set; }
        /// <summary>
        /// Sync link over the same session.
        /// </summary>
        public NorthFork NorthFork { get; private set; }


        public Linux(UserSettings settings, IComPortSession session) : base(settings, session)
        {
            _rxValidate = new RxValidate();
            DeviceState = new DeviceState();
            _drsState = new DrsSettings();
            _culture = new System.Globalization.CultureInfo("en-Us");
            _specializedDevicesSettings = new SpecializedDevicesSettings();
            IsDrs = false;
            UseSha1 = session.UseSha1;
            NorthFork = new NorthFork(session);
            new SpectrometerController(this);
        }

        public Linux(UserSettings settings, SpecializedDevicesSettings specializedDevicesSettings, IComPortSession session) : this(settings, session)
        {
            _specializedDevicesSettings = specializedDevicesSettings;
        }
        public async Task<ERR> InterlockStatus(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = InterlockStatus();
                });
            }
            return err;
        }

        /// <summary>
        /// Configures the device for the acquisition.
        /// Doest not start the laser or flash the LED
        /// </summary>
        public async Task<ERR> InitiateAcquisition(ERR err, int laserPower, string rasterPower, Boolean referencing, Boolean calibrated, Boolean baselined, Boolean autoIntegration, int averages, int methodNumber, double integrationTime, double maxAutoIntegrationTime)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = InitiateAcquisition(laserPower, rasterPower, referencing, calibrated, baselined, autoIntegration, averages, methodNumber, integrationTime, maxAutoIntegrationTime);
                });
            }
            return err;
        }

        /// <summary>
        /// Flashes leds
        /// Starts laser
        /// Needs a initiate acquisition before this call
        /// </summary>
        public async Task<ERR> StartAcquisition(ERR err, Boolean matching)
        {
            if (err.IsAnError) return err;
            ERR localErr = new ERR();
            SpectraDownloadFilePath = String.Empty;
            // The start timeout is a 25 s base plus the integration time in milliseconds. For
            // example, IntegrationTime 2.0 gives 25000 + 2000 = 27000 ms. The later blocks add to
            // or rescale this value before it is used for the "start" command.
            int timeExtension = 25000 + (int)(IntegrationTime * 1000);
            // The "Mira M-2" model gets a further 15 s on top of the base timeout. The model name
            // must match this string exactly.
            if (String.Equals(ModelName.Response, "Mira M-2")) timeExtension += 15000;

            var startCommand = "start";

            if (_specializedDevicesSettings.DrsSettings.IsOn)
            {
                // DRS extends the timeout by IntegrationTime × 10 × NumberSamples × 2.3 ms,
                // rounded by Convert.ToInt32. For example, IntegrationTime 5 and 10 samples add 5
                // × 10 × 10 × 2.3 = 1150 ms.
                timeExtension += Convert.ToInt32((_specializedDevicesSettings.DrsSettings.IntegrationTime * 10) * _specializedDevicesSettings.DrsSettings.NumberSamples * 2.3);
            }

            if (_specializedDevicesSettings.ProfilerSettings.IsOn)
            {
                // The profiler scales only the part above the 25 s base: it removes the base,
                // doubles when ReferenceEvery is set, multiplies by Averages, then adds the base
                // back. For example, 27000 becomes 2000, then ×2 = 4000, then ×3 averages = 12000,
                // then + 25000 = 37000 ms. Averages of zero leave just the 25 s base.
                timeExtension -= 25000;
                if (_specializedDevicesSettings.ProfilerSettings.CurrentExperiment.ReferenceEvery)
                {
                    timeExtension *= 2;
                }
                timeExtension *= _specializedDevicesSettings.ProfilerSettings.CurrentExperiment.Averages;
                timeExtension += 25000;
            }

            // The library count is read here, before the background task, so the full timeout is
            // known before any hardware state changes.
            if (matching)
            {
                var z = Session.StandardInteger("lib count", QuickTimeout);
                if (!z.Error.IsAnError)
                {
                    // Matching adds (library count × 2 + whole seconds of integration) seconds.
                    // For example, 50 libraries and IntegrationTime 2.7 add (100 + 2) × 1000 =
                    // 102000 ms. The integration time is truncated, not rounded.
                    timeExtension += (((z.Response*2) + (int)IntegrationTime) * 1000);
                    // The match variant is only used when the library count was read without
                    // error. If the count fails, the whole acquisition is skipped and the count
                    // error is returned.
                    startCommand = "start match";
                }
                else
                {
                    localErr = z.Error;
                }
            }

            if (!localErr.IsAnError)
            {
                await Task.Run(() =>
                {
                    // The order is interlock check, then raster, then laser, then start. The laser
                    // is never switched on if the interlock reads unsafe or the raster command
                    // fails.
                    localErr = InterlockStatus();
                    if (!localErr.IsAnError)
                    {
                        localErr = Raster(DeviceState.Rastor);
                        if (!localErr.IsAnError)
                        {
                            // A laser power of zero means the laser is not switched on. This
                            // covers acquisitions run without illumination.
                            if (DeviceState.LaserPower > 0)
                            {
                                localErr = LaserPower(true);
                            }
                            if (!localErr.IsAnError)
                            {
                                SpectraDownloadFilePath = String.Empty;
                                // The terminated reply to "start" is the device-side path of the
                                // result file. DownloadSpectrum reads it from
                                // SpectraDownloadFilePath.
                                var response = Session.StandardTerminated(startCommand, new TimeSpan(0, 0, 0, 0, timeExtension));
                                if (!response.Error.IsAnError)
                                {
                                    SpectraDownloadFilePath = response.Response;
                                    // The laser, and raster unless Continuous, are switched off
                                    // after the start. If "start" fails, they are switched off
                                    // too and the start error is returned.
                                    localErr = TerminateAcquisition();
                                }
                                else
                                {
                                    TerminateAcquisition();
                                    localErr = response.Error;
                                }
                            }
                        }
                    }
                });
            }
            return localErr;

        }

        public virtual async Task<ERR> TerminateAcquisition(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = TerminateAcquisition();
                });
            }
            return err;
        }

        ERR TerminateAcquisition()
        {
            ERR localErr = LaserPower(false);
            // In Continuous mode the raster is left running between acquisitions. Only the laser
            // is switched off.
            if (!localErr.IsAnError && !Continuous)
            {
                localErr = Raster(false);
            }
            return localErr;
        }

        ERR InterlockStatus()
        {
            // The interlock is reported as tripped when the status reply contains "UNSAFE"
            // anywhere. Any other reply counts as closed.
            var response = Session.StandardTerminated("status magsw", QuickTimeout);
            ERR error = response.Error;
            if (!error.IsAnError)
            {
                if (response.Response.Contains("UNSAFE"))
                {
                    error.SetError(ErrorCodeEnum.InterlocksTripped);
                }
            }
            return error;
        }

        public async Task<ERR> LaserPowerOn(ERR err)
        {
            await Task.Run(() =>
            {
                err = LaserPower(true);
            });
            return err;
        }

        public virtual async Task<ERR> LaserPowerOff(ERR err)
        {
            await Task.Run(() =>
            {
                err = LaserPower(false);
            });
            return err;
        }

        ERR LaserPower(Boolean on)
        {
            return SimpleCommand(String.Format("laserpwr {0}", on ? "on" : "off"));
        }

        public ERR RaserOff()
        {
            return Raster(false);
        }

        protected ERR Raster(Boolean on)
        {
            return SimpleCommand(String.Format("raster {0}", on ? "on" : "off"));
        }

        ERR InitiateAcquisition(int laserPower, string rasterPower, Boolean referencing, Boolean calibrated, Boolean baselined, Boolean autoIntegration, int averages, int methodNumber, double integrationTime, double maxAutoIntegrationTime)
        {
            // A change in auto-integration marks the cached state dirty. Every setter below then
            // resends its value even when the cache already matches. The flag is cleared only
            // after the whole chain succeeds, so a partial failure forces a full resend next time.
            DeviceState.IsDirty |= (DeviceState.AutoIntegration == autoIntegration) ? false : true;
            // The raster is enabled only when rasterPower starts with "On" (case-sensitive) and
            // DRS is off. The value is stored here and applied later by StartAcquisition.
            DeviceState.Rastor = rasterPower.StartsWith("On") && !_specializedDevicesSettings.DrsSettings.IsOn ? true : false;
            // With DRS on and a non-zero laser power, method 2 is selected no matter what
            // methodNumber was passed.
            var err = MethodSet(_specializedDevicesSettings.DrsSettings.IsOn && laserPower > 0 ? 2 : methodNumber);
            if (!err.IsAnError)
            {
                // The DRS configuration depends on IsDrs, not on the DRS settings' IsOn. It runs
                // before the laser power and the other parameters are set.
                if (IsDrs)
                {
                    err = ConfigureDrs();
                }

                if (!err.IsAnError)
                {
                    err = LaserPowerSet(laserPower);
                    if (!err.IsAnError)
                    {
                        err = ReferencingSet(referencing);
                        if (!err.IsAnError)
                        {
                            err = CalibrationSet(calibrated);
                            if (!err.IsAnError)
                            {
                                err = BaseliningSet(baselined);
                                if (!err.IsAnError)
                                {
                                    err = AutoIntegrationSet(autoIntegration);
                                    if (!err.IsAnError)
                                    {
                                        err = IntegrationTimeSet(integrationTime);
                                        if (!err.IsAnError)
                                        {
                                            err = AveragesChange(averages);
                                            if (!err.IsAnError)
                                            {
                                                err = MaxAutoIntegrationTimeSet(maxAutoIntegrationTime);
                                            }
                                            if (!err.IsAnError)
                                            {
                                                // IntegrationTime is only updated once every setting
                                                // has been accepted. StartAcquisition uses it to
                                                // size its timeout.
                                                IntegrationTime = integrationTime;
                                                DeviceState.IsDirty = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Each setter below follows the same rule. The command is sent only when the value differs
        /// from the cached DeviceState or the state is dirty. The cache is updated only after the
        /// device accepts the value, so a rejected value is retried on the next call.
        /// </summary>
        ERR LaserPowerSet(int laserPower)
        {
            ERR err = new ERR();
            if ((DeviceState.LaserPower != laserPower) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format("laserpwr {0}", laserPower));
                if (!err.IsAnError)
                {
                    DeviceState.LaserPower = laserPower;
                }
            }
            return err;
        }

        protected async Task<ERR> MethodSet(ERR err, Int32 methodNumber)
        {
            try
            {
                err = (await BaseSendCommandGetStdTerminatedResponse(err, String.Format("method {0}", methodNumber))).Item1;
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "MethodSet", ex);
            }
            return err;
        }


        ERR MethodSet(int methodNumber)
        {
            ERR err = new ERR();
            if ((DeviceState.Method != methodNumber) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format("method {0}", methodNumber));
                if (!err.IsAnError)
                {
                    DeviceState.Method = methodNumber;
                }
            }
            return err;
        }

        ERR ReferencingSet(Boolean referencing)
        {
            ERR err = new ERR();
            if ((DeviceState.Referencing != referencing) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format("referencing {0}", referencing ? "on" : "off"));
                if (!err.IsAnError)
                {
                    DeviceState.Referencing = referencing;
                }
            }
            return err;
        }

        ERR CalibrationSet(Boolean calibrated)
        {
            ERR err = new ERR();
            if ((DeviceState.Calibrated != calibrated) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format("cal {0}", calibrated ? "on" : "off"));
                if (!err.IsAnError)
                {
                    DeviceState.Calibrated = calibrated;
                }
            }
            return err;
        }

        ERR BaseliningSet(Boolean baselining)
        {
            ERR err = new ERR();
            if ((DeviceState.Baselining != baselining) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format("baselining {0}", baselining ? "on" : "off"));
                if (!err.IsAnError)
                {
                    DeviceState.Baselining = baselining;
                }
            }
            return err;
        }

        ERR AutoIntegrationSet(Boolean autoIntegration)
        {
            ERR err = new ERR();
            if ((DeviceState.AutoIntegration != autoIntegration) || DeviceState.IsDirty)
            {
                // The double space inside the command string is sent to the device as written.
                err = SimpleCommand(String.Format("int_time auto  {0}", autoIntegration ? "on" : "off"));
                if (!err.IsAnError)
                {
                    DeviceState.AutoIntegration = autoIntegration;
                }
            }
            return err;
        }

        internal ERR AveragesChange(int averages)
        {
            ERR err = new ERR();
            if ((DeviceState.Averages != averages) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format("averages  {0}", averages));
                if (!err.IsAnError)
                {
                    DeviceState.Averages = averages;
                }
            }
            return err;
        }

        ERR IntegrationTimeSet(double integrationTime)
        {
            ERR err = new ERR();
            if ((DeviceState.IntegrationTime != integrationTime) || DeviceState.IsDirty)
            {
                // The en-US culture keeps the decimal separator as '.'. For example, 0.5 is sent
                // as "0.5" regardless of the PC's regional settings.
                err = SimpleCommand(String.Format(_culture, "int_time  {0}", integrationTime));
                if (!err.IsAnError)
                {
                    DeviceState.IntegrationTime = integrationTime;
                }
            }
            return err;
        }

        ERR MaxAutoIntegrationTimeSet(double integrationTime)
        {
            ERR err = new ERR();
            if ((DeviceState.MaxAutoIntegrationTime != integrationTime) || DeviceState.IsDirty)
            {
                err = SimpleCommand(String.Format(_culture, "int_time max {0}", integrationTime));
                if (!err.IsAnError)
                {
                    DeviceState.MaxAutoIntegrationTime = integrationTime;
                }
            }
            return err;
        }

        ERR ConfigureDrs()
        {
            ERR err = new ERR();
            // If the "drs on/off" command fails, the method returns no error and skips the rest of
            // the DRS configuration. When DRS is off, only the "drs off" command is sent.
            if (!DrsConfigure(_specializedDevicesSettings.DrsSettings.IsOn).IsAnError)
            {
                if (_specializedDevicesSettings.DrsSettings.IsOn)
                {
                    err = DrsMode(_specializedDevicesSettings.DrsSettings.IsSolidMode);
                    if (!err.IsAnError)
                    {
                        err = DrsSamples(_specializedDevicesSettings.DrsSettings.NumberSamples);
                        if (!err.IsAnError)
                        {
                            err = DrsIntegrationTime(_specializedDevicesSettings.DrsSettings.IntegrationTime);
                            if (!err.IsAnError)
                            {
                                err = DrsThreshold(_specializedDevicesSettings.DrsSettings.Threshold);
                            }
                        }
                    }
                }
            }
            return err;
        }

        ERR DrsConfigure(Boolean isOn)
        {
            return SimpleCommand(String.Format("drs {0}", isOn ? "on" : "off"));
        }

        ERR DrsSamples(Int32 number)
        {
            return SimpleCommand(String.Format("drs samples {0}", number));
        }

        ERR DrsIntegrationTime(Double time)
        {
            return SimpleCommand(String.Format("drs int_time {0}", time));
        }

        ERR DrsThreshold(Double threshold)
        {
            return SimpleCommand(String.Format("drs threshold {0}", threshold));
        }

        ERR DrsMode(Boolean isSolid)
        {
            return SimpleCommand(String.Format("drs mode {0}", isSolid ? "1" : "0"));
        }

        #region IOs

        public async Task<ERR> ListWysriLibraries(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string response = null;
                        err = Session.SendCommandGetResponse(err, "lib list wysri\r", out response, ResponseType.StdTerminated, 0, 0);
                        if (!err.IsAnError)
                        {
                            // A reply containing the character with code 21 is treated as a
                            // device-side failure of the listing.
                            if (response.Contains((char)21))
                            {
                                err.SetError(ErrorCodeEnum.IncorrectResponse);
                                SystemLogger.Fatal(_logger, "lib list wysri failed.");
                            }
                            // RxSubstring strips the reply framing before the remaining text is
                            // split into one library per line. Blank lines from CR/LF pairs are
                            // dropped.
                            if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response))
                            {
                                WysriLibraryList = response.Split(new[] { '\r', '\n' }).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                            }
                            else
                            {
                                err.SetError(ErrorCodeEnum.ListStjLibraryFailed);
                                SystemLogger.Fatal(_logger, "lib list wysri parse failed.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = "Command [lib list wysri] failed";
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> DownloadLogFiles(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    if (String.IsNullOrEmpty(DownloadLogFiles(true)))
                    {
                        err.SetError(ErrorCodeEnum.DataIsNullOrEmpty, "Could not download log files");
                    }
                });
            }
            return err;
        }

        public async Task<ERR> ListStjLibraries(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string response = null;
                        err = Session.SendCommandGetResponse(err, "lib list stj\r", out response, ResponseType.StdTerminated, 0, 0);
                        // When the first listing reply contains character 21, the command is sent
                        // once more. Only a second such reply fails the call, and in that case the
                        // list is reset to empty.
                        if (response.Contains((char)21))
                        {
                            err = Session.SendCommandGetResponse(err, "lib list stj\r", out response, ResponseType.StdTerminated, 0, 0);
                            if (response.Contains((char)21))
                            {
                                err.SetError(ErrorCodeEnum.IncorrectResponse);
                               StjLibraryList = new List<string>();
                            }
                        }
                        if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response))
                        {
                            StjLibraryList = response.Split(new[] { '\r', '\n' }).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ListStjLibraryFailed);
                            err.LogError();
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = "Command [lib list stj] failed";
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> EnableDisableStjLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            if (!err.IsAnError)
            {
                if (!IsValidLibraryName(libraryName))
                {
                    err.SetError(ErrorCodeEnum.ArgumentException, "EnableDisableStjLibrary bad argument");
                    SystemLogger.Fatal(_logger, "EnableDisableStjLibrary bad argument");
                    return err;
                }
                string command = String.Format("lib {0} stj {1}\r",enableDisable.ToString().ToLower(), libraryName);
                await Task.Run(() =>
                {
                    try
                    {
                        string _response;
                        err = Session.SendCommandGetResponse(err, command, out _response, ResponseType.StdTerminated, 0, 0);
                        // "Did not find library" triggers one resend after clearing the input
                        // buffer. Whatever the resend returns, the recorded error is logged and
                        // then cleared, so the caller sees no error for this case.
                        if (_response.Contains("Did not find library"))
                        {
                            Session.ClearBuffer();
                            err = Session.SendCommandGetResponse(err, "lib " + enableDisable.ToString().ToLower() + " stj " + libraryName + "\r", out _response, ResponseType.StdTerminated, 0, 0);
                            err.SetError(ErrorCodeEnum.IncorrectResponse);
                            err.LogError();
                            err.CleanError();
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", command);
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> EnableDisableWysriLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            if (!err.IsAnError)
            {
                if (!IsValidLibraryName(libraryName))
                {
                    err.SetError(ErrorCodeEnum.ArgumentException, "EnableDisableWysriLibrary bad argument");
                    SystemLogger.Fatal(_logger, "EnableDisableWysriLibrary bad argument");
                    return err;
                }
                string command = String.Format("lib {0} wysri {1}\r", enableDisable.ToString().ToLower(), libraryName);
                await Task.Run(() =>
                {
                    try
                    {
                        string _response=null;
                        err = Session.SendCommandGetResponse(err, "lib " + enableDisable.ToString().ToLower() + " wysri " + libraryName + "\r", out _response, ResponseType.StdTerminated, 0, 0);
                        if (_response.Contains("Did not find library"))
                        {
                            Session.ClearBuffer();
                            err = Session.SendCommandGetResponse(err, "lib " + enableDisable.ToString().ToLower() + " wysri " + libraryName + "\r", out _response, ResponseType.StdTerminated, 0, 0);
                            err.SetError(ErrorCodeEnum.IncorrectResponse);
                            err.LogError();
                            err.CleanError();
                        }
                        // "generate_crypt" is run after every wysri enable or disable so the
                        // device rebuilds its derived library state.
                        err = Session.SendCommandGetResponse(err, "generate_crypt\r", out _response, ResponseType.Standard, 0, 0);
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", command);
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> GetStjLibraryVersion(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string response;
                        err = Session.SendCommandGetResponse(err, "lib ver stj\r", out response, ResponseType.StdTerminated, 0, 0);
                        // The version is the single character at index 21 of the reply. Shorter
                        // replies leave StjLibraryVersion unchanged.
                        if (response.Length >= 22)
                        {
                            StjLibraryVersion = response.Substring(21, 1);
                        }                        
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "lib ver stj");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> ListRecentAcquisitions(ERR err)
        {
            await Task.Run(() =>
            {
                string response;
                err = Session.SendCommandGetResponse(err, "ls /torratra/userspectra/.recent\r", out response, ResponseType.StdTerminated, 0, 0);
                if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response))
                {
                    RecentAcquisitionList = response.Split(new[] { '\r', '\n' }).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                }
                else
                {
                    err.SetError(ErrorCodeEnum.ListRecentAcquisitionsFailed);
                    err.LogError();
                } 
            });
            return err;
        }

        public async Task<ERR> ListUserLibraries(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string response;
                        Session.SendCommandGetResponse(err, "ls /torratra/userspectra/enabled/\r", out response, ResponseType.StdTerminated, 0, 0);
                        if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response))
                        {
                            EnabledUserLibraryList = response.Split(new[] { '\r', '\n' }).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ListRecentAcquisitionsFailed);
                            SystemLogger.Fatal(_logger, "Could not list user libraries");
                            err.LogError();
                        }

                        Session.SendCommandGetResponse(err, "ls /torratra/userspectra/disabled/\r", out response, ResponseType.StdTerminated, 0, 0);
                        if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response))
                        {
                            DisabledUserLibraryList = response.Split(new[] { '\r', '\n' }).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ListRecentAcquisitionsFailed);
                            SystemLogger.Fatal(_logger, "Could not list Recent Acquisitions");
                            err.LogError();
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "ListUserLibraries");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }
            return err;
        }

        public async Task<ERR> ListUserLibraryContents(ERR err, string subPath)
        {
            if (!err.IsAnError && !IsValidLibraryName(subPath))
            {
                err.SetError(ErrorCodeEnum.ArgumentException, "ListUserLibraryContents bad argument");
                SystemLogger.Fatal(_logger, "ListUserLibraryContents bad argument");
                return err;
            }
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string response;
                        Session.SendCommandGetResponse(err, "ls /torratra/userspectra/" + subPath + "\r", out response, ResponseType.StdTerminated, 0, 0);
                        if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response))
                        {
                            CurrentUserLibraryContents = response.Split(new[] { '\r', '\n' }).ToList().Where(i => !string.IsNullOrEmpty(i)).ToList();
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ListRecentAcquisitionsFailed);
                            err.LogError();
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "ListUserLibraryContents");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }


        public async Task<ERR> EnableDisableUserLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            if (!err.IsAnError && !IsValidLibraryName(libraryName))
            {
                err.SetError(ErrorCodeEnum.ArgumentException, "EnableDisableUserLibrary bad argument");
                SystemLogger.Fatal(_logger, "EnableDisableUserLibrary bad argument");
                return err;
            }
            return await SimpleCommand(err, String.Format("lib {0} user {1}", enableDisable.ToString().ToLower(), libraryName));
        }

        /// <summary>
        /// A name is accepted only if it is non-empty, has no CR or NUL, and contains none of the
        /// characters in pruneStrings. Because the space is in that list, names with spaces are
        /// rejected. This check applies before any name is joined into a shell-style device
        /// command.
        /// </summary>
        private bool IsValidLibraryName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(new[] { '\r', '\0' }) < 0
                && !name.Split('/').Contains("..")
                && !pruneStrings.Any(s => name.Contains(s));
        }

        public async Task<ERR> UploadUserLibrarySpectra(ERR err, byte[] byteArray, string libraryName, string spectraName)
        {
            if (!err.IsAnError)
            {
                if (byteArray == null || string.IsNullOrEmpty(libraryName))
                {
                    err.SetError(ErrorCodeEnum.ArgumentException, "UploadUserLibrarySpectra bad argument");
                    SystemLogger.Fatal(_logger, "UploadUserLibrarySpectra bad argument");
                }
                else
                {
                    try
                    {
                        string[] _pruneStrings = new String[] { "\\", "'", "\"", "`", "<", ">", "|", ";", " ", "\t", "\n", "(", ")", "[", "]", "?", "#", "$", "^", "&", "*", "=" };
                        // In this method, forbidden characters in the library name are replaced
                        // with '_' instead of being rejected.
                        for (int ii = 0; ii < _pruneStrings.Count(); ii++)
                        {
                            libraryName = libraryName.Replace(_pruneStrings[ii], "_");
                        }

                        string cleanedLibraryName = CleanString(libraryName);
                        string cleanedSpectraName = CleanString(spectraName);

                        var filePath = "/torratra/userspectra/enabled/" + cleanedLibraryName + "/" + cleanedSpectraName + ".json";

                        err = await UploadFile(err, byteArray, filePath);
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "UploadUserLibrarySpectra");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                }
            }

            return err;
        }

        private string CleanString(string text)
        {
            // The name is round-tripped through ASCII, then every character that is not a letter
            // or digit becomes '_'. For example, "Résumé 1" becomes "R_sum__1".
            StringBuilder _tempstr = new StringBuilder(new string(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(text)).ToCharArray().Select(n => Char.IsLetterOrDigit(n) ? n : '_').ToArray()));

            foreach (string _deprecatedchar in pruneStrings)
            {
                text = text.Replace(_deprecatedchar, "_");
            }

            return _tempstr.ToString();
        }

        public async Task<ERR> DeleteLibrary(ERR err, string libraryName)
        {
            if (!err.IsAnError)
            {
                if (string.IsNullOrEmpty(libraryName))
                {
                    err.SetError(ErrorCodeEnum.ArgumentException, "DeleteLibrary bad argument");
                    SystemLogger.Fatal(_logger, "DeleteLibrary bad argument");
                }
                else
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            string response;
                            string rawCmd = "/torratra/userspectra/" + libraryName;
                            // The check runs on the full path as well as on the name, so any space
                            // rejects the delete before a command is built.
                            if (rawCmd.Contains(" ") || !IsValidLibraryName(libraryName))
                            {
                                err.SetError(ErrorCodeEnum.FilePathInvalid);
                            }
                            else
                            {
                                var command = "del " + rawCmd;
                                // Paths with fewer than five '/' characters in the command are
                                // refused unless they refer to ".recent". For example, "del
                                // /torratra/userspectra/a/b" has four slashes and is refused,
                                // while "a/b/c" gives five and is sent. This keeps the top-level
                                // user spectra folders from being deleted.
                                if (command.Count(f => f == '/') < 5 && !command.Contains(".recent"))
                                {
                                    err.SetError(ErrorCodeEnum.FilePathInvalid);
                                }
                                else
                                {
                                    // The reply to the delete is read with a 1000 value in the
                                    // last argument, and the returned error is not captured.
                                    Session.SendCommandGetResponse(err, command + "\r", out response, ResponseType.StdTerminated, 0, 1000);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string _errorMessage = String.Format("Command [{0}] failed", "DeleteLibrary");
                            err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                            SystemLogger.Exception(_logger, _errorMessage, ex);
                        }
                    });
                }
            }

            return err;
        }

        public async Task<ERR> ListStjDirectory(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string response;
                        err = Session.SendCommandGetResponse(err, "ls /torratra/stjapan/\r", out response, ResponseType.StdTerminated, 0, 0);
                        _stjListing = response;
                        if (err.IsAnError)
                        {
                            err.SetError(ErrorCodeEnum.LisStjDirectory);
                            err.LogError();
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "ListStjDirectory");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> ClearStjDirectoryKeepAccessFile(ERR err)
        {
            if (!err.IsAnError)
            {
                try
                {
                    // Each delete is passed the previous error. A failure part way through
                    // therefore carries that error through the remaining deletes. The access file
                    // is never in this list.
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/stjapan/RAMFULL.srd")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/stjapan/RAMFULL.srt")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/stjapan/RAMFULL.srx")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/stjapan/activeIndices")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/stjapan/stj_library_names.txt")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/stjapan/userEnableBits")).Item1;
                }
                catch (Exception ex)
                {
                    string _errorMessage = String.Format("Command [{0}] failed", "ListStjDirectory");
                    err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                    SystemLogger.Exception(_logger, _errorMessage, ex);
                }
            }
            return err;
        }

        public ERR ClearStjDirectoryKeepAccessFile()
        {
            ERR err = new ERR();
            try
            {
                // Only the result of the last delete is returned. Failures of the earlier deletes
                // are not reported.
                Session.StandardTerminated("del /torratra/stjapan/RAMFULL.srd", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/stjapan/RAMFULL.srt", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/stjapan/RAMFULL.srx", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/stjapan/activeIndices", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/stjapan/stj_library_names.txt", new TimeSpan(0, 0, 30));
                err = Session.StandardTerminated("del /torratra/stjapan/userEnableBits", new TimeSpan(0, 0, 30)).Error;
            }
            catch (Exception ex)
            {
                string _errorMessage = String.Format("Command [{0}] failed", "ClearStjDirectoryKeepAccessFile");
                err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                SystemLogger.Exception(_logger, _errorMessage, ex);
            }
            return err;
        }

        public async Task<ERR> ClearWysriDirectoryKeepAccessFile(ERR err)
        {
            if (!err.IsAnError)
            {
                try
                {
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/wysri/RAMFULL.srd")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/wysri/RAMFULL.srt")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/wysri/RAMFULL.srx")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/wysri/activeIndices")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/wysri/stj_library_names.txt")).Item1;
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "del /torratra/wysri/userEnableBits")).Item1;
                }
                catch (Exception ex)
                {
                    string _errorMessage = String.Format("Command [{0}] failed", "ListStjDirectory");
                    err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                    SystemLogger.Exception(_logger, _errorMessage, ex);
                }
            }
            return err;
        }

        public ERR ClearWysriDirectoryKeepAccessFile()
        {
            ERR err = new ERR();
            try
            {
                Session.StandardTerminated("del /torratra/wysri/RAMFULL.srd", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/wysri/RAMFULL.srt", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/wysri/RAMFULL.srx", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/wysri/activeIndices", new TimeSpan(0, 0, 30));
                Session.StandardTerminated("del /torratra/wysri/stj_library_names.txt", new TimeSpan(0, 0, 30));
                err = Session.StandardTerminated("del /torratra/wysri/userEnableBits", new TimeSpan(0, 0, 30)).Error;
            }
            catch (Exception ex)
            {
                string _errorMessage = String.Format("Command [{0}] failed", "ClearWysriDirectoryKeepAccessFile");
                err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                SystemLogger.Exception(_logger, _errorMessage, ex);
            }
            return err;
        }

        public async Task<ERR> A5Version(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        err = SimpleCommand("a5version");
                        if (err.IsAnError)
                        {
                            err.SetError(ErrorCodeEnum.A5VersionError);
                            err.LogError();
                        }
                        else
                        {
                            // The version text comes from TerminalExecutionResponse, which the
                            // "a5version" command has just filled.
                            _a5Version = TerminalExecutionResponse;
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "a5version");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });
            }

            return err;
        }

        public async Task<ERR> DownloadSpectrum(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = DownloadSpectrum(0);
                    // The path is cleared after every download attempt, successful or not, so the
                    // same result file is not downloaded twice.
                    SpectraDownloadFilePath = null;
                });
            }
            return err;
        }

        async Task<ERR> UploadFile(ERR err, byte[] byteArray, String filePath)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = UploadFile(byteArray, filePath);
                });
            }
            return err;
        }

        public async Task<ERR> UploadAccessFile(ERR err, byte[] byteArray)
        {
            if (!err.IsAnError)
            {
                if (byteArray == null)
                {
                    err.SetError(ErrorCodeEnum.ArgumentException, "Bad Argument UploadAccessFile");
                    SystemLogger.Fatal(_logger, "Bad Arguements UploadAccessFile");
                }
                else
                {
                    try
                    {
                        string filePath = null;
                        string response = string.Empty;

                        // The second byte of the file selects which library tree receives the
                        // access file. Any other value returns without uploading. A file shorter
                        // than two bytes throws, and the catch block turns this into
                        // SendCommandFailed.
                        switch (byteArray[1])
                        {
                            case 0xA0:
                                {
                                    await Task.Run(() =>
                                    {
                                        // The index and enable-bit files for that tree are deleted
                                        // before the new access file arrives, so they are rebuilt
                                        // from it by "generate_crypt".
                                        err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/activeIndices\r", out response, ResponseType.Standard, 0, 0);
                                        err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/userEnableBits\r", out response, ResponseType.Standard, 0, 0);
                                        err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/RAMFULL.srx\r", out response, ResponseType.StdTerminated, 0, 0);
                                    });

                                    filePath = "/torratra/stjapan/access_file.acc";
                                    break;
                                }

                            case 0xB0:
                                {
                                    await Task.Run(() =>
                                    {
                                        err = Session.SendCommandGetResponse(err, "del /torratra/wysri/activeIndices\r", out response, ResponseType.Standard, 0, 0);
                                        err = Session.SendCommandGetResponse(err, "del /torratra/wysri/userEnableBits\r", out response, ResponseType.Standard, 0, 0);
                                        err = Session.SendCommandGetResponse(err, "del /torratra/wysri/RAMFULL.srx\r", out response, ResponseType.StdTerminated, 0, 0);
                                    });

                                    filePath = "/torratra/wysri/access_file.acc";
                                    break;
                                }
                        }

                        if (filePath == null)
                        {
                            return err;
                        }

                        err = await UploadFile(err, byteArray, filePath);

                        await Task.Run(() =>
                        {
                            // "generate_crypt" is given 10000 as its last argument because it
                            // processes the new access file.
                            err = Session.SendCommandGetResponse(err, "generate_crypt\r", out response, ResponseType.StdTerminated, 0, 10000);
                        });

                        // Character 21 in the generate_crypt reply marks the uploaded access file
                        // as rejected. The message is kept for the dialog before the reply is
                        // overwritten.
                        if (response.Contains((char)21))
                        {
                            string errorMessage = response;

                            await Task.Run(() =>
                            {
                                // "restore" puts back the previous access file at the same path.
                                err = Session.SendCommandGetResponse(err, "restore " + filePath + "\r", out response, ResponseType.StdTerminated, 0, 0);
                            });

                            if (!response.Contains((char)21))
                            {
                                var mySettings = new MetroDialogSettings()
                                { AnimateShow = true };

                                // The dialog needs the WPF main window to be a MetroWindow and is
                                // awaited on the caller's context. This method therefore has to be
                                // called from the UI thread.
                                await ((MetroWindow)Application.Current.MainWindow).ShowMessageAsync("Access File Upload Failed", "Error Message: " + errorMessage + "\nIf available, the previous access file was restored.", MessageDialogStyle.Affirmative, mySettings);

                                await Task.Run(() =>
                                {
                                    err = Session.SendCommandGetResponse(err, "generate_crypt\r", out response, ResponseType.StdTerminated, 0, 10000);
                                });
                            }
                            else
                            {
                                // The rejected access file of this tree is deleted in this branch.
                                switch (byteArray[1])
                                {
                                    case 0xA0:
                                        {
                                            await Task.Run(() =>
                                            {
                                                err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/access_file.acc\r", out response, ResponseType.StdTerminated, 0, 0);
                                            });

                                            break;
                                        }
                                    case 0xB0:
                                        {
                                            await Task.Run(() =>
                                            {
                                                err = Session.SendCommandGetResponse(err, "del /torratra/wysri/access_file.acc\r", out response, ResponseType.StdTerminated, 0, 0);
                                            });

                                            break;
                                        }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "UploadFile");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                }
            }

            return err;
        }

        public ERR UploadAccessFile(byte[] byteArray)
        {
            ERR err = new ERR();
            if (byteArray == null)
            {
                err.SetError(ErrorCodeEnum.ArgumentException, "Bad Argument UploadAccessFile");
                SystemLogger.Fatal(_logger, "Bad Arguements UploadAccessFile");
            }
            else
            {
                try
                {
                    string filePath = null;
                    string response = string.Empty;

                    // The second byte chooses the tree exactly as in the async overload. Unknown
                    // values return without uploading.
                    switch (byteArray[1])
                    {
                        case 0xA0:
                            {
                                err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/activeIndices\r", out response, ResponseType.Standard, 0, 0);
                                err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/userEnableBits\r", out response, ResponseType.Standard, 0, 0);
                                err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/RAMFULL.srx\r", out response, ResponseType.StdTerminated, 0, 0);

                                filePath = "/torratra/stjapan/access_file.acc";
                                break;
                            }

                        case 0xB0:
                            {
                                err = Session.SendCommandGetResponse(err, "del /torratra/wysri/activeIndices\r", out response, ResponseType.Standard, 0, 0);
                                err = Session.SendCommandGetResponse(err, "del /torratra/wysri/userEnableBits\r", out response, ResponseType.Standard, 0, 0);
                                err = Session.SendCommandGetResponse(err, "del /torratra/wysri/RAMFULL.srx\r", out response, ResponseType.StdTerminated, 0, 0);

                                filePath = "/torratra/wysri/access_file.acc";
                                break;
                            }
                    }

                    if (filePath == null)
                    {
                        return err;
                    }

                    err = UploadFile(byteArray, filePath);

                    err = Session.SendCommandGetResponse(err, "generate_crypt\r", out response, ResponseType.StdTerminated, 0, 10000);

                    if (response.Contains((char)21))
                    {
                        // Here the restore is attempted when generate_crypt reports character 21.
                        // If the restore also reports character 21, the access file at this tree's
                        // own path is deleted.
                        err = Session.SendCommandGetResponse(err, "restore " + filePath + "\r", out response, ResponseType.StdTerminated, 0, 0);

                        if (response.Contains((char)21))
                        {
                            switch (byteArray[1])
                            {
                                case 0xA0:
                                    {
                                        err = Session.SendCommandGetResponse(err, "del /torratra/stjapan/access_file.acc\r", out response, ResponseType.StdTerminated, 0, 0);
                                        break;
                                    }
                                case 0xB0:
                                    {
                                        err = Session.SendCommandGetResponse(err, "del /torratra/wysri/access_file.acc\r", out response, ResponseType.StdTerminated, 0, 0);
                                        break;
                                    }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string _errorMessage = String.Format("Command [{0}] failed", "UploadFile");
                    err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                    SystemLogger.Exception(_logger, _errorMessage, ex);
                }
            }
            return err;
        }

        public async Task<ERR> UploadEncryptedLibrary(ERR err, IEnumerable<string> filePathList)
        {
            if (!err.IsAnError)
            {
                int location = 0;
                try
                {
                    // Encrypted library uploads are refused outright on VComm firmware below 0.35.
                    if (VcommFirmwareVersion < new Version(0, 35))
                    {
                        err.SetError(ErrorCodeEnum.InvalidFirmware);
                        return err;
                    }

                    Boolean directoryDeleted = false;

                    foreach (var filePath in filePathList)
                    {
                        byte[] byteArray = DataTools.ExtractBytesFromFile(filePath);
                        var extension = Path.GetExtension(filePath);
                        string filepath = String.Empty;
                        switch (extension)
                        {
                            case ".srd":
                                // A file whose first byte is 3 needs MQX firmware 2.20 or later.
                                // The upload stops before anything on the device is deleted.
                                if (byteArray[0] == 3 && MqxFirmwareVersion < new Version(2, 20))
                                {
                                    SystemLogger.Warn(_logger, "UploadEncryptedLibrary_.srd");
                                    err.SetError(ErrorCodeEnum.InvalidFirmware);
                                    return err;
                                }
                                // The second byte chooses the tree and the target file name. The
                                // location set here is remembered for later files in the list.
                                switch(byteArray[1])
                                {
                                    case 0xA1:
                                        location = 1;
                                        filepath = "/torratra/stjapan/RAMFULL.srd";
                                        break;
                                    case 0xB1:
                                        location = 2;
                                        filepath = "/torratra/wysri/torratra_library.srd";
                                        break;
                                }

                                break;
                            case ".srt":
                                if (byteArray[0] == 3 && MqxFirmwareVersion < new Version(2, 20))
                                {
                                    SystemLogger.Warn(_logger, "UploadEncryptedLibrary_.srt");
                                    err.SetError(ErrorCodeEnum.InvalidFirmware);
                                    return err;
                                }
                                switch (byteArray[1])
                                {
                                    case 0xA2:
                                        location = 1;
                                        filepath = "/torratra/stjapan/RAMFULL.srt";
                                        break;
                                    case 0xB2:
                                        location = 2;
                                        filepath = "/torratra/wysri/torratra_library.srt";
                                        break;
                                }

                                break;
                            case ".txt":
                                // A names file has no header, so its destination comes from the
                                // location set by an earlier .srd or .srt file in the list. A .txt
                                // that comes first fails with InvalidInputData. The order of
                                // filePathList therefore matters.
                                switch (location)
                                {
                                    case 0:
                                        SystemLogger.Warn(_logger, "UploadEncryptedLibrary_.txt");
                                        err.SetError(ErrorCodeEnum.InvalidInputData);
                                        return err;

                                    case 1:
                                        filepath = "/torratra/stjapan/stj_library_names.txt";
                                        break;

                                    case 2:
                                        filepath = "/torratra/wysri/wysri_library_names.txt";
                                        break;
                                }
                                break;
                        }

                        // The target tree is cleared only once, just before the first upload into
                        // it. The access file is kept. Files of the other tree later in the same
                        // list do not trigger a second clear.
                        if (!directoryDeleted && location == 1)
                        {
                            err = await ClearStjDirectoryKeepAccessFile(err);
                            directoryDeleted = true;
                        }
                        else if (!directoryDeleted && location == 2)
                        {
                            err = await ClearWysriDirectoryKeepAccessFile(err);
                            directoryDeleted = true;
                        }

                        // A file with an unrecognised extension or second byte is uploaded to an
                        // empty path.
                        err = await UploadFile(err, byteArray, filepath);
                    }

                    // "generate_crypt" runs once after all files are uploaded, with 10000 as its
                    // last argument.
                    err = (await BaseSendCommandGetStdTerminatedResponse(err, "generate_crypt", 10000)).Item1;
                }
                catch (Exception ex)
                {
                    string _errorMessage = String.Format("Command [{0}] failed", "UploadEncryptedLibrary");
                    err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                    SystemLogger.Exception(_logger, _errorMessage, ex);
                }
            }
            return err;
        }

        public ERR UploadEncryptedLibrary(IEnumerable<string> filePathList)
        {
            ERR err = new ERR();

            int location = 0;
            try
            {
                if (VcommFirmwareVersion < new Version(0, 35))
                {
                    err.SetError(ErrorCodeEnum.InvalidFirmware);
                    return err;
                }

                Boolean directoryDeleted = false;

                foreach (var filePath in filePathList)
                {
                    byte[] byteArray = DataTools.ExtractBytesFromFile(filePath);
                    var extension = Path.GetExtension(filePath);
                    string filepath = String.Empty;
                    switch (extension)
                    {
                        case ".srd":
                            if (byteArray[0] == 3 && MqxFirmwareVersion < new Version(2, 20))
                            {
                                SystemLogger.Warn(_logger, "UploadEncryptedLibrary_.srd");
                                err.SetError(ErrorCodeEnum.InvalidFirmware);
                                return err;
                            }
                            switch (byteArray[1])
                            {
                                case 0xA1:
                                    location = 1;
                                    filepath = "/torratra/stjapan/RAMFULL.srd";
                                    break;
                                case 0xB1:
                                    location = 2;
                                    filepath = "/torratra/wysri/torratra_library.srd";
                                    break;
                            }

                            break;
                        case ".srt":
                            if (byteArray[0] == 3 && MqxFirmwareVersion < new Version(2, 20))
                            {
                                SystemLogger.Warn(_logger, "UploadEncryptedLibrary_.srt");
                                err.SetError(ErrorCodeEnum.InvalidFirmware);
                                return err;
                            }
                            switch (byteArray[1])
                            {
                                case 0xA2:
                                    location = 1;
                                    filepath = "/torratra/stjapan/RAMFULL.srt";
                                    break;
                                case 0xB2:
                                    location = 2;
                                    filepath = "/torratra/wysri/torratra_library.srt";
                                    break;
                            }

                            break;
                        case ".txt":
                            switch (location)
                            {
                                case 0:
                                    SystemLogger.Warn(_logger, "UploadEncryptedLibrary_.txt");
                                    err.SetError(ErrorCodeEnum.InvalidInputData);
                                    return err;

                                case 1:
                                    filepath = "/torratra/stjapan/stj_library_names.txt";
                                    break;

                                case 2:
                                    filepath = "/torratra/wysri/wysri_library_names.txt";
                                    break;
                            }
                            break;
                    }

                    if (!directoryDeleted && location == 1)
                    {
                        err = ClearStjDirectoryKeepAccessFile();
                        directoryDeleted = true;
                    }
                    else if (!directoryDeleted && location == 2)
                    {
                        err = ClearWysriDirectoryKeepAccessFile();
                        directoryDeleted = true;
                    }

                    if (!err.IsAnError)
                    {
                        err = UploadFile(byteArray, filepath);
                    }
                }

                if (!err.IsAnError)
                {
                    err = Session.StandardTerminated("generate_crypt", new TimeSpan(0, 0, 30)).Error;
                }
            }
            catch (Exception ex)
            {
                string _errorMessage = String.Format("Command [{0}] failed", "UploadEncryptedLibrary");
                err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                SystemLogger.Exception(_logger, _errorMessage, ex);
            }
            return err;
        }

        async Task<ERR> RebootDevice(ERR err)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = RebootDevice();
                });
            }
            return err;
        }

        public async Task<ERR> UpdateLinuxMqxFirmware(ERR err, byte[] mqxByteArray, byte[] vcommByteArray)
        {
            if (!err.IsAnError)
            {
                try
                {
                    // MQX firmware is written before VComm firmware, with a pause of 500 ms after
                    // each, then the device is rebooted. The reboot is skipped if either upload
                    // failed.
                    err = await UploadFile(err, mqxByteArray, "/media/mmcblk0p1/TorraTra_Vybrid.bin");
                    System.Threading.Thread.Sleep(500);
                    err = await UploadFile(err, vcommByteArray, "/media/mmcblk0p1/VCOMM_ProcessorCPP");
                    System.Threading.Thread.Sleep(500);
                    err = await RebootDevice(err);
                }
                catch (Exception ex)
                {
                    string _errorMessage = String.Format("Command [{0}] failed", "UpdateLinuxMqxFirmware");
                    err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                    SystemLogger.Exception(_logger, _errorMessage, ex);
                }
            }
            return err;
        }

        public async Task<ERR> UpdateDeviceFirmware(ERR err)
        {
            if (!err.IsAnError)
            {
                try
                {
                    // Each embedded resource is loaded into EmbeddedResource and uploaded
                    // immediately. The two loads share that one buffer, so this order must be
                    // kept. An empty path empties the buffer and stops the update before the
                    // reboot.
                    err = await EmbeddedResourceToByteArray(err, MqxFirmwareFilePath);
                    err = await UploadFile(err, EmbeddedResource, "/media/mmcblk0p1/TorraTra_Vybrid.bin");

                    err = await EmbeddedResourceToByteArray(err, VcommFirmwareFilePath);
                    err = await UploadFile(err, EmbeddedResource, "/media/mmcblk0p1/VCOMM_ProcessorCPP");

                    err = await RebootDevice(err);
                }
                catch (Exception ex)
                {
                    string _errorMessage = String.Format("Command [{0}] failed", "UpdateDeviceFirmware");
                    err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                    SystemLogger.Exception(_logger, _errorMessage, ex);
                }
            }
            return err;
        }

        public ERR UploadLinuxPackage(byte[] data, String packageName)
        {
            ERR err = new ERR();
            try
            {
                string _filePath = String.Format("/torratra/depot/{0}", packageName);
                err = UploadFile(data, _filePath);
            }
            catch (Exception ex)
            {
                string _errorMessage = String.Format("Command [{0}] failed", "Upload Linux Package");
                err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                SystemLogger.Exception(_logger, _errorMessage, ex);
            }
            return err;
        }

        private async Task<ERR> EmbeddedResourceToByteArray(ERR err, string resourcePath)
        {
            if (err.IsAnError)
            {
                return err;
            }
            if (string.IsNullOrEmpty(resourcePath))
            {
                EmbeddedResource = null;
                err.SetError(ErrorCodeEnum.InvalidData);
                return err;
            }

            try
            {
                await Task.Run(() =>
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                    {
                        if (stream == null)
                        {
                            EmbeddedResource = null;
                            err.SetError(ErrorCodeEnum.InvalidData);
                        }
                        else
                        {
                            using (var r = new BinaryReader(stream))
                            {
                                // The stream length is cast to Int32, so resources of 2 GB or more
                                // cannot be read.
                                int fileLength = (Int32)r.BaseStream.Length;

                                byte[] retval = new byte[fileLength];

                                r.ReadBytes(fileLength).CopyTo(retval, 0);

                                EmbeddedResource = retval;
                            }
                        }
                        return err;
                    }
                });
            }

            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> RenameLibrary(ERR err, string oldLibraryName, string newLibraryName)
        {
            if (!err.IsAnError)
            {

                await Task.Run(() =>
                {
                    try
                    {
                        string response;
                        if (oldLibraryName == null || newLibraryName == null || !IsValidLibraryName(oldLibraryName.TrimEnd()) || !IsValidLibraryName(newLibraryName.TrimEnd()))
                        {
                            err.SetError(ErrorCodeEnum.ArgumentException, "RenameLibrary bad argument");
                            SystemLogger.Fatal(_logger, "RenameLibrary bad argument");
                            return;
                        }
                        err = Session.SendCommandGetResponse(err, "lib rename " + oldLibraryName.TrimEnd() + " " + newLibraryName.TrimEnd() + "\r", out response, ResponseType.Standard, 0, 1000);
                        // The rename succeeds when RxSubstring validates the reply. The false
                        // argument changes how the reply is checked compared with the listing
                        // calls.
                        if (!err.IsAnError && _rxValidate.RxSubstring(response, 0, 5, out response, false))
                        {
                            return;
                        }

                        err.SetError(ErrorCodeEnum.RenameFailed);
                        err.LogError();

                    }
                    catch (Exception ex)
                    {
                        string _errorMessage = String.Format("Command [{0}] failed", "RenameLibrary");
                        err.SetError(ErrorCodeEnum.SendCommandFailed, _errorMessage);
                        SystemLogger.Exception(_logger, _errorMessage, ex);
                    }
                });

            }
            return err;
        }

        #endregion

        #region Unimplemented

        ERR UploadFullStjLibrary(ERR err, byte[] byteArray, UInt32 checkSum, Int32 count)
        {
            string command = "upload /media/mmcblk0p1/RAMFULL.srd " + count + "\r";
            return err;
        }

        ERR UploadStjMetaData(ERR err, byte[] byteArray, UInt32 checkSum, Int32 count)
        {
            String command = "upload /media/mmcblk0p1/RAMFULL.srt " + count + "\r";
            return err;
        }

        ERR UploadStjNames(ERR err, byte[] byteArray, UInt32 checkSum, Int32 count)
        {
            String command = "upload /media/mmcblk0p1/stj_library_names.txt " + count + "\r";
            return err;
        }
        #endregion

        public async Task<Tuple<ERR, string>> EepromUpdate(ERR err, string arg)
        {
            // The incoming argument is returned unchanged. No command is sent.
            Tuple<ERR, string> retval = Tuple.Create(err, arg);
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {

                });
            }
            return retval;
        }

        public async Task<Tuple<ERR, string>> DeviceModel(ERR err, string arg)
        {
            Tuple<ERR, string> retval = Tuple.Create(err, arg);
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    err = SimpleCommand("software model");
                    if (!err.IsAnError)
                    {
                        // The model text is returned only on success. On failure the original
                        // argument and the incoming error are returned.
                        retval = Tuple.Create(err, TerminalExecutionResponse);
                    }
                });
            }
            return retval;
        }

        #region Linux Commands
        public String Response { get; set; }

        public ERR SoftwareTransfer(Boolean onOff = false)
        {
            ERR err = new ERR();
            try
            {
                String param = onOff ? "on" : "off";
                err = SimpleCommand(String.Format("software transfer {0}", param));
            }
            catch (Exception)
            {
                err.SetError(ErrorCodeEnum.SendCommandFailed, "Could not set software transfer mode");
            }

            return err;
        }
        public ERR RebootDevice()
        {
            String response;
            return Session.SendCommandGetResponse(new ERR(), "reboot\r", out response, ResponseType.StdTerminated, 0, 0);
        }
        public ERR UpdateMqxFirmware(Byte[] data)
        {
            ERR err = new ERR();
            try
            {
                err = UploadFile(data, "/media/mmcblk0p1/TorraTra_Vybrid.bin");
            }
            catch (Exception ex)
            {
                err.SetError(ErrorCodeEnum.InvalidFirmware, "Failed to download MQX firmware");
                SystemLogger.Exception(_logger, "UpdateMqxFirmware", ex);
            }
            return err;
        }
        public ERR UpdateVCommFirmware(Byte[] data)
        {
            ERR err = new ERR();
            try
            {
                err = UploadFile(data, "/media/mmcblk0p1/VCOMM_ProcessorCPP");
            }
            catch (Exception ex)
            {
                err.SetError(ErrorCodeEnum.InvalidFirmware, "Failed to download VComm firmware");
                SystemLogger.Exception(_logger, "UpdateVCommFirmware", ex);
            }
            return err;
        }

        #endregion


        #region UploadDownload

        internal ERR UploadFile(byte[] byteArray, String filePath)
        {
            // The upload sequence is transfer mode on, then the upload header with the path and
            // byte count, then the raw bytes, then transfer mode off. Any failure stops the
            // sequence, and transfer mode stays on in that case.
            var response = Session.StandardTerminated("software transfer on", QuickTimeout);
            if (!response.Error.IsAnError)
            {
                // UseSha1 selects the "uploadsha1" variant, which comes from the session. Download
                // uses the matching "downloadsha1".
                response = Session.StandardTerminated(String.Format("{0} {1} {2}",UseSha1 ? "uploadsha1" : "upload", filePath, byteArray.Count()), QuickTimeout);
                if (!response.Error.IsAnError)
                {
                    response = Session.SendBytes(byteArray);
                    if (!response.Error.IsAnError)
                    {
                        response = Session.StandardTerminated("software transfer off", QuickTimeout);
                    }
                }
            }
            if (response.Error.IsAnError)
            {
                SystemLogger.Fatal(_logger, String.Format("Could not upload file [{0}]", filePath));
            }
            return response.Error;
        }

        public ERR DownloadSpectrum(int attempt)
        {
            ERR err = new ERR();
            // Attempts are counted from 0, so a file is tried at most six times before
            // TooManyRetrys is returned.
            if (attempt > _maxFileDownloadAttempt)
            {
                string _errorMessage = String.Format("Too many download attempts [{0}]", SpectraDownloadFilePath);
                err.SetError(ErrorCodeEnum.TooManyRetrys, _errorMessage);
                SystemLogger.Fatal(_logger, _errorMessage);
            }
            else
            {
                var downloadResponse = DownloadFile(SpectraDownloadFilePath, 0);
                err = downloadResponse.Error;
                if (!downloadResponse.Error.IsAnError)
                {
                    var t = Encoding.UTF8.GetString(downloadResponse.Data);
                    LastDownloadedSpectraList = ParseSpectrum(downloadResponse);
                    // An empty parse result, including a JSON parse failure, triggers a full
                    // re-download of the same file.
                    if (!LastDownloadedSpectraList.Any())
                    {
                        SystemLogger.Fatal(_logger,"Failed to parse spectrum");
                        attempt++;
                        err = DownloadSpectrum(attempt);
                    }
                }
            }
            return err;
        }

        public DataResponse DownloadFile(string fileName, int attempt)
        {
            var returnValue = new DataResponse(new ERR(), String.Empty);
            if (attempt > _maxFileDownloadAttempt)
            {
                string _errorMessage = String.Format("Too many download attempts [{0}]", fileName);
                returnValue.Error.SetError(ErrorCodeEnum.TooManyRetrys, _errorMessage);
                SystemLogger.Fatal(_logger, _errorMessage);
            }
            else
            {
                // The device first replies with the byte count. SendAck then acknowledges it and
                // reads that many bytes within SpectrumDownloadTimeSpan.
                var intResponse = Session.StandardInteger(String.Format("{0} {1}", UseSha1 ? "downloadsha1" : "download",  fileName), QuickTimeout);

                if (!intResponse.Error.IsAnError)
                {
                    returnValue = Session.SendAck(intResponse.Response, SpectrumDownloadTimeSpan);
                    if (returnValue.Error.IsAnError)
                    {
                        // Only InvalidData and CheckSumError are retried. Timeouts and other
                        // errors return at once with empty data.
                        if (returnValue.Error.ErrorCode == ErrorCodeEnum.InvalidData || returnValue.Error.ErrorCode == ErrorCodeEnum.CheckSumError)
                        {
                            attempt++;
                            returnValue = DownloadFile(fileName, attempt);
                        }
                        else
                        {
                            returnValue = new DataResponse(returnValue.Error, String.Empty);
                        }
                    }
                }
                else
                {
                    returnValue = new DataResponse(intResponse.Error, String.Empty);
                }
            }
            return returnValue;
        }

        public String DownloadLogFiles(Boolean all)
        {
            var logFileList = new List<string>
            {
                "/torratra/VCOMM_ProcessorCPP.log",
                "/torratra/VCOMM_ProcessorCPP.log.1",
                "/torratra/VCOMM_ProcessorCPP.log.2",
                "/torratra/VCOMM_ProcessorCPP.log.3"
            };

            CombinedLogFiles = new StringBuilder();

            // With all set to false, only the current log file is fetched. Otherwise the current
            // file and its three rotations are fetched in order. Files that fail are skipped, and
            // no error is reported.
            var maxFile = all ? logFileList.Count : 1;
            for (var ii = 0; ii < maxFile; ii++)
            {
                var file = DownloadFile(logFileList[ii], 0);
                if (!file.Error.IsAnError)
                {
                    CombinedLogFiles.Append(Encoding.UTF8.GetString(file.Data));
                    CombinedLogFiles.AppendLine(String.Format("----- end [{0}] -----------", ii));
                }
            }
            // Device logs use LF line endings. They are converted to CRLF for display and saving
            // on Windows.
            return CombinedLogFiles.ToString().Replace("\n", "\r\n");
        }

        List<SpectrumItem> ParseSpectrum(DataResponse data)
        {
            List<SpectrumItem> retval;
            try
            {
                var response = Encoding.UTF8.GetString(data.Data);
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new SpectrumItemContractResolver(),
                    Formatting = Formatting.Indented,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                };

                retval = JsonConvert.DeserializeObject<List<SpectrumItem>>(response, settings);

                // When "LaserPwrLevel" appears nowhere in the reply, -1 marks the first spectrum's
                // power as unknown. An empty list throws here and falls into the catch block.
                if (!response.Contains("LaserPwrLevel"))
                {
                    retval[0].LaserPwrLevel = -1;
                }

                foreach (var spectrum in retval)
                {
                    foreach (var correlation in spectrum.Correlations)
                    {
                        // Each correlation links back to its spectrum, so a correlation can be
                        // used on its own.
                        correlation.Parent = spectrum;
                    }
                } 
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "ParseSpectrum", ex);

                // After a parse failure the serial buffer is cleared, so leftover bytes do not
                // corrupt the next reply.
                Session.ClearBuffer();
                retval = new List<SpectrumItem>();
            }
            return retval;
        }
        #endregion
    }
}
