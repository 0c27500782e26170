/*
 * Writes string values into JSON as they are, not as quoted strings, so a string holding JSON text
 * becomes nested JSON. Reading is turned off.
 */
using Newtonsoft.Json;
using System;

namespace Torratra.Common
{
	public class RawJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Nothing is escaped, so the string must already be valid JSON.
			writer.WriteRawValue(value.ToString());
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(string).IsAssignableFrom(objectType);
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}
	}
}
