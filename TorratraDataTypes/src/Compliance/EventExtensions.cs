namespace Torratra.DataTypes
{
    /// <summary>
    /// Display text of the audit event enums, as shown in the audit trail and its exports.
    /// </summary>
    public static class EventExtensions
    {
        /// <summary>
        /// The value's name with underscores shown as spaces.
        /// </summary>
        public static string AsString(this EventType eventType)
        {
            return eventType.ToString().Replace('_', ' ');
        }

        /// <summary>
        /// The value's name with underscores shown as spaces.
        /// </summary>
        public static string AsString(this EventAction eventAction)
        {
            return eventAction.ToString().Replace('_', ' ');
        }
    }
}
