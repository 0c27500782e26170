namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// The factory EEPROM contents read from an instrument, kept to restore them.
    /// </summary>
    public class DeviceEeprom
    {
        public byte[] Data { get; set; }
    }
}
