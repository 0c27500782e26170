/*
 * Wraps a text-command session to a device: commands go out as strings through IComPortSession,
 * and replies come back as strings, often paired with an ERR status. The async helpers move the
 * blocking session call onto a worker thread. They also pass an incoming ERR through and skip the
 * send when it already holds an error, so calls can be chained. The synchronous helpers use
 * StandardTerminated with QuickTimeout and log failures. Each of the many read-only properties
 * sends one fixed command every time it is read, so reading one means device traffic.
 */
using Torratra.DataTypes;
using Torratra.Instruments.Connections;
using System;
using System.Threading.Tasks;

namespace Torratra.Instruments.Devices
{
    public class DeviceBase
    {
        /// <summary>
        /// Logger name passed to every SystemLogger call in this class.
        /// </summary>
        private const string _logger = "Torratra.Instruments.Devices.DeviceBase";
        protected Torratra.DataTypes.UserSettings.UserSettings Settings { get; private set; }
        public IComPortSession Session { get; private set; }
        public TimeSpan QuickTimeout { get; set; }
        protected TimeSpan SpectrumDownloadTimeSpan { get; set; }
        protected string TerminalExecutionResponse { get; set; }

        public bool ReferenceFirst { get; set; }
        public bool Continuous { get; set; }

        /// <summary>
        /// Timeouts default to two and five seconds and ReferenceFirst to true; Continuous stays
        /// false until set.
        /// </summary>
        public DeviceBase(Torratra.DataTypes.UserSettings.UserSettings settings, IComPortSession session)
        {
            Settings = settings;
            Session = session;

            QuickTimeout = new TimeSpan(0, 0, 0, 2);
            SpectrumDownloadTimeSpan = new TimeSpan(0, 0, 0, 5);
            ReferenceFirst = true;
        }

        /// <summary>
        /// Returns the incoming ERR, possibly replaced by the session or set by the catch, together
        /// with the reply. The reply stays empty when the send is skipped or throws. A carriage
        /// return is appended here, so callers pass the bare command.
        /// </summary>
        protected async Task<Tuple<ERR, string>> BaseSendCommandGetStdTerminatedResponse(ERR err, string commandToSend, int timeExtensionMs = 0)
        {
            string response = string.Empty;

            try
            {
                // An error already in err skips the send, but the warning below still logs it, so
                // a chained failure is logged again at each step.
                if (!err.IsAnError)
                {
                    // The session call is synchronous, so Task.Run moves it off the caller's
                    // thread. err is reassigned inside the lambda so that the captured variable
                    // carries the session's result out. An exception inside the lambda resurfaces
                    // at this await and lands in the catch.
                    await Task.Run(() =>
                    {
                        Common.SystemLogger.Trace(_logger, commandToSend);
                        err = Session.SendCommandGetResponse(err, commandToSend + "\r", out response, ResponseType.StdTerminated, 0, timeExtensionMs);
                    });
                }

                if (err.IsAnError)
                {
                    Common.SystemLogger.Warn(_logger, err.ErrorCode.ToString());
                }
            }
            catch (Exception ex)
            {
                // A thrown send is turned into SendCommandFailed so the caller sees it.
                err.SetError(ErrorCodeEnum.SendCommandFailed, string.Format("Command [{0}] failed", commandToSend));
                Common.SystemLogger.Exception(_logger, "BaseSendCommandGetStdTerminatedResponse", ex);
            }

            return new Tuple<ERR, string>(err, response);
        }

        /// <summary>
        /// Works like the method above but expects a Standard response. The reply goes to
        /// TerminalExecutionResponse instead of being returned, and exceptions are caught inside
        /// the worker lambda. An incoming error returns err untouched without sending.
        /// </summary>
        protected virtual async Task<ERR> SimpleCommand(ERR err, string command)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    Common.SystemLogger.Trace(_logger, string.Format("Running command [{0}]", command));
                    try
                    {
                        string response;
                        err = Session.SendCommandGetResponse(err, string.Format("{0}\r", command), out response, ResponseType.Standard, 0, 0);
                        // Stored even when the session reported an error, unlike in the
                        // synchronous overload.
                        TerminalExecutionResponse = response;
                    }
                    catch (Exception ex)
                    {
                        string msg = string.Format("Command [{0}] failed", command);
                        err.SetError(ErrorCodeEnum.SendCommandFailed, msg);
                        Common.SystemLogger.Exception(_logger, msg, ex);
                    }
                });
            }
            return err;
        }

        /// <summary>
        /// Synchronous variant with no ERR input; it adds no carriage return and waits at most
        /// QuickTimeout. On error, TerminalExecutionResponse keeps its previous value.
        /// </summary>
        protected virtual ERR SimpleCommand(string command)
        {
            Common.SystemLogger.Trace(_logger, string.Format("Running command [{0}]", command));
            StringResponse response = Session.StandardTerminated(command, QuickTimeout);

            if (!response.Error.IsAnError)
            {
                TerminalExecutionResponse = response.Response;
            }
            else
            {
                Common.SystemLogger.Fatal(_logger, string.Format("Failed command {0}", command));
            }
            return response.Error;
        }

        /// <summary>
        /// Returns the whole response, error included, so callers decide what to do; this helper
        /// only adds trace and failure logging.
        /// </summary>
        protected virtual StringResponse LoggedCommand(string command)
        {
            Common.SystemLogger.Trace(_logger, string.Format("Running command [{0}]", command));
            StringResponse response = Session.StandardTerminated(command, QuickTimeout);

            if (response.Error.IsAnError)
            {
                Common.SystemLogger.Fatal(_logger, string.Format("Failed command {0}", command));
            }
            return response;
        }

        /// <summary>
        /// Each getter sends its command on every read with no caching, so inspecting a property,
        /// for example in a debugger, talks to the device.
        /// </summary>
        public StringResponse DeviceSerialNumber { get { return LoggedCommand("software serial"); } }
        public StringResponse ModelName { get { return LoggedCommand("software model"); } }
        public StringResponse MqxVersion { get { return LoggedCommand("software firmware"); } }
        public StringResponse VcommVersion { get { return LoggedCommand("a5version"); } }
        public StringResponse LinuxVersion { get { return LoggedCommand("a5kernelversion"); } }
        public StringResponse HasWavelength { get { return LoggedCommand("has wavelength"); } }
        public StringResponse HasRange { get { return LoggedCommand("has range"); } }
        public StringResponse DeviceDateTime { get { return LoggedCommand("datetime"); } }
        public StringResponse DeviceStatus { get { return LoggedCommand("status"); } }
        public StringResponse DeviceParams { get { return LoggedCommand("params"); } }
        public StringResponse DeviceInterlock { get { return LoggedCommand("status magsw"); } }
        public StringResponse DeviceVoltage { get { return LoggedCommand("voltages"); } }
        public StringResponse DeviceID { get { return LoggedCommand("ID"); } }
        public StringResponse DeviceITemp { get { return LoggedCommand("ITemp"); } }
        public StringResponse DeviceLdTemp { get { return LoggedCommand("ldtemp"); } }
        public StringResponse DeviceCooling { get { return LoggedCommand("cooling"); } }
        public StringResponse DeviceFan { get { return LoggedCommand("fan"); } }
        public StringResponse DeviceHasAll { get { return LoggedCommand("has all"); } }
        public StringResponse DeviceRaster { get { return LoggedCommand("raster"); } }
        public StringResponse DeviceShutter { get { return LoggedCommand("shutter"); } }
        public StringResponse DeviceLaserPower { get { return LoggedCommand("laserpwr"); } }
        public StringResponse DeviceLaserOn { get { return LoggedCommand("laserpwr on"); } }
        public StringResponse DeviceLaserOff { get { return LoggedCommand("laserpwr off"); } }
        public StringResponse DeviceLaserLevels { get { return LoggedCommand("laserpwr levels show"); } }
        public StringResponse DeviceIntTime { get { return LoggedCommand("int_time"); } }
        public StringResponse DeviceCal { get { return LoggedCommand("cal"); } }
        /// <summary>
        /// Bypasses LoggedCommand, so there is no trace or failure log, and it waits up to two
        /// minutes instead of QuickTimeout.
        /// </summary>
        public StringResponse DeviceCalValidate { get { return Session.StandardTerminated("cal validate", new TimeSpan(0, 2, 0)); } }
        public StringResponse DeviceBpr { get { return LoggedCommand("bpr"); } }
        public StringResponse DeviceAdRead { get { return LoggedCommand("ad_read"); } }
        public StringResponse DeviceTemps { get { return LoggedCommand("temps"); } }

        public StringResponse DevicePowerOn { get { return LoggedCommand("power on"); } }
        public StringResponse DevicePowerOff { get { return LoggedCommand("power off"); } }

        /// <summary>
        /// laserClass is formatted as a decimal integer into the command text with no range check
        /// here.
        /// </summary>
        public StringResponse SetLaserClass(int laserClass) { return LoggedCommand(string.Format("laserpwr class {0}", laserClass)); }
        public StringResponse SetSerial(string serialNumber) { return LoggedCommand(string.Format("Serialnum set  {0}", serialNumber)); }

    }
}
