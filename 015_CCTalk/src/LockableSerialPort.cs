using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace CCTalk
{
    public class LockableSerialPort : IDisposable
    {
        public readonly byte ComPort;

        internal bool disposed;

        // ReSharper disable once InconsistentNaming
        private SerialPort port;

        private readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public LockableSerialPort(byte comPort)
        {
            ComPort = comPort;

            port = new SerialPort("COM" + comPort, 9600, Parity.None, 8, StopBits.One);
            port.Open();

            port.DiscardInBuffer();
            port.DiscardOutBuffer();
        }

#if !NETMICRO
        public static byte[] AvailableComPorts { get { return SerialPort.GetPortNames().Select(p => p.StartsWith("COM") && byte.TryParse(p.Remove(0, 3), out var n) ? (byte?)n : null).Where(n => n.HasValue).Select(n => n.Value).ToArray(); } }
#endif


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LockableSerialPort()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Stop();
                }

                disposed = true;
            }
        }

        public void Stop()
        {
            using (Lock()) // make sure that all the other components are finished
            {
                if(port != null)
                {
                    port.Dispose();
                }
                port = null;
            }
        }

        public LockedSerialPort Lock()
        {
            return new LockedSerialPort(port, readerWriterLock);
        }
    }
}
