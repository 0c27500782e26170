/*
 * Holds one event preset to an empty handler, so either raise method can fire it with no
 * subscribers and no null check.
 */
namespace Torratra.Common
{
    using System;

    public class EventSource
    {
        public event EventHandler<EventArgs> Event = delegate { };

        public void Raise()
        {
            Event(this, EventArgs.Empty);
        }

        public void RaiseInvoked()
        {
            Event(this, EventArgs.Empty);
        }
    }
}
