using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    /// <summary>Sends one command and collects its responses into Result.</summary>
    public class ExecutingCommandContext<TResult> : CommandContextBase<TResult>
    {
        private readonly bool allowValueMapping;

        public ExecutingCommandContext(ushort address, IDictionary<string, object> parameters, Command<TResult> command,
            TeltemexSerialPort teltemexSerialPort, bool allowValueMapping)
            : base(address, parameters, command, teltemexSerialPort)
        {
            this.allowValueMapping = allowValueMapping;
        }

        public async Task<TResult> Execute()
        {
            var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            using (var readBackHandler = new ReadBackHandler((handler, data) =>
            {
                lock (this)
                {
                    if (Deserialize(data) && IsFinished)
                        finished.TrySetResult(true);
                }
            }))
            {
                teltemexSerialPort.Write(command.ToString(address, parameters, allowValueMapping), readBackHandler);

                if (!IsFinished && await Task.WhenAny(finished.Task, Task.Delay(teltemexSerialPort.CommandTimeOutInMs)).ConfigureAwait(false) != finished.Task)
                {
                    lock (this)
                    {
                        if (!IsFinished && !IsOptionalResponse)
                            throw new TimeoutException($"No response to command '{command.Name}' at address {address} on {teltemexSerialPort.PortName}.");
                    }
                }
            }

            (Result as IErrorCapableResult)?.ThrowErrorWhenInErrorState();
            return Result;
        }
    }
}
