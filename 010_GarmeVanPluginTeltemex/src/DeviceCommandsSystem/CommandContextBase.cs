/*
 * Tracks one exchange with a device: it checks that every input parameter was supplied, then
 * accepts incoming frames one at a time against the command's expected responses. Response groups
 * are alternatives; the first matching frame picks a group, and after that only the next response
 * in that group is accepted until the group runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DryIoc;

namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    public abstract class CommandContextBase<TResult>
    {
        protected readonly ushort address;
        protected readonly Command<TResult> command;
        protected readonly TeltemexSerialPort teltemexSerialPort;
        protected readonly IDictionary<string, object> parameters;
        private readonly Dictionary<string, Command<TResult>[]> responseGroups;
        private Command<TResult>[] nextResponseCommands = Array.Empty<Command<TResult>>();
        public TResult Result;

        protected CommandContextBase(ushort address, IDictionary<string, object> parameters, Command<TResult> command,
            TeltemexSerialPort teltemexSerialPort)
        {
            this.teltemexSerialPort = teltemexSerialPort;
            this.address = address;
            // A null dictionary becomes empty, so validation below reports the first missing input
            // parameter instead of failing on null.
            this.parameters = parameters ?? new Dictionary<string, object>();
            this.command = command;
            responseGroups = command.ResponseGroups;
            ValidateParameters();
            Reset();
        }

        private void ValidateParameters()
        {
            // Only InputParameter entries are required; the exception carries the missing key as
            // its parameter name.
            var parameterNames = command.Parameters.OfType<InputParameter>().Select(p => p.Name);

            foreach (var name in parameterNames)
            {
                if (!parameters.ContainsKey(name))
                    throw new ArgumentNullException(name, $"Missing argument '{name}'.");
            }
        }

        protected bool IsFirstResponse { get; private set; }

        protected bool IsFinished { get; private set; }

        protected bool IsOptionalResponse => nextResponseCommands.Any(c => c.IsOptionalResponse);

        protected void Reset()
        {
            // Candidates start as the first response of each group: groups {A, B} and {E} make A
            // and E acceptable.
            nextResponseCommands = responseGroups.Select(g => g.Value.First()).ToArray();
            IsFirstResponse = true;
            IsFinished = nextResponseCommands.Length == 0;

            // Result is only replaced when the type reports one constructor taking no arguments;
            // otherwise it keeps its current value.
            var constructor = typeof(TResult).GetSingleConstructorOrNull();

            if (constructor != null && constructor.GetParameters().Length == 0)
                Result = (TResult) constructor.Invoke(Array.Empty<object>());
        }

        protected virtual bool Deserialize(string data)
        {
            if (IsFinished)
                return false;

            var matchingResponseCommand =
                nextResponseCommands.FirstOrDefault(response => response.HandleIncomingData(address, data, parameters, this));

            if (matchingResponseCommand == null)
                return false;

            IsFirstResponse = false;
            var responseCommandsInGroup = responseGroups[matchingResponseCommand.Group];
            var nextIndex = Array.IndexOf(responseCommandsInGroup, matchingResponseCommand) + 1;

            if (nextIndex >= responseCommandsInGroup.Length)
            {
                IsFinished = true;
                return true;
            }

            // In the example, matching A narrows the candidates to B alone; matching E or B ends
            // the exchange.
            nextResponseCommands = new[] {responseCommandsInGroup[nextIndex]};
            return true;
        }
    }
}
