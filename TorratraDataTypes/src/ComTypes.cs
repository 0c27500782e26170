// ReSharper disable InconsistentNaming
namespace Torratra.DataTypes
{
    /// <summary>
    /// Values run from 0 in declaration order, so inserting or reordering members changes their
    /// numbers.
    /// </summary>
    public enum TerminalMethods
    {
        EepromReset,
        EerpomUpdate,
        DateAndTime,
        FirmwareVersion,
        Interlocks,
        LaserPowerOff,
        LaserPowerOn,
        ModelName,
        HasAll,
        RasterOff,
        RasterOn,
        SerialNumber,
        Empty
    }

    public enum DeviceType
    {
        /// <summary>
        /// Unknown is 0, the value of an unset field; the rest count up from CBEx = 1.
        /// </summary>
        Unknown = 0,
        CBEx = 1,
        M1,
        M2,
        M3,
        M4,
        IDRaman,
        FFI,
        Custom
    }
}
