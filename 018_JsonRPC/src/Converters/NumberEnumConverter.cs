/*
 * Reads enum values from either an integer token or a case-insensitive member name, and writes
 * them by handing the boxed enum to the writer.
 */
using System;
using Newtonsoft.Json;

namespace JsonRPC.Converters
{
	/// <summary>
	/// A generic <see cref="Enum"/> to number <see cref="JsonConverter"/>.
	/// </summary>
	public class NumberEnumConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			=> writer.WriteValue((Enum)value);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType)
			{
				case JsonToken.Integer:
					return Enum.ToObject(objectType, reader.Value);
				case JsonToken.String:
					return Enum.Parse(objectType, reader.Value.ToString(), true);
				default:
					// Any other token type, including null, throws here.
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Nullable&lt;TEnum&gt; is not itself an enum type, so nullable enum members are not
		/// matched.
		/// </summary>
		public override bool CanConvert(Type objectType) => objectType.IsEnum;
	}
}
