using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Connections;

namespace Torratra.Instruments.Devices
{
    /// <summary>
    /// Linux instrument with the profiler (gimbal) option, as it reports with "has profiler".
    /// </summary>
    public class Profiler : Linux
    {
        public Profiler(UserSettings settings, SpecializedDevicesSettings specializedDevicesSettings, IComPortSession session)
            : base(settings, specializedDevicesSettings, session)
        {
        }
    }
}
