using Torratra.DataTypes.DeviceFactoryInformation;

namespace Torratra.DataTypes.FirmwareUpdate
{
    /// <summary>
    /// A firmware update in progress on one instrument, saved beside the update files: the
    /// versions before and after and device snapshots to restore from.
    /// </summary>
    public class FirmwareUpdateDesktop
    {
        public string SerialNumber { get; set; }

        public string Model { get; set; }

        public FirmwarePackage OldVersion { get; set; }

        public FirmwarePackage NewVersion { get; set; }

        public DeviceInformationBase OldDeviceInformation { get; set; }

        public DeviceInformationBase NewDeviceInformation { get; set; }
    }
}
