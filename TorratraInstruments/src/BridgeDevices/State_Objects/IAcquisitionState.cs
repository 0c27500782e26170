/*
 * Declares read-write acquisition settings, each wrapped in a typed state object (integer,
 * boolean, float or stepper state), for implementers to hold and expose; the interface sets no
 * rule linking them.
 */
using Torratra.Instruments.BridgeDevices.State_Objects;
using Torratra.Instruments.Devices;

namespace Torratra.Instruments.BridgeDevices.State_Objects
{
    public interface IAcquisitionState
    {
        /// <summary>
        /// A plain bool, unlike every other member; nothing here says what sets or clears it.
        /// </summary>
        bool IsDirty { get; set; }
        IntState Method { get; set; }
        
        IntState LaserPower { get; set; }
        BoolState Raster { get; set; }
        BoolState Referencing { get; set; }
        BoolState Calibrated { get; set; }
        BoolState Baselining { get; set; }
        BoolState AutoIntegration { get; set; }
        IntState InternalAverages { get; set; }
        FloatState IntegrationTime { get; set; }
        FloatState MaxAutoIntegrationTime { get; set; }
        SteppersState SteppersState { get; set; }

    }
}
