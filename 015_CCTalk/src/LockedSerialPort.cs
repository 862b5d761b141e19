using System;
using System.IO.Ports;
using System.Threading;

namespace CCTalk
{
    public class LockedSerialPort : IDisposable
    {
        private readonly SerialPort port;
        private readonly ReaderWriterLockSlim readerWriterLock;

        public int ReadTimeout { get { return port.ReadTimeout; } set { port.ReadTimeout = value; } }

        public LockedSerialPort(SerialPort port, ReaderWriterLockSlim readerWriterLock)
        {
            this.port = port;
#if !NETMICRO
            this.readerWriterLock = readerWriterLock;
            readerWriterLock.EnterWriteLock();
#endif
        }

        public string PortName { get { return port.PortName; } }

        public void Dispose()
        {
#if !NETMICRO
            readerWriterLock.ExitWriteLock();
#endif
        }

        public void DiscardInBuffer()
        {
            port.DiscardInBuffer();
        }

        public void DiscardOutBuffer()
        {
            port.DiscardOutBuffer();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return port.Read(buffer, offset, count);
        }

        public int ReadByte()
        {
            return port.ReadByte();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            port.Write(buffer, offset, count);
        }
    }
}
