using System;

namespace Torratra.Common
{
	/// <summary>
	/// Contains data that is used in the threaded event.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class TypedEventArgs<T>
		: EventArgs
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public TypedEventArgs() { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The data that the args contains.</param>
		public TypedEventArgs(T data)
		{
			// With the parameterless constructor, Data stays default(T).
			this.Data = data;
		}

		/// <summary>
		/// Data associated with the event.
		/// </summary>
		public T Data { get; private set; }
	}


	/// <summary>
	/// Any class can now trigger a threaded event with information in the TypedEventArgs
	/// </summary>
	public class TypedEventSource
	{
		/// <summary>
		/// Handlers receive plain EventArgs and must cast to TypedEventArgs&lt;object&gt; to read
		/// Data.
		/// </summary>
		public event EventHandler<EventArgs> Event;

		public void RaiseInvoked(TypedEventArgs<object> ea)
		{
			// The local copy keeps an unsubscribe on another thread, between the check and the
			// call, from producing a null call.
			var handler = Event;
			if (handler != null)
			{
				handler(this, ea);
			}
		}
	}
}
