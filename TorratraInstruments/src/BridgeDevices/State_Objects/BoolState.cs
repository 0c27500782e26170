namespace Torratra.Instruments.BridgeDevices.State_Objects
{
    /// <summary>
    /// State of an on/off setting in an IAcquisitionState.
    /// </summary>
    public class BoolState
    {
    }
}
