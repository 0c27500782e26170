namespace Torratra.DataTypes
{
    /// <summary>
    /// Processor families of the instruments, compared with a spectrometer's DeviceProcessor.
    /// </summary>
    public static class DeviceProcessors
    {
        public const int Linux = 1;
    }
}
