/*
 * Converts CultureInfo values to and from JSON as the culture's name string. Writing emits Name
 * (for example "de-DE") or a JSON null, and reading rebuilds the culture from that string.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace JsonRPC.Converters
{
	/// <summary>
	/// Serializer and deserializer for the <see cref="CultureInfo"/> class.
	/// </summary>
	public class CultureInfoConverter : JsonConverter
	{
		/// <summary>
		/// IsAssignableFrom also matches subclasses of CultureInfo.
		/// </summary>
		public override bool CanConvert(Type objectType) => typeof(CultureInfo).IsAssignableFrom(objectType);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var cultureInfoCode = (string)serializer.Deserialize(reader, typeof(string));
			if (cultureInfoCode == null)
			{
				return null;
			}

			// An unknown name makes the CultureInfo constructor throw CultureNotFoundException,
			// which leaves ReadJson uncaught.
			return new CultureInfo(cultureInfoCode);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var cultureInfo = (CultureInfo)value;
			
			if (cultureInfo == null)
			{
				writer.WriteNull();
				return;
			}
			
			serializer.Serialize(writer, cultureInfo.Name);
		}
	}
}
