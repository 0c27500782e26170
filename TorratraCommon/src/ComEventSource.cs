using System;

namespace Torratra.Common
{
	/// <summary>
	/// Any class can now trigger a com update with that string as the string being sent
	/// if there was any additional information necessary, that could be included in its EventArgs
	/// </summary>
	public class ComEventSource
	{
		/// <summary>
		/// Starts with an empty handler, so Invoke needs no null check even when nobody has
		/// subscribed.
		/// </summary>
		public event EventHandler<ComDeviceDetectedEventArgs> Event = (c, n) => { };

		public void Raise(string comPort)
		{
			Event.Invoke(this, new ComDeviceDetectedEventArgs(comPort));
		}

		public void RaiseInvoked(string comPort)
		{
			// Behaves the same as Raise: handlers run synchronously on the caller's thread.
			Event.Invoke(this, new ComDeviceDetectedEventArgs(comPort));
		}
	}

	public class ComDeviceDetectedEventArgs : EventArgs
	{
		public ComDeviceDetectedEventArgs(string comPort)
		{
			ComPort = comPort;
		}

		public string ComPort { get; set; }
	}
}
