using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    /// <summary>One piece of a command's parameter text: a literal or a value token.</summary>
    public abstract class ParameterBase
    {
        public ParameterBase Clone() => (ParameterBase)MemberwiseClone();

        public abstract string Serialize(IDictionary<string, object> parameters, bool allowValueMapping);

        public abstract bool Deserialize(StringReader reader, IDictionary<string, object> parameters, object context);
    }

    /// <summary>Text written as it is and read by matching it.</summary>
    public class LiteralParameter : ParameterBase
    {
        public string Text;

        public override string Serialize(IDictionary<string, object> parameters, bool allowValueMapping) => Text;

        public override bool Deserialize(StringReader reader, IDictionary<string, object> parameters, object context)
        {
            var buffer = new char[Text.Length];
            return reader.Read(buffer, 0, buffer.Length) == buffer.Length && new string(buffer) == Text;
        }
    }

    /// <summary>A value in one of the formats D (variable decimal), Dn (n digits), Hn (n hex digits), S (rest of line), Sn (n characters).</summary>
    public abstract class ValueParameter : ParameterBase
    {
        public string Format;

        protected bool IsText => Format.StartsWith("S", StringComparison.Ordinal);

        protected bool IsHex => Format.StartsWith("H", StringComparison.Ordinal);

        protected int Width => Format.Length > 1 ? int.Parse(Format.Substring(1), CultureInfo.InvariantCulture) : 0;

        protected string Write(object value)
        {
            if (IsText)
                return Convert.ToString(value, CultureInfo.InvariantCulture);

            var number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return number.ToString((IsHex ? "X" : "D") + Width, CultureInfo.InvariantCulture);
        }

        protected bool TryRead(StringReader reader, out object value)
        {
            value = null;
            var text = new StringBuilder();

            if (IsText && Width == 0)
                text.Append(reader.ReadToEnd());
            else if (Width > 0)
            {
                var buffer = new char[Width];
                if (reader.Read(buffer, 0, Width) < Width)
                    return false;
                text.Append(buffer);
            }
            else
            {
                while (reader.Peek() >= 0 && char.IsDigit((char)reader.Peek()))
                    text.Append((char)reader.Read());
            }

            if (IsText)
            {
                value = text.ToString();
                return true;
            }

            if (long.TryParse(text.ToString(), IsHex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out var number))
            {
                value = number;
                return true;
            }

            return false;
        }

        protected static object ConvertTo(object value, Type type)
        {
            if (type == typeof(object) || value == null)
                return value is long number && number <= int.MaxValue ? (object)(int)number : value;

            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>{in:name:FMT[:min:max[:mapMin:mapMax]]}: a value handed in by the caller under its name.</summary>
    public class InputParameter : ValueParameter
    {
        public string Name;
        public double? Min, Max, MapMin, MapMax;

        public override string Serialize(IDictionary<string, object> parameters, bool allowValueMapping)
        {
            if (!parameters.TryGetValue(Name, out var value))
                throw new ArgumentNullException(Name, $"Missing argument '{Name}'.");

            if (IsText)
                return Write(value);

            var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);

            if (allowValueMapping && MapMin.HasValue && MapMax.HasValue && number >= MapMin && number <= MapMax)
                number = Min.Value + (number - MapMin.Value) * (Max.Value - Min.Value) / (MapMax.Value - MapMin.Value);

            number = Math.Round(number);

            if ((Min.HasValue && number < Min) || (Max.HasValue && number > Max))
                throw new ArgumentOutOfRangeException(Name, value, $"'{Name}' must be between {Min} and {Max}.");

            return Write((long)number);
        }

        public override bool Deserialize(StringReader reader, IDictionary<string, object> parameters, object context)
        {
            if (!TryRead(reader, out var value))
                return false;

            if (parameters.TryGetValue(Name, out var expected) && expected != null)
                return string.Equals(Convert.ToString(expected, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture));

            parameters[Name] = value;
            return true;
        }
    }

    /// <summary>{out:*:FMT} sets the context's Result, {out:Field:FMT} sets that field of the Result.</summary>
    public class OutputParameter : ValueParameter
    {
        public string Field;

        public override string Serialize(IDictionary<string, object> parameters, bool allowValueMapping) => string.Empty;

        public override bool Deserialize(StringReader reader, IDictionary<string, object> parameters, object context)
        {
            if (!TryRead(reader, out var value))
                return false;

            var resultField = context.GetType().GetField("Result");

            if (Field == "*")
            {
                resultField.SetValue(context, ConvertTo(value, resultField.FieldType));
                return true;
            }

            var result = resultField.GetValue(context);
            var field = result.GetType().GetField(Field);
            field.SetValue(result, ConvertTo(value, field.FieldType));
            return true;
        }
    }
}
