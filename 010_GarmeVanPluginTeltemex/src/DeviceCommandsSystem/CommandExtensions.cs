using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    public static class CommandExtensions
    {
        private const string AddressPlaceholder = "{Address}";
        private static readonly Regex Token = new Regex(@"\{(in|out):([^}]*)\}");

        public static Command<TResult> WithName<TResult>(this Command<TResult> command, string name)
        {
            command.Name = name;
            return command;
        }

        /// <summary>"X{Address}S": Type "X", the address, SubType "S"; a header without {Address} is the Type alone.</summary>
        public static Command<TResult> WithHeader<TResult>(this Command<TResult> command, string header)
        {
            var index = header.IndexOf(AddressPlaceholder, StringComparison.Ordinal);
            command.UseAddress = index >= 0;
            command.Type = index >= 0 ? header.Substring(0, index) : header;
            command.SubType = index >= 0 ? header.Substring(index + AddressPlaceholder.Length) : null;
            return command;
        }

        public static Command<TResult> WithParameter<TResult>(this Command<TResult> command, string parameter)
        {
            var parameters = new List<ParameterBase>(command.Parameters);
            var position = 0;

            foreach (Match match in Token.Matches(parameter))
            {
                if (match.Index > position)
                    parameters.Add(new LiteralParameter { Text = parameter.Substring(position, match.Index - position) });

                var parts = match.Groups[2].Value.Split(':');

                if (match.Groups[1].Value == "out")
                {
                    parameters.Add(new OutputParameter { Field = parts[0], Format = parts[1] });
                }
                else
                {
                    double? Part(int i) => parts.Length > i ? double.Parse(parts[i], CultureInfo.InvariantCulture) : (double?)null;
                    parameters.Add(new InputParameter { Name = parts[0], Format = parts[1], Min = Part(2), Max = Part(3), MapMin = Part(4), MapMax = Part(5) });
                }

                position = match.Index + match.Length;
            }

            if (position < parameter.Length)
                parameters.Add(new LiteralParameter { Text = parameter.Substring(position) });

            command.Parameters = parameters.ToArray();
            return command;
        }

        /// <summary>Appends a response to the same command instance (callers rely on the mutation).</summary>
        public static Command<TResult> WithResponse<TResult>(this Command<TResult> command, Command<TResult> response)
        {
            command.Responses = command.Responses.Concat(new[] { response }).ToArray();
            return command;
        }

        public static Command<TResult> AsGroup<TResult>(this Command<TResult> command, string group)
        {
            command.Group = group;
            return command;
        }

        public static Command<TResult> AsOptional<TResult>(this Command<TResult> command)
        {
            command.IsOptionalResponse = true;
            return command;
        }
    }
}
