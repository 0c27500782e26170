namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// The kinds of content synchronised with the instrument.
    /// </summary>
    public enum SyncCommandType
    {
        Libraries,
        Samples,
        AuditTrail,
        Users,
        OperatingProcedures,
        Models
    }
}
