namespace Torratra.Instruments.BridgeDevices.State_Objects
{
    /// <summary>
    /// State of the stepper positions in an IAcquisitionState.
    /// </summary>
    public class SteppersState
    {
    }
}
