using System;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;

namespace Torratra.DataTypes.VirtualObjects
{
    /// <summary>
    /// One audit trail event as the audit trail view shows and exports it.
    /// </summary>
    public class Events
    {
        public Events(DbEvents dbEvents)
        {
            Type = dbEvents.Type;
            Action = dbEvents.Action;
            Created = new GlobalDateTime(dbEvents.Created).ToDateTime().LocalDateTime;
            UserId = dbEvents.UserId;
            DeviceSerialNum = dbEvents.DeviceSerialNum;
            Details = dbEvents.Details;
        }

        public EventType Type { get; private set; }

        public EventAction Action { get; private set; }

        /// <summary>
        /// Local time of the event.
        /// </summary>
        public DateTime Created { get; private set; }

        public string UserId { get; private set; }

        public string DeviceSerialNum { get; private set; }

        public string Details { get; private set; }

        /// <summary>
        /// Type as display text.
        /// </summary>
        public string EventTypeString
        {
            get { return Type.AsString(); }
        }

        /// <summary>
        /// Action as display text.
        /// </summary>
        public string EventActionString
        {
            get { return Action.AsString(); }
        }

        /// <summary>
        /// Full name of the user, when known.
        /// </summary>
        public string FullName { get; set; }
    }
}
