using System.Collections.Generic;
using Torratra.Compliance.ORM.VirtualObjects;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// The audit trail.
    /// </summary>
    public class EventsQuery
    {
        private readonly Table<DbEvents> _events;

        internal EventsQuery(DatabaseManager db)
        {
            _events = new Table<DbEvents>(db, "Events", nameof(DbEvents.EventId));
        }

        /// <summary>
        /// Every event, in the order they were added.
        /// </summary>
        public List<DbEvents> GetAll()
        {
            return _events.Select("1 = 1");
        }

        /// <summary>
        /// The events created from start to end (unix times, both included).
        /// </summary>
        public List<DbEvents> GetRange(long start, long end)
        {
            return _events.Select("Created >= @p0 AND Created <= @p1", start, end);
        }

        /// <summary>
        /// Adds an event.
        /// </summary>
        public bool Add(DbEvents dbEvent)
        {
            return _events.Insert(dbEvent);
        }

        /// <summary>
        /// Deletes every event.
        /// </summary>
        public bool ClearEvents()
        {
            return _events.Delete("1 = 1");
        }
    }
}
