using System;
using System.Threading;

namespace Torratra.Common
{
	/// <summary>
	/// Generic threaded event that allows one thread to "snag" the event
	/// and handle it on a given thread, typically the one where an object was created.
	/// </summary>
	/// <typeparam name="T">The event type. Can be anything.</typeparam>
	public class ThreadedEvent<T> where T : EventArgs, new()
	{
		/// <summary>
		/// The context under which to invoke the event.
		/// </summary>
		private readonly SynchronizationContext _context = SynchronizationContext.Current ?? new SynchronizationContext();

		/// <summary>
		/// The standard event.
		/// </summary>
		public event EventHandler<T> Event;

		/// <summary>
		/// Raises the event, posting it to the correct context.
		/// </summary>
		/// <param name="args">The data to associate with the event.</param>
		public void Raise(T args)
		{
			_context.Post(this.DoRaise, args);
		}

		/// <summary>
		/// Raises the event, posting it to the correct context.
		/// </summary>
		public void Raise()
		{
			this.Raise(new T());
		}

		/// <summary>
		/// Does the work to raise the event.
		/// </summary>
		/// <param name="state">The event args to use when raising.</param>
		private void DoRaise(object state)
		{
			var handler = this.Event;
			var args = state as T;
			if ((args != null) && (handler != null))
			{
				this.Event(this, args);
			}
		}
	}
}
