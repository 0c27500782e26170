using System;

namespace Torratra.Common
{
	/// <summary>
	/// Helper class for debugging timing issues (eg. nexus waits)
	/// </summary>
	public static class DebugTiming
	{
		/// <summary>
		/// Marker for past time
		/// </summary>
		private static DateTimeOffset _time;

		/// <summary>
		/// Starts a timer
		/// </summary>
		/// <param name="message"> Beginning message </param>
		public static void Start(string message = "")
		{
			// One static marker is shared by all callers, so each Start resets it for every
			// measurement in progress.
			_time = DateTimeOffset.UtcNow;
			Console.WriteLine($"\nStart Time: {_time.TimeOfDay}\t{message}\n");
		}

		/// <summary>
		/// Returns time passed since timer was initialized
		/// </summary>
		/// <param name="message"> Optional ending message</param>
		/// <returns></returns>
		public static TimeSpan ReadTime(string message = "")
		{
			var time = DateTimeOffset.UtcNow;
			// Before any Start, _time is the default value, so the span covers everything since
			// then.
			var span = time - _time;
			Console.WriteLine($"\nTimeSpan: {span.TotalMilliseconds}\t{message}\n");
			// Uses the same captured time, so the returned span equals the printed one.
			return time - _time;
		}

		/// <summary>
		/// Returns time passed since timer was initialized and restart timer with no message
		/// </summary>
		/// <param name="message"> Optional ending message</param>
		/// <returns></returns>
		public static TimeSpan ReadTimeRestart(string message = "")
		{
			// The span is captured before Start resets the marker, so the restart doesn't shorten
			// it.
			var span = DateTimeOffset.UtcNow - _time;
			Console.WriteLine($"\nTimeSpan: {span.TotalMilliseconds}\t{message}\n");
			Start();
			return span;
		}

	}
}
