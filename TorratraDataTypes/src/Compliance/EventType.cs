namespace Torratra.DataTypes
{
    /// <summary>
    /// The area of the program an audit event comes from.
    /// </summary>
    public enum EventType
    {
        COMPLIANCE,
        Audit,
        ComplianceEvent,
        Object,
        Sample,
        Library,
        Signatures,
        DatabaseManager,
        SERVICE
    }
}
