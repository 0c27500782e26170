/*
 * Drives a spectrometer through a text command session. Each command method sends one
 * carriage-return-terminated command through the shared session inside Task.Run and usually stores
 * the reply in TerminalExecutionResponse. An ERR object is passed from call to call, and most
 * commands return at once if it already holds an error, so an early failure turns the rest of a
 * sequence into no-ops. InitiateAcquisition stores the acquisition settings and pushes them to the
 * device. StartAcquisition fires the measurement with a timeout derived from those stored
 * settings. DownloadSpectrum then reads the raw data, and the reference when needed, and packages
 * it into a SpectrumItem; the library, listing and firmware-upload operations are refused with an
 * InvalidFirmware error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NUnit.Framework;
using Torratra.DataTypes;
using Torratra.Instruments.Connections;
using static System.Math;
using static Torratra.DataTypes.ErrorCodeEnum;

namespace Torratra.Instruments.Devices
{
    /// <summary>
    /// Keeps the last acquisition settings in private properties so that the separate start, read
    /// and packaging steps can use them without the caller passing them again. Call
    /// InitiateAcquisition first, then StartAcquisition, then DownloadSpectrum.
    /// </summary>
    internal class Mqx : DeviceBase, IOs, IAcquisition
    {
        /// <summary>
        /// Kept in its own field as well as passed to the base, because every command in this class
        /// goes through it directly.
        /// </summary>
        private readonly IComPortSession _session;
        /// <summary>
        /// Parses numbers and substrings out of device replies, such as the next auto integration
        /// time and the calibration date.
        /// </summary>
        private readonly RxValidate _rxValidate;
        /// <summary>
        /// Fixed culture for formatting decimals in commands, so 0.5 is sent as "0.5" whatever the
        /// machine's regional settings are.
        /// </summary>
        private readonly CultureInfo _culture;

        public Mqx(IComPortSession session) : base(null, session)
        {
            _session = session;
            _rxValidate = new RxValidate();
            // Both lists start empty rather than null, so CreateSpectrumItem can Clear the
            // download list on the first acquisition.
            LastParsedData = new List<float>();
            LastDownloadedSpectraList = new List<SpectrumItem>();
            // Culture names are matched without regard to case, so "en-Us" resolves to the same
            // culture as en-US.
            _culture = new CultureInfo("en-Us");
        }

        public List<int> Laserpwrs { get; set; }

        public string LastReadReference { get; set; }
        public string AutoAcquisitionWaitTime { get; set; }
        public List<string> DisabledUserLibraryList { get; set; }
        public string SpectraDownloadFilePath { get; set; }
        public List<string> CurrentUserLibraryContents { get; set; }
        public string MqxFirmwareFilePath { get; set; }
        public string VcommFirmwareFilePath { get; set; }
        public Version MqxFirmwareVersion { get; set; }
        public Version VcommFirmwareVersion { get; set; }
        public Version KernelFirmwareVersion { get; set; }

        #region Ios unused functions for mqx

        public async Task<ERR> DownloadLogFiles(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            return err;
        }

        public StringBuilder CombinedLogFiles { get; set; }

        public async Task<ERR> EnableDisableWysriLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            await Task.Run(() =>
            {
            }
                );
            // Refuses the request for this device whatever err held before, and logs the error so
            // the caller sees why nothing happened.
            err.SetError(InvalidFirmware, "Mqx Cannot Enable/Disable Wysri Libraries");
            err.LogError();
            return err;
        }

        public async Task<ERR> GetStjLibraryVersion(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            return err;
        }

        public string StjLibraryVersion { get; set; }
        public List<string> StjLibraryList { get; set; }
        public List<string> WysriLibraryList { get; set; }
        public List<string> EnabledUserLibraryList { get; set; }

        #endregion

        /// <summary>
        /// Overwritten by most command methods with the raw reply of their command, so it only ever
        /// holds the reply to the latest command.
        /// </summary>
        public string TerminalExecutionResponse { get; set; }
        public int FirstWavenumber { get; set; }
        public string SerialNumber { get; set; }
        public int Wavelength { get; set; }
        /// <summary>
        /// Raw sample string with the device's 5 trailing characters already removed by Read;
        /// ParseIntensities turns it into numbers.
        /// </summary>
        private string LastReadData { get; set; }
        /// <summary>
        /// Shared output slot of ParseIntensities. It is read right after each parse, because the
        /// next parse replaces it.
        /// </summary>
        private List<float> LastParsedData { get; set; }
        public List<SpectrumItem> LastDownloadedSpectraList { get; set; }

        #region Private Variables

        /// <summary>
        /// These settings are recorded by InitiateAcquisition. StartAcquisition uses them to size
        /// its timeout and to choose the shutter command, and CreateSpectrumItem copies them into
        /// the spectrum.
        /// </summary>
        private bool Referencing { get; set; }
        private bool Calibrated { get; set; }
        private bool Baselined { get; set; }
        private int Averages { get; set; }
        private double IntegrationTime { get; set; }
        private bool AutoIntegration { get; set; }
        /// <summary>
        /// IntegrationTime is in seconds: StartAcquisition multiplies it by 1000 to get
        /// milliseconds, and it is replaced by the device's value when auto integration is on.
        /// </summary>
        private double MaxAutoIntegrationTime { get; set; }
        private int LaserPower { get; set; }
        /// <summary>
        /// Filled by LastCalibrationDate and converted with Convert.ToDateTime when a spectrum is
        /// built.
        /// </summary>
        private string LastCalDate { get; set; }

        #endregion

        #region Ios Functions

        public async Task<ERR> UpdateDeviceFirmware(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            return err;
        }

        #endregion

        #region Acquisition Functions

        public async Task<ERR> InitiateAcquisition(ERR err,
            int laserPower, string rasterPower,
            bool referencing, bool calibrated, bool baselined,
            bool autoIntegration, int averages, int methodNumber,
            double integrationTime, double maxAutoIntegrationTime)
        {
            // A method number other than 0 marks err as an error. The settings below are still
            // stored, but every device command after this point returns at once because err is now
            // an error.
            if (err.IsAnError) return err;
            if (methodNumber != 0)
            {
                err.SetError(ActionAborted, "MQX Cannot Execute Methods");
                err.LogError();
            }

            Referencing = referencing;
            Calibrated = calibrated;
            Baselined = baselined;
            Averages = averages;
            IntegrationTime = integrationTime;
            AutoIntegration = autoIntegration;
            LaserPower = laserPower;
            MaxAutoIntegrationTime = maxAutoIntegrationTime;


            // The interlock check runs before the laser is powered. If the reply reports UNSAFE,
            // err gets InterlocksTripped and all the later commands are skipped.
            err = await InterlockStatus(err);
            err = await LaserPowerOn(err);

            //Set the shutter now unless the reference is taken first
            if (!ReferenceFirst)
            {
                // A laser power of 0 closes the shutter instead of sending "shutter 0". Any other
                // value is sent as the shutter position.
                if (LaserPower == 0)
                    err = await ShutterClose(err);
                else
                    err = await ShutterSet(err, LaserPower);
            }

            //Set raster power to level
            switch (rasterPower)
            {
                case "On":
                    err = await RasterOn(err);
                    break;
                case "Off":
                    err = await RasterOff(err);
                    break;
            }

            //Set Referencing on or off
            if (referencing)
                err = await ReferencingOn(err);
            else
                err = await ReferencingOff(err);

            // Each toggle sends either its on command or its off command, so the device state
            // matches the arguments and does not depend on an earlier run.
            if (calibrated)
                err = await CalibrationOn(err);
            else
                err = await CalibrationOff(err);

            if (baselined)
                err = await BaseliningOn(err);
            else
                err = await BaseliningOff(err);

            if (autoIntegration)
                err = await AutoIntegrationOn(err);
            else
                err = await AutoIntegrationOff(err);

            // The averages and the integration times are sent after the auto integration toggle.
            // The calibration date is read last, so CreateSpectrumItem has it for the spectrum.
            err = await SetAverages(err, averages);
            err = await SetIntegrationTime(err, integrationTime);
            err = await SetMaxAutoIntegrationTime(err, maxAutoIntegrationTime);
            err = await LastCalibrationDate(err);

            return err;
        }

        /// <summary>
        /// Only turns the raster off. The laser power and the shutter set during the acquisition
        /// are left unchanged.
        /// </summary>
        public async Task<ERR> TerminateAcquisition(ERR err)
        {
            if (err.IsAnError) return err;
            err = await RasterOff(err);
            return err;
        }

        public async Task<ERR> StartAcquisition(ERR err, bool matching)
        {
            // Exceptions here are logged on a new ERR, so the err returned to the caller does not
            // carry them.
            try
            {
                if (err.IsAnError) return err;

                //Turn laser on
                if (LaserPower == 0)
                    err = await ShutterClose(err);
                else
                    err = await ShutterSet(err, LaserPower);

                //Start the acquisition
                await Task.Run(() =>
                {
                    // For example, 0.5 s gives 500 ms. With referencing on this doubles to 1000
                    // ms, because the device measures twice. With 4 averages the timeout becomes
                    // 1000 * 4 + 500 = 4500 ms.
                    var waitTime = (int)Ceiling(IntegrationTime * 1000);
                    if (Referencing) waitTime = waitTime * 2;

                    //Give the unit a few more ms (500) to finish up before communicating again
                    var startTimeout = (waitTime * Averages) + 500;

                    //Actually made the acquisition here. Response is "Integration time was set to 0.500 seconds.", tells you what auto integration time was activated here.
                    string response;
                    err = _session.SendCommandGetResponse(err, "start\r", out response, ResponseType.StdTerminated, 0, startTimeout);

                    //Get Next Integration Time (if auto is on)
                    if (AutoIntegration)
                    {
                        float parsedValue;
                        _rxValidate.RxParseFloat(response, 2, 6, out parsedValue);
                        IntegrationTime = parsedValue;
                    }
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> DownloadSpectrum(ERR err)
        {
            // When err already holds an error, the stale sample data is cleared so that it cannot
            // be packaged by mistake later.
            if (err.IsAnError)
            {
                LastReadData = null;
                LastParsedData = null;
                return err;
            }
            try
            {
                // Reads the sample, then the reference if referencing was on for this acquisition,
                // and only then builds the spectrum, which parses both stored strings.
                err = await Read(err);
                if (Referencing)
                    err = await ReadReference(err);
                err = await CreateSpectrumItem(err);
            }
            catch (Exception ex)
            {
                // Unlike the command methods, this logs the exception on the caller's err.
                err.LogException(ex);
            }
            return err;
        }

        #endregion

        #region MQX Commands

        public async Task<ERR> Read(ERR err)
        {
            // Same early exit as DownloadSpectrum: on an incoming error the sample and parsed data
            // are cleared and nothing is sent.
            if (err.IsAnError)
            {
                LastReadData = null;
                LastParsedData = null;
                return err;
            }
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "read\r", out response, ResponseType.StdTerminated, 0, (int)IntegrationTime * 1000);
                    // A null reply, or a reply of 5 characters or fewer, gives IncorrectResponse
                    // and leaves LastReadData as it was.
                    if ((response == null) || (response.Length <= 5))
                    {
                        err.SetError(IncorrectResponse);
                    }
                    else
                    {
                        //The device adds an extra 5 bytes to the response. To exclude this, trim the end from the last chunk
                        string rxData = response;
                        // For example, a 1029-character reply keeps 1024 characters, which
                        // ParseIntensities turns into 512 values.
                        LastReadData = rxData.Remove(rxData.Length - 5);
                    }
                }
                    );
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ReadReference(ERR err)
        {
            if (err.IsAnError)
            {
                LastReadData = null;
                LastParsedData = null;
                return err;
            }
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    // The reference is fetched with a separate command. The stored string is later
                    // parsed and subtracted in CreateSpectrumItem.
                    err = _session.SendCommandGetResponse(err, "read reference\r", out response, ResponseType.StdTerminated, 0, 0);
                    if ((response == null) || (response.Length < 5))
                    {
                        err.SetError(IncorrectResponse);
                    }
                    else
                    {
                        //The device adds an extra 5 bytes to the response. To exclude this, trim the end from the last chunk
                        string rxData = response;
                        // The result goes to the public LastReadReference, not LastReadData. It
                        // stays there after this acquisition, and CreateSpectrumItem checks it
                        // when ReferenceFirst is set.
                        LastReadReference = rxData.Remove(rxData.Length - 5);
                    }
                }
                    );
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }

        //If there is an error, the Interlocks tripped, spectrometer will not fire.
        public async Task<ERR> InterlockStatus(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    // With no session, the check returns without sending anything and err keeps
                    // its incoming state.
                    if (_session == null) return;
                    string response;
                    err = _session.SendCommandGetResponse(err, "status magsw\r", out response, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = response;
                    // The reply is only searched for "UNSAFE" when the send itself succeeded.
                    if (err.IsAnError) return;

                    //read status magsw
                    //"UNSAFE": One of the valid interlocks has opened and no laser power will be provided.
                    //"SAFETY": The interlocks are closed and the laser is ready to be turned on.
                    if (response.Contains("UNSAFE"))
                        err.SetError(InterlocksTripped);
                }
                    );
            }
            catch (Exception ex)
            {
                // Here an exception marks the caller's err as aborted, so a failed interlock check
                // stops the rest of InitiateAcquisition.
                err.SetError(ActionAborted);
                err.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> SetIntegrationTime(ERR err, double integrationTime)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    // Uses the stored en-US culture so the decimal separator is always a point;
                    // for example, 0.25 produces "int_time set 0.25\r".
                    var commandString = string.Format(_culture, "int_time set {0}\r", integrationTime);
                    string response;
                    err = _session.SendCommandGetResponse(err, commandString, out response, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> SetMaxAutoIntegrationTime(ERR err, double integrationTime)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    // Sets the upper limit on the integration time the device may pick when auto
                    // integration is on, using the same culture rule.
                    var commandString = string.Format(_culture, "int_time max {0}\r", integrationTime);
                    string response;
                    err = _session.SendCommandGetResponse(err, commandString, out response, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// This has no early return on an existing error. err is handed to the session as it is, so
        /// the outcome depends on how the session treats an errored ERR.
        /// </summary>
        public async Task<ERR> LaserPowerOff(ERR err)
        {
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "laserpwr off\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> LaserPowerOn(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    //Response is "Laser power was activated."
                    string response;
                    // This command is sent with ResponseType.StdTerminated, while the shutter,
                    // raster and toggle commands below use ResponseType.Standard.
                    err = _session.SendCommandGetResponse(err, "laserpwr on\r", out response, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ShutterSet(ERR err, int power)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    //Response is "Shutter position set.", turn on laser for acquisition for referencing
                    string response;
                    // The power integer is appended as decimal text, so 50 becomes "shutter 50\r".
                    err = _session.SendCommandGetResponse(err, "shutter " + power + "\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ShutterClose(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "shutter close\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Virtual, like RasterOff, so a derived device can change how the raster is driven.
        /// </summary>
        public virtual async Task<ERR> RasterOn(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    //Response is "Raster was set to 25.40.", turn on lens for aiming
                    string response;
                    err = _session.SendCommandGetResponse(err, "raster on\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> CalibrationOn(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "cal on\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> CalibrationOff(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "cal off\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> BaseliningOn(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "baselining on\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> BaseliningOff(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "baselining off\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> AutoIntegrationOn(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "int_time auto on\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> AutoIntegrationOff(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "int_time auto off\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> SetAverages(ERR err, int averages)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    //Response is "Average set.", set number of averages
                    string response;
                    // The count is appended as decimal text. StartAcquisition multiplies the
                    // stored Averages by the per-scan wait when it sizes its timeout.
                    err = _session.SendCommandGetResponse(err, "averages " + averages + "\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public virtual async Task<ERR> RasterOff(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    //Response is "Raster was set to off.", done, turn off raster
                    string response;
                    err = _session.SendCommandGetResponse(err, "raster off\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ReferencingOn(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    //Response is "Referencing was set to on.", start will take twice as long with reference
                    string response;
                    // This must match the Referencing property. StartAcquisition doubles its wait
                    // and DownloadSpectrum reads the reference based on that property, not on the
                    // device state.
                    err = _session.SendCommandGetResponse(err, "referencing on\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ReferencingOff(ERR err)
        {
            if (err.IsAnError) return err;
            try
            {
                await Task.Run(() =>
                {
                    string response;
                    err = _session.SendCommandGetResponse(err, "referencing off\r", out response, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> LastCalibrationDate(ERR err)
        {
            if (err.IsAnError) return err;

            try
            {
                await Task.Run(() =>
                {
                    string response;
                    // The reply is kept whole in TerminalExecutionResponse before the response
                    // variable is overwritten with the extracted substring.
                    err = _session.SendCommandGetResponse(err, "cal date\r", out response, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = response;
                    // LastCalDate is only updated when RxSubstring reports success. Otherwise the
                    // previous date stays.
                    if (_rxValidate.RxSubstring(response, 2, 5, out response, true))
                        LastCalDate = response;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        #endregion

        #region Private Functions

        //Parse integers from the received string. Note that the last 5 characters are removed in the Read function
        private async Task<ERR> ParseIntensities(ERR err, string response)
        {
            // A null or empty string sets DataIsNullOrEmpty on err, and the method returns without
            // touching LastParsedData.
            if (err.IsAnError || string.IsNullOrEmpty(response))
            {
                err.SetError(DataIsNullOrEmpty);
                return err;
            }
            var outIntensities = new List<float>();
            try
            {
                await Task.Run(() =>
                {
                    //Two bytes per UInt16 intensity value
                    var outArray = response.Length / 2;

                    for (var i = 0; i < outArray; i++)
                    {
                        // Each value is big-endian: the first character is the high byte and the
                        // second the low byte. For example, characters with codes 1 and 2 give 1 *
                        // 256 + 2 = 258.
                        var use = response[2 * i] << 8;
                        use = use + response[2 * i + 1];
                        outIntensities.Add(use);
                    }
                    //Check to see if validity of intensities
                    if (outIntensities.Count != 0 && !(Abs(outIntensities.Average()) < 0.000001)) return;

                    //If array is empty or zero, return null instead.
                    //If we return an array of zeroes it can reference a divide by zero fault elsewhere
                    outIntensities = null;
                }
                    );
            }
            catch (Exception ex)
            {
                var err2 = new ERR(false);
                err2.LogException(ex);
            }
            finally
            {
                // Runs even if parsing throws, so LastParsedData always reflects this call: a
                // list, a null, or whatever was collected before an exception.
                LastParsedData = outIntensities;
            }
            return err;
        }

        //Once the spectrum is downloaded, it is stored in a spectrumItem
        private async Task<ERR> CreateSpectrumItem(ERR err)
        {
            if (err.IsAnError) return err;

            // The spectrum counts as referenced either because referencing was on, or because
            // ReferenceFirst is set and a reference string from an earlier read is present.
            var tempItem = new SpectrumItem
            {
                AcquireDateTime = DateTime.Now,
                AutoInt = AutoIntegration,
                Averages = Averages,
                Baselined = Baselined,
                Referencing = Referencing || (ReferenceFirst && !string.IsNullOrEmpty(LastReadReference)),
                Calibrated = Calibrated,
                FirmwareVersion = MqxFirmwareVersion.ToString(),
                IntTime = IntegrationTime,
                LaserPwr = LaserPower,
                Wavelength = Wavelength,
                LastCalDateTime = Convert.ToDateTime(LastCalDate),
                LaserPwrLevel = LaserPower
            };

            tempItem.SerialNum = SerialNumber;
            //If the spectra were calibrated, scale the spectra
            tempItem.FirstWavenumber = Calibrated ? FirstWavenumber : 0;
            //parse the intensities into the spectra
            err = await ParseIntensities(err, LastReadData);
            // Must be copied right away, because the reference parse below replaces
            // LastParsedData.
            tempItem.Intensities = LastParsedData;

            if (tempItem.Referencing)
            {
                err = await ParseIntensities(err, LastReadReference);
                tempItem.RefIntensities = LastParsedData;
                //For Mqx, if reference first = true, subtract reference from spectra now
                if (ReferenceFirst)
                    for (var i = 0; i < LastParsedData.Count; i++)
                        tempItem.Intensities[i] = tempItem.Intensities[i] - tempItem.RefIntensities[i];
            }

            // The list is cleared first, so after each download it holds exactly the one newest
            // spectrum.
            LastDownloadedSpectraList.Clear();
            LastDownloadedSpectraList.Add(tempItem);
            return err;
        }

        #region non list3 functionality

        public async Task<ERR> UpdateLinuxMqxFirmware(ERR err, byte[] mqxByteArray, byte[] vcommByteArray)
        {
            await Task.Run(() =>
            {
            }
                );
            // Like the other methods in this region, this ignores its arguments and always sets
            // InvalidFirmware with its own message, then logs it.
            err.SetError(InvalidFirmware, "Mqx Cannot Update This Version of Firmware");
            err.LogError();
            return err;
        }

        public async Task<ERR> UploadAccessFile(ERR err, byte[] byteArray)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Upload Access File");
            err.LogError();
            return err;
        }

        public async Task<ERR> UploadFullStjLibrary(ERR err, byte[] byteArray, uint checkSum, int count)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Upload Stj Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> UploadStjMetaData(ERR err, byte[] byteArray, uint checkSum, int count)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Upload Stj Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> UploadStjNames(ERR err, byte[] byteArray, uint checkSum, int count)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Upload Stj Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> UploadUserLibrarySpectra(ERR err, byte[] byteArray, string libraryName, string spectraName)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Upload User Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> RenameLibrary(ERR err, string oldLibraryName, string newLibraryName)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Rename Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> DeleteLibrary(ERR err, string libraryName)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Delete Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> ListUserLibraries(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot List User Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> ListStjLibraries(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot List Stj Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> ListUserLibraryContents(ERR err, string libraryName)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot List User Component Contents");
            err.LogError();
            return err;
        }

        public async Task<ERR> ListLibraryMatches(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Match");
            err.LogError();
            return err;
        }

        public async Task<ERR> EnableDisableUserLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Enable User Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> EnableDisableStjLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Enable Stj Components");
            err.LogError();
            return err;
        }

        public async Task<ERR> ListWysriLibraries(ERR err)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot List Wysri Libraries");
            err.LogError();
            return err;
        }

        public async Task<ERR> UploadEncryptedLibrary(ERR err, IEnumerable<string> filePathList)
        {
            await Task.Run(() =>
            {
            }
                );
            err.SetError(InvalidFirmware, "Mqx Cannot Upload Encrypted Libraries");
            err.LogError();
            return err;
        }

        #endregion        

        #endregion

        #region Other non async functions
        /// <summary>
        /// Sends the same command as RasterOff, but synchronously and with a new ERR. It is
        /// therefore sent even when an earlier step has failed, and it returns only this command's
        /// result.
        /// </summary>
        public ERR RaserOff()
        {
            string response;
            return _session.SendCommandGetResponse(new ERR(false), "raster off\r", out response, ResponseType.Standard, 0, 0);
        }
        #endregion
    }
}
