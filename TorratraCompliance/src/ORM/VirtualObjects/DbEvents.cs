using System;
using Torratra.Common;
using Torratra.DataTypes;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// One row of the audit trail. Rows are only added, never changed.
    /// </summary>
    public class DbEvents
    {
        private DbEvents()
        {
        }

        /// <summary>
        /// A new event made now by the named user, with a new EventId.
        /// </summary>
        public DbEvents(EventType type, EventAction action, string userName, string deviceSerialNum)
            : this(type, action, userName, deviceSerialNum, string.Empty)
        {
        }

        /// <summary>
        /// A new event made now by the named user, with a new EventId and its details.
        /// </summary>
        public DbEvents(EventType type, EventAction action, string userName, string deviceSerialNum, string details)
            : this(Guid.NewGuid(), type, action, new GlobalDateTime(true).UnixTime,
                string.IsNullOrEmpty(userName) ? string.Empty : Sha1Key.GuidFromString(userName).ToString(), deviceSerialNum, details)
        {
            UserName = userName;
        }

        /// <summary>
        /// An event made elsewhere (the device's audit trail), kept as it was made.
        /// </summary>
        public DbEvents(Guid eventId, EventType type, EventAction action, long created, string userId, string deviceSerialNum, string details)
        {
            EventId = eventId;
            Type = type;
            Action = action;
            Created = created;
            UserId = userId;
            UserName = string.Empty;
            DeviceSerialNum = deviceSerialNum;
            Details = details;
        }

        /// <summary>
        /// Id of the event; archive rows and signatures refer to it.
        /// </summary>
        public Guid EventId { get; private set; }

        /// <summary>
        /// Area the event comes from.
        /// </summary>
        public EventType Type { get; private set; }

        /// <summary>
        /// What happened.
        /// </summary>
        public EventAction Action { get; private set; }

        /// <summary>
        /// Unix time of the event.
        /// </summary>
        public long Created { get; private set; }

        /// <summary>
        /// Text of the user's id (Sha1Key.GuidFromString of the user name), empty when no user.
        /// </summary>
        public string UserId { get; private set; }

        /// <summary>
        /// Name of the user who caused the event.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Serial number of the device involved, or empty.
        /// </summary>
        public string DeviceSerialNum { get; private set; }

        /// <summary>
        /// Text describing the event.
        /// </summary>
        public string Details { get; private set; }
    }
}
