using System;

namespace Torratra.Common
{
	/// <summary>
	/// Save Buffer to ensure save is passed back to appropriate save request.
	/// This ensures a save requestor is protected from malicious/other save responses
	/// while the requestor awaits its save response.
	/// </summary>
	public class SaveBuffer
	{
		public SaveBuffer()
		{
			Created = DateTime.UtcNow;
			// A new Guid per buffer lets a response be matched to the request that created it.
			// Created is in UTC.
			UniqueId = Guid.NewGuid();
		}

		public SaveBuffer(object o)
			: this()
		{
			Object = o;
		}

		public SaveBuffer(string s)
			: this()
		{
			Text = s;
		}

		public Guid UniqueId { get; private set; }

		public DateTime Created { get; private set; }

		public bool Boolean { get; set; }

		public object Object { get; set; }

		public string Text { get; set; }
	}
}
