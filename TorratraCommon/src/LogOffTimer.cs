using System;
using System.Timers;

namespace Torratra.Common
{
	/// <summary>
	/// Timer that that is managed throughout the application to close application if it has not been used
	/// within a specified time
	/// </summary>
	public class LogOffTimer : IDisposable
	{
		private readonly int _time;

		public Timer Timer;

		public LogOffTimer(TimeSpan timeSpan)
		{
			// Truncated to whole milliseconds. The Timer constructor needs a positive interval.
			_time = (int)timeSpan.TotalMilliseconds;
			if (Timer == null)
			{
				Timer = new Timer(_time);
			}
			ResetTime();
		}

		public void ResetTime()
		{
			if (_time >= 0 && Timer != null)
			{
				//Stop the timer whenever the mouse or keyboard is used.
				Timer.Stop();

				//Then start the timer again.
				Timer.Start();
			}
		}

		//Disposible code is needed to close timers

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Timer.Dispose();
				Timer = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~LogOffTimer()
		{
			Dispose(false);
		}
	}
}
