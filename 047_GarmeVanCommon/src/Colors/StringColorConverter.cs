/*
 * Lets Newtonsoft.Json store RgbColor, HslColor and System.Drawing.Color as single color strings.
 * Reading always parses through HslColor.TryParse and then converts to the requested type. Writing
 * emits the HSL string for both custom types and the RgbColor text for Color.
 */
namespace GarmeVan.Common.Colors
{
    using Newtonsoft.Json;
    using System;

    public class StringColorConverter : JsonConverter
    {
        #region methods
        public override bool CanConvert(Type objectType)
        {
            return typeof(RgbColor) == objectType
                || typeof(HslColor) == objectType
                || typeof(System.Drawing.Color) == objectType;
        }

        public override object ReadJson(
			JsonReader reader,
			Type objectType,
			object existingValue,
			JsonSerializer serializer)
		{
			// A JSON null or an unparsable string returns existingValue unchanged rather than
			// failing deserialization.
			if (reader.Value == null)
			{
				return existingValue;
			}

			if (HslColor.TryParse(reader.Value.ToString(), out HslColor color))
			{
				if (typeof(RgbColor) == objectType)
				{
					return color.ToRGB();
				}
				else if (typeof(System.Drawing.Color) == objectType)
				{
					return (System.Drawing.Color)color;
				}

				return color;
			}

			return existingValue;
		}

		public override void WriteJson(
			JsonWriter writer,
			object value,
			JsonSerializer serializer)
		{
			if (value == null)
			{
				// A null value is written as the HtmlColors.Transparent string instead of a JSON
				// null.
				writer.WriteToken(JsonToken.String, HtmlColors.Transparent);
			}
			else if (value is RgbColor rgb)
			{
				writer.WriteToken(JsonToken.String, rgb.ToHSL().ToString());
			}
			else if (value is HslColor hsl)
			{
				writer.WriteToken(JsonToken.String, hsl.ToString());
			}
			else if (value is System.Drawing.Color color)
			{
				writer.WriteToken(JsonToken.String, new RgbColor(color.R, color.G, color.B, color.A).ToString());
			}
		}
        #endregion
    }
}
