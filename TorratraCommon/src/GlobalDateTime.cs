using System;

namespace Torratra.Common
{
	public class GlobalDateTime
	{
		//create gloal date time
		public GlobalDateTime(bool utcNow)
		{
			// With false, UnixTime stays 0, the Unix epoch.
			if (utcNow)
			{
				UnixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			}
		}

		//create global datetime (unix format)
		public GlobalDateTime(long unixTime)
		{
			UnixTime = unixTime;
		}

		//create global datetime (utc format)
		public GlobalDateTime(DateTime dateTimeUtc)
		{
			// The cast treats Local and Unspecified kinds as local time, so only UTC input gives
			// the intended instant.
			var time = (DateTimeOffset)dateTimeUtc;
			UnixTime = time.ToUnixTimeSeconds();
		}

		public long UnixTime { get; }

		public bool Equals(DateTime dateTime)
		{
			var convertedDateTime = (DateTimeOffset)dateTime;
			// A non-UTC DateTime never compares equal, even for the same instant. Precision is
			// whole seconds.
			return ((dateTime.Kind == DateTimeKind.Utc) && (this.UnixTime == convertedDateTime.ToUnixTimeSeconds()));
		}

		public bool Equals(long unixTime)
		{
			return this.UnixTime == unixTime;
		}

		//when printing/saving global date times, we must convert it to local and save it so it there is no ambiguity
		//when converting the string back
		public override string ToString()
		{
			var uTime = DateTimeOffset.FromUnixTimeSeconds(UnixTime);
			uTime = uTime.ToLocalTime();
			return uTime.ToString(GlobalParams.DateTimeString);
		}

		public DateTimeOffset ToDateTime()
		{
			return DateTimeOffset.FromUnixTimeSeconds(this.UnixTime).ToLocalTime();
		}
	}
}
