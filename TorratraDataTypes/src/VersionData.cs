namespace Torratra.DataTypes
{
    /// <summary>
    /// Firmware and kernel versions reported by an instrument.
    /// </summary>
    public class VersionData
    {
        public string MqxFoxCreekVersion { get; set; }

        public string VcommNorthForkVersion { get; set; }

        public string WagonHoundVersion { get; set; }

        public string KernelVersion { get; set; }
    }
}
