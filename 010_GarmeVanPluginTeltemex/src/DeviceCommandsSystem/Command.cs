/*
 * Describes one device command as a header plus an ordered list of parameters, and turns it into
 * the text sent to the device or checks incoming text against it. ToString and HandleIncomingData
 * both build the header through GetHeader, so a request and a matching reply use the same framing.
 * Responses holds further Command objects that CommandContextBase walks through as replies arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Globalization;

namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    public class Command<TResult>
    {
        public string Name;
        public string Group = string.Empty;
        /// <summary>
        /// Parameters starts as an empty array rather than null, so ToString still appends an empty
        /// bracket pair, for example X007A[]; only an explicit null drops the brackets.
        /// </summary>
        public ParameterBase[] Parameters = Array.Empty<ParameterBase>();
        public Command<TResult>[] Responses = Array.Empty<Command<TResult>>();
        public string SubType;
        public string Type;
        public bool UseAddress;
        public bool IsOptionalResponse;

        /// <summary>
        /// Copies each parameter and response through its own Clone, recursing into nested
        /// responses; both arrays must be non-null for Select to run.
        /// </summary>
        public Command<TResult> Clone()
            => new Command<TResult>
            {
                Name = Name,
                Group = Group,
                Parameters = Parameters.Select(p => p.Clone()).ToArray(),
                Responses = Responses.Select(r => r.Clone()).ToArray(),
                SubType = SubType,
                Type = Type,
                UseAddress = UseAddress,
                IsOptionalResponse = IsOptionalResponse,
            };

        /// <summary>
        /// Rebuilt on every read; GroupBy keeps the original order inside each group, which
        /// CommandContextBase relies on to expect responses in sequence.
        /// </summary>
        public Dictionary<string, Command<TResult>[]> ResponseGroups => Responses.GroupBy(r => r.Group)
            .ToDictionary(group => group.Key, group => group.ToArray());

        public string ToString(ushort address, IDictionary<string, object> parameters, bool allowValueMapping)
        {
            if (string.IsNullOrEmpty(Type))
                throw new InvalidOperationException("The value of Type is not valid.");

            var queryBuilder = new StringBuilder(GetHeader(address));

            if (Parameters != null)
            {
                queryBuilder.Append("[");
                queryBuilder.Append(GetParameters(parameters, allowValueMapping));
                queryBuilder.Append("]");
            }

            return queryBuilder.ToString();
        }

        protected string GetParameters(IDictionary<string, object> parameters, bool allowValueMapping)
        {
            if (Parameters == null)
                return string.Empty;

            var parametersBuilder = new StringBuilder();

            foreach (var parameter in Parameters)
            {
                // Pieces are joined with no separator, so the order of Parameters is exactly the
                // order of fields in the text.
                parametersBuilder.Append(parameter.Serialize(parameters, allowValueMapping));
            }

            return parametersBuilder.ToString();
        }

        protected string GetHeader(ushort address)
        {
            if (string.IsNullOrEmpty(Type))
                throw new InvalidOperationException("The value of Type is not valid.");

            var headerBuilder = new StringBuilder();
            headerBuilder.Append(Type);

            if (UseAddress)
            {
                // The address is always three digits: Type X, address 7 and SubType A give X007A.
                headerBuilder.Append(address.ToString("D3", CultureInfo.InvariantCulture));
            }

            if (!string.IsNullOrEmpty(SubType))
            {
                headerBuilder.Append(SubType);
            }

            return headerBuilder.ToString();
        }

        public bool HandleIncomingData(ushort address, string data, IDictionary<string, object> parameters, object context)
        {
            if (string.IsNullOrEmpty(Type))
                throw new InvalidOperationException("The value of Type is not valid.");

            var header = GetHeader(address);
            // One extra character is read for the opening bracket when parameters exist; it is
            // consumed but never compared.
            var headerLength = header.Length + (Parameters != null ? 1 : 0);
            var headerChars = new char[headerLength];
            var reader = new StringReader(data);

            if (reader.Read(headerChars, 0, headerLength) < headerLength)
                return false;

            if (new string(headerChars, 0, header.Length) != header)
                return false;

            // TrimEnd removes every trailing closing bracket, and the rest is read in sequence so
            // each parameter starts where the previous one stopped.
            var parametersData = reader.ReadToEnd().TrimEnd(']');
            reader = new StringReader(parametersData);

            // A frame whose header matches but has no parameter text counts as a match without
            // touching the parameters dictionary.
            if (Parameters == null || parametersData.Length == 0)
                return true;

            foreach (var parameter in Parameters)
            {
                if (!parameter.Deserialize(reader, parameters, context))
                    return false;
            }

            return true;
        }
    }
}
