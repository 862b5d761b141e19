/*
 * Hands back an already open serial port unchanged as the found device, and yields null for a port
 * that is closed.
 */
using System.IO.Ports;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
    public class UnboundSerialPortFinder : SerialPortFinder<SerialPort>
    {
        protected override Task<SerialPort> GenerateDeviceAsync(SerialPort serialPort, byte comPort)
        {
            if (!serialPort.IsOpen) return Task.FromResult<SerialPort>(null);
            return Task.FromResult(serialPort);
        }
    }
}
