namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// Snapshot of an instrument taken before and after a firmware update.
    /// </summary>
    public class DeviceInformationBase
    {
        public DeviceEeprom DeviceEeprom { get; set; }
    }
}
