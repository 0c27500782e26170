/*
 * Wraps an EventsQuery and keeps the most recent result in the public DbEvents list. GetAll and
 * GetRange replace that list with the query's rows and return whether any came back, while Add and
 * ClearEvents pass straight through to the query.
 */
using System.Collections.Generic;
using System.Linq;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Sql;

namespace Controllers
{
    public class EventController
    {
        private readonly EventsQuery _eventsQuery;

        public EventController(EventsQuery eventsQuery)
        {
            _eventsQuery = eventsQuery;
            DbEvents = new List<DbEvents>();
        }

        public List<DbEvents> DbEvents { get; set; }

        public bool GetAll()
        {
            // The old list object is emptied before the reference is swapped, so any caller still
            // holding it sees it emptied rather than stale rows.
            DbEvents.Clear();
            DbEvents = _eventsQuery.GetAll();
            return DbEvents.Any();
        }

        public bool GetRange(long startDateTime, long endDateTime)
        {
            DbEvents.Clear();
            DbEvents = _eventsQuery.GetRange(startDateTime, endDateTime);
            return DbEvents.Any();
        }

        public bool Add(DbEvents events)
        {
            return _eventsQuery.Add(events);
        }

        public bool ClearEvents()
        {
            return _eventsQuery.ClearEvents();
        }
    }
}
