using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torratra.DataTypes;
using Torratra.Instruments.Connections;

namespace Torratra.Instruments.Devices
{
    /// <summary>
    /// The private acquisition properties and _matching are mutable state shared across the
    /// acquisition calls, so overlapping calls on one instance would read and overwrite each
    /// other's values. Each command method reassigns the captured err inside a Task.Run lambda and
    /// returns that reassigned value after the await.
    /// </summary>
    class MqxHandheld : DeviceBase, IOs, IAcquisition, IFirmwareSettings
    {
        /// <summary>
        /// Serial session that carries every device command; the same object is also handed to the
        /// base constructor.
        /// </summary>
        private readonly IComPortSession _session;
        /// <summary>
        /// Extracts values from device replies at the offsets its callers pass: integration time,
        /// calibration date and library count.
        /// </summary>
        private readonly RxValidate _rxValidate;

        #region Constructors

        /// <summary>
        /// Only LastParsedData and LastDownloadedSpectraList are created here; the other list
        /// properties stay null until a caller assigns them. MqxFirmwareVersion must be set before
        /// a download, because CreateSpectrumItem calls ToString on it.
        /// </summary>
        public MqxHandheld(IComPortSession session)
            : base(null, session)
        {
            _session = session;
            _rxValidate = new RxValidate();
            LastParsedData = new List<float>();
            LastDownloadedSpectraList = new List<SpectrumItem>();
        }
        #endregion
        public List<int> Laserpwrs { get; set; }
        public string AutoAcquisitionWaitTime { get; set; }
        public List<string> DisabledUserLibraryList { get; set; }
        public string SpectraDownloadFilePath { get; set; }
        public List<string> CurrentUserLibraryContents { get; set; }
        public string MqxFirmwareFilePath { get; set; }
        public string VcommFirmwareFilePath { get; set; }
        public Version MqxFirmwareVersion { get; set; }
        /// <summary>
        /// Does no device work: it awaits an empty task and returns err exactly as received.
        /// </summary>
        public async Task<ERR> UpdateDeviceFirmware(ERR err)
        {
            await Task.Run(new Action(() => { }));
            return err;
        }

        public Version VcommFirmwareVersion { get; set; }
        public Version KernelFirmwareVersion { get; set; }

        /// <summary>
        /// Also sends nothing: CombinedLogFiles is not filled and err comes back unchanged.
        /// </summary>
        public async Task<ERR> DownloadLogFiles(ERR err)
        {
            await Task.Run(new Action(() => {
                
            }));
            
            return err;
        }

        public StringBuilder CombinedLogFiles { get; set; }

        /// <summary>
        /// There is no IsAnError check here, so InvalidFirmware is set and logged even when err
        /// already holds an error.
        /// </summary>
        public async Task<ERR> EnableDisableWysriLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            await Task.Run(new Action(() => { }));
            err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Enable/Disable Wysri Libraries");
            err.LogError();
            return err;
        }

        /// <summary>
        /// Sends nothing, leaves StjLibraryVersion untouched and returns err as given.
        /// </summary>
        public async Task<ERR> GetStjLibraryVersion(ERR err)
        {
            await Task.Run(new Action(() => { }));
            return err;
        }

        public string StjLibraryVersion { get; set; }
        public List<string> StjLibraryList { get; set; }
        public List<string> WysriLibraryList { get; set; }
        public List<string> EnabledUserLibraryList { get; set; }
        /// <summary>
        /// Raw reply of the most recent command sent by the setter and status methods below; each
        /// of them overwrites it with whatever the session returned.
        /// </summary>
        public string TerminalExecutionResponse { get; set; }
        /// <summary>
        /// Copied into a SpectrumItem only when Calibrated is set, and into every CorrelationItem
        /// regardless of calibration.
        /// </summary>
        public int FirstWavenumber { get; set; }
        public string SerialNumber { get; set; }
        public int Wavelength { get; set; }

        #region Private Members

        /// <summary>
        /// Reply of the last read, read cal, read clean or read match command with its final five
        /// characters removed; ParseIntensities decodes it.
        /// </summary>
        private string LastReadData { get; set; }
        /// <summary>
        /// Decoded intensities from the last completed ParseIntensities run, or null when the
        /// points average to about zero; CreateSpectrumItem hands this list object to the spectrum.
        /// </summary>
        private List<float> LastParsedData { get; set; }
        /// <summary>
        /// Holds at most one item, the one built by the latest CreateSpectrumItem call.
        /// </summary>
        public List<SpectrumItem> LastDownloadedSpectraList { get; set; }
        /// <summary>
        /// The settings below are written by InitiateAcquisition and read later by
        /// StartAcquisition, DownloadSpectrum and CreateSpectrumItem; IntegrationTime is also
        /// replaced by the device's chosen time after an auto-integration start.
        /// </summary>
        private bool Referencing { get; set; }
        private bool Calibrated { get; set; }
        private bool Baselined { get; set; }
        private int Averages { get; set; }
        private double IntegrationTime { get; set; }
        private bool AutoIntegration { get; set; }
        private double MaxAutoIntegrationTime { get; set; }
        private int LaserPower { get; set; }
        /// <summary>
        /// Set only by LastCalibrationDate when its parse succeeds. CreateSpectrumItem converts it
        /// with Convert.ToDateTime, which yields DateTime.MinValue while it is null and throws for
        /// text it cannot parse.
        /// </summary>
        private string LastCalDate { get; set; }
        #endregion

        /// <summary>
        /// Stores every setting before sending anything, so the later acquisition steps see the
        /// requested values even when a command fails. The first failure stops all further device
        /// traffic, because each helper returns at once when err holds an error. calibrated and
        /// autoIntegration are only stored; they take effect later, through the read choice in
        /// DownloadSpectrum and the start command in StartAcquisition.
        /// </summary>
        public async Task<ERR> InitiateAcquisition(ERR err, int laserPower, string rasterPower, bool referencing, bool calibrated, bool baselined, bool autoIntegration, int averages, int methodNumber, double integrationTime, double maxAutoIntegrationTime)
        {
            // Entry check shared by most methods: an err that already holds an error is passed
            // straight back, so one failure carries through a whole chain of awaited calls.
            if (err.IsAnError)
                return err;

            // Any nonzero method number sets ActionAborted; the settings below are still stored,
            // but every following helper then returns without sending.
            if (methodNumber != 0)
            {
                err.SetError(ErrorCodeEnum.ActionAborted, "MQX Cannot Execute Methods");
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

            // Checked before the laser is touched: an INACTIVE interlock reply sets
            // InterlocksTripped, and the laser, raster and other setting commands are then
            // skipped.
            err = await InterlockStatus(err);
            // With power 0 the laser is switched off; otherwise the level is set before it is
            // switched on.
            // Checks the stored LaserPower field, which was set from laserPower just above.
            if (LaserPower == 0)
                err = await LaserPowerOff(err);          
            else
            {
                err = await LaserPowerSet(err, laserPower);
                err = await LaserPowerOn(err);
            }

            // Only the exact strings "On" and "Off" send a command; any other value, including
            // null or a different letter case, leaves the raster state as it was.
            switch (rasterPower)
            {
                case "On":
                    err = await RasterOn(err);
                    break;
                case "Off":
                    err = await RasterOff(err);
                    break;
            }

            // Referencing and baselining are sent as either on or off on every call, so each
            // acquisition replaces whatever state the device held before.
            if (referencing)
                err = await ReferencingOn(err);
            else
                err = await ReferencingOff(err);
            if (baselined)
                err = await BaseliningOn(err);
            else
                err = await BaseliningOff(err);
            // Averages, integration time and maximum auto integration time are sent last, in this
            // order, whether or not auto integration was requested.
            err = await SetAverages(err, averages);
            err = await SetIntegrationTime(err, integrationTime);
            err = await SetMaxAutoIntegrationTime(err, maxAutoIntegrationTime);
            return err;
        }

        /// <summary>
        /// Only stops the raster; the laser state set by InitiateAcquisition is left as it is.
        /// </summary>
        public async Task<ERR> TerminateAcquisition(ERR err)
        {
            if (err.IsAnError)
                return err;

            err = await RasterOff(err);

            return err;
        }

        /// <summary>
        /// Matching choice recorded by StartAcquisition, before its command is sent, and read later
        /// by CreateSpectrumItem, so it governs the next download even if the start fails.
        /// </summary>
        private bool _matching;

        /// <summary>
        /// Waits for the device to finish the whole acquisition inside one command, with a timeout
        /// scaled from the stored settings.
        /// </summary>
        public async Task<ERR> StartAcquisition(ERR err, bool matching)
        {
            try
            {
                if (err.IsAnError)
                    return err;

                _matching = matching;
                await Task.Run(() =>
                {
                    string outResponse;
                    // Example: an IntegrationTime of 1.5 gives ceil(1500) = 1500, which
                    // referencing doubles to 3000; with 3 averages the timeout is 3000 * 3 + 500 =
                    // 9500, or 19500 for an auto start. Ceiling rounds any fraction up, so 0.0004
                    // still gives 1.
                    int acqTime = (int)Math.Ceiling(IntegrationTime * 1000);
                    if (Referencing)
                        acqTime *= 2;
                    int overheadTime = acqTime * Averages + 500; // initial overhead time
                    if (AutoIntegration)//auto acquisition
                        err = _session.SendCommandGetResponse(err, "start auto\r", out outResponse, ResponseType.StdTerminated,  0, overheadTime + 10000); // 10 seconds of additional overhead is added just in case
                    else
                        err = _session.SendCommandGetResponse(err, "start\r", out outResponse,
                        ResponseType.StdTerminated, 0, overheadTime);

                    // In auto mode the reply carries the integration time the device chose. That
                    // value replaces the stored IntegrationTime, so the later read timeouts and
                    // the SpectrumItem use it.
                    if (AutoIntegration)
                    {
                        float integration = 0;
                        _rxValidate.RxParseFloat(outResponse, 2, 6, out integration);
                        IntegrationTime = integration;
                    }                   
                });
            }
            catch (Exception ex)
            {
                // The exception is logged on a separate ERR, so the err returned to the caller
                // does not record it.
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Reads the acquired spectrum with the command that matches the stored flags and turns it
        /// into a SpectrumItem. Unlike the command helpers, it logs exceptions on err itself, and
        /// this also covers throws from CreateSpectrumItem, such as a null MqxFirmwareVersion or an
        /// unparseable LastCalDate.
        /// </summary>
        public async Task<ERR> DownloadSpectrum(ERR err)
        {
            // On a prior error the cached read and parsed data are cleared, so no spectrum from an
            // earlier download remains in them; Read, ReadCal, ReadClean and ReadReference do the
            // same.
            if (err.IsAnError)
            {
                LastReadData = null;
                LastParsedData = null;
                return err;
            }
            try
            {
                // Calibrated data without baselining is read with read cal, baselined or
                // auto-integrated data with read clean, and anything else with a plain read.
                // Example: Calibrated and Baselined both true fall through to read clean, because
                // the first test needs Baselined to be false.
                if (Calibrated && !Baselined)
                    err = await ReadCal(err);
                else if (AutoIntegration || Baselined)
                    err = await ReadClean(err);
                else
                    err = await Read(err);

                err = await CreateSpectrumItem(err);
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Sends read and keeps the reply minus its last five characters in LastReadData; a null
        /// reply, or one of five characters or fewer, sets IncorrectResponse and leaves
        /// LastReadData as it was.
        /// </summary>
        public async Task<ERR> Read(ERR err)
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
                    string outData;
                    // The int cast applies before the multiplication, so an IntegrationTime of 1.5
                    // gives 1000 and any value below 1 gives 0.
                    err = _session.SendCommandGetResponse(err, "read\r", out outData, ResponseType.StdTerminated, 0, (int)IntegrationTime * 1000);
                    if (outData != null && outData.Length > 5)
                        LastReadData = outData.Remove(outData.Length - 5);
                    else
                        err.SetError(ErrorCodeEnum.IncorrectResponse);
                });
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Same flow and timeout as Read, using the read cal command; DownloadSpectrum chooses it
        /// for calibrated data that is not baselined.
        /// </summary>
        public async Task<ERR> ReadCal(ERR err)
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
                    string outData;
                    err = _session.SendCommandGetResponse(err, "read cal\r", out outData, ResponseType.StdTerminated,
                        0, (int) IntegrationTime*1000);
                    if (outData != null && outData.Length > 5)
                        LastReadData = outData.Remove(outData.Length - 5);
                    else
                        err.SetError(ErrorCodeEnum.IncorrectResponse);
                });
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Same flow and timeout as Read, using read clean; DownloadSpectrum chooses it for
        /// baselined or auto-integrated acquisitions.
        /// </summary>
        public async Task<ERR> ReadClean(ERR err)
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
                    string outData;
                    err = _session.SendCommandGetResponse(err, "read clean\r", out outData, ResponseType.StdTerminated, 0, (int)IntegrationTime * 1000);
                    if (outData != null && outData.Length > 5)
                        LastReadData = outData.Remove(outData.Length - 5);
                    else
                        err.SetError(ErrorCodeEnum.IncorrectResponse);
                });
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }
            return err;
        }
        
        /// <summary>
        /// Stores its trimmed reply in LastReadReference rather than LastReadData, so the reference
        /// does not feed ParseIntensities.
        /// </summary>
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
                    string outData;
                    err = _session.SendCommandGetResponse(err, "read reference\r", out outData, ResponseType.StdTerminated, 0, 0);
                    // This test is >= 5 where the other reads use > 5, so a reply of exactly five
                    // characters yields an empty LastReadReference instead of an error.
                    if (outData != null && outData.Length >= 5)
                        LastReadReference = outData.Remove(outData.Length - 5);
                    else
                        err.SetError(ErrorCodeEnum.IncorrectResponse);
                });
            }
            catch (Exception ex)
            {
                err.LogException(ex);
            }

            return err;
        }

        public string LastReadReference { get; set; }

        /// <summary>
        /// Queries the interlock switch. With no session it returns without sending anything and
        /// without touching err. Unlike the other helpers, an exception here sets ActionAborted on
        /// the returned err.
        /// </summary>
        public async Task<ERR> InterlockStatus(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    if (_session == null)
                        return;
                    err = _session.SendCommandGetResponse(err, "status magsw\r", out outString, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = outString;
                    // The reply is inspected only when the command itself succeeded, and the
                    // INACTIVE test is case-sensitive.
                    if (err.IsAnError)
                        return;
                    if (outString.Contains("INACTIVE"))
                        err.SetError(ErrorCodeEnum.InterlocksTripped);
                });
            }
            catch (Exception ex)
            {
                err.SetError(ErrorCodeEnum.ActionAborted);
                err.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// The double is appended with the current culture's formatting, so the decimal separator
        /// the device receives depends on that culture; 1.5 gives int_time 1.5 in a culture that
        /// uses a dot.
        /// </summary>
        public async Task<ERR> SetIntegrationTime(ERR err, double integrationTime)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "int_time " + integrationTime + "\r", out outString, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Sends the upper limit for auto integration with the int_time max command; the same
        /// culture-dependent formatting applies as in SetIntegrationTime.
        /// </summary>
        public async Task<ERR> SetMaxAutoIntegrationTime(ERR err, double integrationTime)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "int_time max " + integrationTime + "\r", out outString, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Switches the laser on at whatever level was last selected; InitiateAcquisition calls
        /// LaserPowerSet just before this.
        /// </summary>
        public async Task<ERR> LaserPowerOn(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "laserpwr on\r", out outString, ResponseType.StdTerminated,0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
             catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Builds laserpwr select followed by the level; for example, power 3 sends laserpwr select
        /// 3 and a carriage return. The fourth session argument here is 5000, where the other
        /// commands pass 0.
        /// </summary>
        public async Task<ERR> LaserPowerSet(ERR err, int power)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    string laserPowerCommand = "laserpwr" + " " + "select" + " " + power + "\r";
                    err = _session.SendCommandGetResponse(err, laserPowerCommand, out outString, ResponseType.StdTerminated, 5000, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Waits for a ResponseType.Standard reply, not the StdTerminated reply that LaserPowerOn
        /// waits for.
        /// </summary>
        public async Task<ERR> LaserPowerOff(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                                   {
                                       string outString;
                                       err = _session.SendCommandGetResponse(err, "laserpwr off\r", out outString, ResponseType.Standard, 0, 0);
                                       TerminalExecutionResponse = outString;
                                   });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// This helper and the raster, calibration, baselining, auto-integration, averaging and
        /// referencing helpers below share one pattern: skip on a prior error, send one fixed
        /// command, record the reply, and log any exception on a separate ERR, so the returned err
        /// is unaffected by it.
        /// </summary>
        public async Task<ERR> RasterOn(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "raster on\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Not called by InitiateAcquisition; the calibrated flag there only steers the choice of
        /// read command.
        /// </summary>
        public async Task<ERR> CalibrationOn(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "cal on\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> CalibrationOff(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "cal off\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> BaseliningOn(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "baselining on\r", out outString, ResponseType.Standard, 0,0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> BaseliningOff(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "baselining off\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Not used by StartAcquisition, which selects auto integration for each start through the
        /// start auto command instead.
        /// </summary>
        public async Task<ERR> AutoIntegrationOn(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "int_time auto on\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> AutoIntegrationOff(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "int_time auto off\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Appends the count with default int formatting, so 16 sends averages 16.
        /// </summary>
        public async Task<ERR> SetAverages(ERR err, int averages)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "averages " + averages + "\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
             catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Called both while setting up an acquisition and by TerminateAcquisition.
        /// </summary>
        public async Task<ERR> RasterOff(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "raster off\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ReferencingOn(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "referencing on\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        public async Task<ERR> ReferencingOff(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "referencing off\r", out outString, ResponseType.Standard, 0, 0);
                    TerminalExecutionResponse = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// TerminalExecutionResponse keeps the full reply, while outString is overwritten by the
        /// extracted substring; LastCalDate changes only when that extraction succeeds, otherwise
        /// it keeps its earlier value.
        /// </summary>
        public async Task<ERR> LastCalibrationDate(ERR err)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                {
                    string outString;
                    err = _session.SendCommandGetResponse(err, "cal date\r", out outString, ResponseType.StdTerminated, 0, 0);
                    TerminalExecutionResponse = outString;
                    if (_rxValidate.RxSubstring(outString, 2, 5, out outString, true))
                        LastCalDate = outString;
                });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Decodes the read reply two characters per point, high character first. Example:
        /// characters with codes 1 and 2 give (1 &lt;&lt; 8) + 2 = 258. A trailing odd character is
        /// dropped, because points is Length / 2.
        /// </summary>
        private async Task<ERR> ParseIntensities(ERR err, string response)
        {
            // On a prior error or an empty reply it sets DataIsNullOrEmpty and returns before the
            // try block, so LastParsedData keeps its previous value.
            if (err.IsAnError || string.IsNullOrEmpty(response))
            {
                err.SetError(ErrorCodeEnum.DataIsNullOrEmpty);
                return err;
            }
            // A new list is made on each call and published to LastParsedData in the finally
            // block, even after an exception, so a holder of the previous list keeps its own data.
            List<float> outIntensities = new List<float>();           
            try
            {
                await Task.Run((() =>
                                    {
                                        int points = response.Length / 2;
                                        for (int i = 0; i < points; i++)
                                        {
                                            int intensity = response[2*i] << 8;
                                            intensity += response[2*i + 1];
                                            outIntensities.Add((float) intensity);
                                        }
                                        // Each decoded value is non-negative, so an average below
                                        // 0.000001 means every point decoded to zero; such a
                                        // spectrum, like one with no points, is reported as null.
                                        if (outIntensities.Count == 0 || Math.Abs(outIntensities.Average()) < 0.000001)
                                            outIntensities = null;
                                    }));
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            finally { LastParsedData = outIntensities; }
            return err;
        }

        /// <summary>
        /// Matches the spectrum on the device against its library and attaches the result as a
        /// CorrelationItem whose flags are all true, whatever the acquisition settings were. It
        /// also replaces LastReadData with the matched spectrum for the caller to parse.
        /// </summary>
        private async Task<ERR> LibraryMatch(ERR err, SpectrumItem tempItem)
        {
            if (err.IsAnError)
                return err;
            try
            {
                await Task.Run(() =>
                                   {
                                       CorrelationItem correlation = new CorrelationItem
                                                                         {
                                                                             FirstWavenumber = FirstWavenumber,
                                                                             Calibrated = true,
                                                                             Baselined = true,
                                                                             Referencing = true,
                                                                             AutoInt = true,
                                                                             Parent = tempItem
                                                                         };
                                       string outString;
                                       err = _session.SendCommandGetResponse(err, "lib count\r", out outString, ResponseType.StdTerminated, 0, 0);

                                       // The count is parsed from the lib count reply and sets the
                                       // lib match timeout; for example, 250 entries give 25000.
                                       int libSize;
                                       _rxValidate.RxParseI32(outString, 2, 4, out libSize, false);

                                       // Time out of 100mS per spectrum.
                                       int matchTimeout = libSize*100;

                                       err = _session.SendCommandGetResponse(err, "lib match\r", out outString, ResponseType.StdTerminated, 0, matchTimeout);
                                       // A reply containing ERROR in any letter case skips the
                                       // comment, the read match and the correlation, so tempItem
                                       // gets no correlation.
                                       if (!outString.ToUpper().Contains("ERROR"))
                                       {
                                           // The comment drops the first four and the last five
                                           // characters; a 20-character reply yields the 11
                                           // characters from index 4, and replies of nine
                                           // characters or fewer set no comment.
                                           if (outString.Length > (7 + 2))
                                           {
                                               correlation.Comment = outString.Substring(4, outString.Length - 9);
                                               tempItem.Comment = correlation.Comment;
                                           }
                                           err = _session.SendCommandGetResponse(err, "read match\r", out outString, ResponseType.StdTerminated, 0, 0);
                                           if (outString != null && outString.Length > 5)
                                               LastReadData = outString.Remove(outString.Length - 5);
                                           else
                                               err.SetError(ErrorCodeEnum.IncorrectResponse);
                                           // The correlation is added even when read match gave a
                                           // bad reply and set IncorrectResponse.
                                           tempItem.Correlations.Add(correlation);
                                       }                               
                                   });
            }
            catch (Exception ex)
            {
                ERR err2 = new ERR(false);
                err2.LogException(ex);
            }
            return err;
        }

        /// <summary>
        /// Builds a SpectrumItem from LastReadData and the settings stored by InitiateAcquisition,
        /// including IntegrationTime as StartAcquisition may have updated it. It has no exception
        /// handler, so anything it throws reaches DownloadSpectrum.
        /// </summary>
        private async Task<ERR> CreateSpectrumItem(ERR err)
        {
            if (err.IsAnError)
                return err;
            SpectrumItem tempItem = new SpectrumItem
                                        {
                                            AcquireDateTime = DateTime.Now,
                                            AutoInt = AutoIntegration,
                                            Averages = Averages,
                                            Baselined = Baselined,
                                            Referencing = Referencing,
                                            Calibrated = Calibrated,
                                            FirmwareVersion = MqxFirmwareVersion.ToString(),
                                            IntTime = IntegrationTime,
                                            LaserPwr = LaserPower,
                                            Wavelength = Wavelength,
                                            LastCalDateTime = System.Convert.ToDateTime(LastCalDate)
                                        };
            tempItem.SerialNum = SerialNumber;
            // Uncalibrated spectra carry a FirstWavenumber of 0.
            tempItem.FirstWavenumber = Calibrated ? FirstWavenumber : 0;
            err = await ParseIntensities(err, LastReadData);
            // Takes the list object itself; the second ParseIntensities below publishes a new
            // list, so these sample intensities are not replaced by the matched spectrum.
            tempItem.Intensities = LastParsedData;

            if (_matching)
            {
                err = await LibraryMatch(err, tempItem);
                // LastReadData now holds the read match reply, so this parse produces the
                // library's matched spectrum for the first correlation.
                err = await ParseIntensities(err, LastReadData);
                if (tempItem.Correlations.Count > 0)
                    tempItem.Correlations[0].Intensities = LastParsedData;
            }
            // Emptied first, so the list holds only the newest spectrum.
            LastDownloadedSpectraList.Clear();
            LastDownloadedSpectraList.Add(tempItem);
            return err;
        }

        #region Firmware Settings Interface

        /// <summary>
        /// None of the firmware and library operations in this region talk to the device: each sets
        /// InvalidFirmware with its own message and logs it, whether or not err already held an
        /// error.
        /// </summary>
        public Task<ERR> UpdateLinuxMqxFirmware(ERR err, byte[] mqxByteArray, byte[] vcommByteArray)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Update This Version of Firmware");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> UploadAccessFile(ERR err, byte[] byteArray)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Upload Access File");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> UploadFullStjLibrary(ERR err, byte[] byteArray, uint checkSum, int count)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Upload Stj Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> UploadStjMetaData(ERR err, byte[] byteArray, uint checkSum, int count)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Upload Stj Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> UploadStjNames(ERR err, byte[] byteArray, uint checkSum, int count)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Upload Stj Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> UploadUserLibrarySpectra(ERR err, byte[] byteArray, string libraryName, string spectraName)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Upload User Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> RenameLibrary(ERR err, string oldLibraryName, string newLibraryName)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Rename Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> DeleteLibrary(ERR err, string libraryName)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Delete Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> ListUserLibraries(ERR err)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot List User Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> ListStjLibraries(ERR err)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot List Stj Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> ListUserLibraryContents(ERR err, string libraryName)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot List User Component Contents");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> ListLibraryMatches(ERR err)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Match");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> EnableDisableUserLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Enable User Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> EnableDisableStjLibrary(ERR err, EnableDisable enableDisable, string libraryName)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Enable Stj Components");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> ListWysriLibraries(ERR err)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot List Wysri Libraries");
                                    err.LogError();
                                    return err;
                                });
        }

        public Task<ERR> UploadEncryptedLibrary(ERR err, IEnumerable<string> filePathList)
        {
            return Task.Run(() =>
                                {
                                    err.SetError(ErrorCodeEnum.InvalidFirmware, "Mqx Cannot Upload Encrypted Libraries");
                                    err.LogError();
                                    return err;
                                });
        }

        /// <summary>
        /// Ignores err and arg and returns a fresh ERR(false) with an empty string; DeviceModel
        /// below does the same.
        /// </summary>
        public Task<Tuple<ERR, string>> EepromUpdate(ERR err, string arg)
        {
            return Task.Run(() =>
            {
                return new Tuple<ERR, string>(new ERR(false), "");
            });
        }

        public Task<Tuple<ERR, string>> DeviceModel(ERR err, string arg)
        {
            return Task.Run(() =>
            {
                return new Tuple<ERR, string>(new ERR(false), "");
            });
        }

        #endregion

        #region IO Interface

        /// <summary>
        /// No code in this class reads or writes this property.
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// Sends no command and returns a fresh ERR(false).
        /// </summary>
        public ERR RaserOff()
        {
            return new ERR(false);
        }
        #endregion
    }
}
