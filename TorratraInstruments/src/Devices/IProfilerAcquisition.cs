/*
 * Declares profiler acquisition control: power, gimbal homing, settings, experiment start and
 * spectrum correlation. Five calls pass an ERR through a Task<ERR>, and only the correlation pair
 * returns a bool or a SpectrumItem.
 */
using System.Threading.Tasks;
using Torratra.DataTypes;

namespace Torratra.Instruments.Devices
{
    public interface IProfilerAcquisition
    {
        bool UploadSpectrumItemToCorrelate(SpectrumItem item);
        Task<SpectrumItem> CorrelateAndDownload();
        Task<ERR> InitiateProfilerSettings(ERR err, double integrationTime,
            bool referencingOn, int gimbalPosition, bool laserpwrOn, int averages);
        Task<ERR> InitiateExperiment(ERR err, int laserPower, double threshold, bool calibrated);
        Task<ERR> ProfilerGimbalHome(ERR err);
        Task<ERR> ProfilerOn(ERR err);
        Task<ERR> ProfilerOff(ERR err);
    }
}
