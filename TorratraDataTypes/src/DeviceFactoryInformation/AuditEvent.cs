using System;

namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// An audit event recorded on the instrument.
    /// </summary>
    public class AuditEvent
    {
        public Guid EventId { get; set; }

        public EventType EventType { get; set; }

        public EventAction Action { get; set; }

        /// <summary>
        /// Unix time of the event.
        /// </summary>
        public long Created { get; set; }

        public string UserId { get; set; }

        public string DeviceSerialNum { get; set; }

        public string Details { get; set; }
    }
}
