using System;

namespace Torratra.Common
{
	/// <summary>
	/// Any class can now trigger a sync update with that string as the string being synced
	/// if there was any additional information necessary, that could be included in its EventArgs
	/// </summary>
	public class SyncEventSource
	{
		/// <summary>
		/// Starts with an empty handler, so Invoke needs no null check even when nobody has
		/// subscribed.
		/// </summary>
		public event EventHandler<SynceUpdatedEventArgs> Event = (c, n) => { };

		public void Raise(string syncString)
		{
			Event.Invoke(this, new SynceUpdatedEventArgs(syncString));
		}

		public void RaiseInvoked(string syncString)
		{
			// Behaves the same as Raise: handlers run synchronously on the caller's thread.
			Event.Invoke(this, new SynceUpdatedEventArgs(syncString));
		}
	}

	public class SynceUpdatedEventArgs : EventArgs
	{
		public SynceUpdatedEventArgs(string syncString)
		{
			SyncString = syncString;
		}

		public string SyncString { get; set; }
	}
}
