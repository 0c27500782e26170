using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Connections;

namespace Torratra.Instruments.Devices
{
    /// <summary>
    /// Linux instrument with the profiler (gimbal) option, as it reports with "has profiler". The
    /// profiler commands share the Linux command set with the "profiler" prefix.
    /// </summary>
    public class Profiler : Linux, IProfilerAcquisition
    {
        private const string _logger = "Torratra.Instruments.Devices.Profiler";

        /// <summary>
        /// Where the spectrum to correlate against is put on the device.
        /// </summary>
        private const string CorrelateFilePath = "/torratra/userspectra/.correlate/reference.json";

        public Profiler(UserSettings settings, SpecializedDevicesSettings specializedDevicesSettings, IComPortSession session)
            : base(settings, specializedDevicesSettings, session)
        {
        }

        /// <summary>
        /// Runs the commands in order and stops at the first that fails.
        /// </summary>
        private async Task<ERR> Commands(ERR err, params string[] commands)
        {
            if (!err.IsAnError)
            {
                await Task.Run(() =>
                {
                    foreach (var command in commands)
                    {
                        err = SimpleCommand(command);
                        if (err.IsAnError)
                        {
                            break;
                        }
                    }
                });
            }
            return err;
        }

        private static string OnOff(bool on) => on ? "on" : "off";

        public async Task<ERR> InitiateProfilerSettings(ERR err, double integrationTime, bool referencingOn, int gimbalPosition, bool laserpwrOn, int averages)
        {
            err = await Commands(err,
                string.Format(CultureInfo.InvariantCulture, "profiler int_time {0}", integrationTime),
                string.Format("profiler referencing {0}", OnOff(referencingOn)),
                string.Format("profiler gimbal {0}", gimbalPosition),
                string.Format("profiler laserpwr {0}", OnOff(laserpwrOn)));
            if (!err.IsAnError)
            {
                await Task.Run(() => { err = AveragesChange(averages); });
            }
            return err;
        }

        public Task<ERR> InitiateExperiment(ERR err, int laserPower, double threshold, bool calibrated)
        {
            return Commands(err,
                string.Format("profiler laserpwr {0}", laserPower),
                string.Format(CultureInfo.InvariantCulture, "profiler threshold {0}", threshold),
                string.Format("cal {0}", OnOff(calibrated)));
        }

        /// <summary>
        /// The bare "profiler" command sends the gimbal to its home position.
        /// </summary>
        public Task<ERR> ProfilerGimbalHome(ERR err) => Commands(err, "profiler");

        public Task<ERR> ProfilerOn(ERR err) => Commands(err, "profiler on");

        public Task<ERR> ProfilerOff(ERR err) => Commands(err, "profiler off");

        /// <summary>
        /// Puts the spectrum on the device for the next CorrelateAndDownload.
        /// </summary>
        public bool UploadSpectrumItemToCorrelate(SpectrumItem item)
        {
            var settings = new JsonSerializerSettings { ContractResolver = new SpectrumItemContractResolver() };
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new List<SpectrumItem> { item }, settings));
            return !UploadFile(data, CorrelateFilePath).IsAnError;
        }

        /// <summary>
        /// Correlates the uploaded spectrum with the device libraries and downloads the result,
        /// whose Correlations hold the matches; null when it fails.
        /// </summary>
        public async Task<SpectrumItem> CorrelateAndDownload()
        {
            return await Task.Run(() =>
            {
                var response = Session.StandardTerminated("correlate " + CorrelateFilePath, SpectrumDownloadTimeSpan);
                if (response.Error.IsAnError)
                {
                    SystemLogger.Fatal(_logger, "correlate failed");
                    return null;
                }
                SpectraDownloadFilePath = response.Response;
                var err = DownloadSpectrum(0);
                return err.IsAnError ? null : LastDownloadedSpectraList.FirstOrDefault();
            });
        }
    }
}
