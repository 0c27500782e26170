namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// Stepper settings of a line-scan instrument; the interface that returns it has no callers
    /// that read it.
    /// </summary>
    public class Raster
    {
    }
}
