namespace Torratra.DataTypes.FirmwareUpdate
{
    /// <summary>
    /// The firmware versions of an instrument model that a package holds or a device ran.
    /// </summary>
    public class FirmwarePackage : VersionData
    {
        public SpectrometerType DeviceType { get; set; }

        public string DeviceTypeName { get; set; }

        public string PackageVersion { get; set; }
    }
}
