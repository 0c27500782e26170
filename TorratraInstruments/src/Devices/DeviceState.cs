/*
 * Holds a snapshot of acquisition settings as plain settable properties with no logic of their
 * own. IsDirty starts true on construction and changes only when a caller sets it.
 */
namespace Torratra.Instruments.Devices
{
    public class DeviceState
    {
        public DeviceState()
        {
            IsDirty = true;
        }

        public bool IsDirty { get; set; }

        public int Method { get; set; }
        public int LaserPower { get; set; }
        public bool Rastor { get; set; }
        public bool Referencing { get; set; }
        public bool Calibrated { get; set; }
        public bool Baselining { get; set; }
        public bool AutoIntegration { get; set; }
        public int Averages { get; set; }
        public double IntegrationTime { get; set; }
        public double MaxAutoIntegrationTime { get; set; }
    }
}
