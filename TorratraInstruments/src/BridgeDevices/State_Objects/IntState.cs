namespace Torratra.Instruments.BridgeDevices.State_Objects
{
    /// <summary>
    /// State of a whole-number setting in an IAcquisitionState.
    /// </summary>
    public class IntState
    {
    }
}
