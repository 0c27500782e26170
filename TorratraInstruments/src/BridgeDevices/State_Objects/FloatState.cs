namespace Torratra.Instruments.BridgeDevices.State_Objects
{
    /// <summary>
    /// State of a decimal setting in an IAcquisitionState.
    /// </summary>
    public class FloatState
    {
    }
}
