// Stand-in for a bus of Teltemex retail sensors and actuators (a device) on one serial line: a pseudo-terminal
// reachable as "COMn" in the working directory, as Mono opens new SerialPort("COMn"). It speaks the ASCII line
// protocol (CR LF): the modules on the bus answer D<aaa>B[TYPE] with D<aaa>B[TYPE=<product code>] and
// D<aaa>B[SERIAL] with D<aaa>B[SERIAL=<serial>], answer other requests from their reply table, keep every line
// addressed to them, and send event lines on demand.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TeltemexBus
{
    public class Module
    {
        public Module(ushort address, string productCode, string serial = "SN0001")
        {
            Address = address;
            ProductCode = productCode;
            Serial = serial;
        }

        public ushort Address { get; }

        public string ProductCode { get; }

        public string Serial { get; }

        /// <summary>Answers to requests, by the text between the brackets (e.g. "UID?" -> "TD=UID:04A1B2").</summary>
        public Dictionary<string, string> Replies { get; } = new Dictionary<string, string>();
    }

    public class Bus : IDisposable
    {
        private static readonly Regex Line = new Regex(@"^([A-Z]+?)(\d{3})([A-Z]*)\[(.*)\]$");
        private readonly int master;
        private readonly int slave;
        private readonly Thread reader;
        private readonly List<string> received = new List<string>();
        private volatile bool stopped;

        public Bus(byte comPort, params Module[] modules)
        {
            Modules = modules.ToList();
            master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("no pseudo-terminal");
            var name = new StringBuilder(128);
            ptsname_r(master, name, (IntPtr)name.Capacity);
            slave = open(name.ToString(), 2 | 0x100); // held open so the master never reads EIO
            var termios = new byte[128];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            LinkPath = Path.Combine(Environment.CurrentDirectory, "COM" + comPort);
            unlink(LinkPath);
            if (symlink(name.ToString(), LinkPath) != 0)
                throw new IOException("cannot link " + LinkPath);
            reader = new Thread(ReadLines) { IsBackground = true };
            reader.Start();
        }

        public string LinkPath { get; }

        public List<Module> Modules { get; }

        /// <summary>Sends a line (an event) from a module to the master.</summary>
        public void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            write(master, bytes, (IntPtr)bytes.Length);
        }

        /// <summary>Waits until the master has sent a line that the predicate accepts; returns it, or null after the timeout.</summary>
        public string WaitForLine(Func<string, bool> predicate, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (received)
            {
                while (true)
                {
                    var line = received.FirstOrDefault(predicate);
                    var left = end - DateTime.UtcNow;
                    if (line != null || left <= TimeSpan.Zero)
                        return line;
                    Monitor.Wait(received, left);
                }
            }
        }

        public void Dispose()
        {
            stopped = true;
            reader.Join();
            unlink(LinkPath);
            close(slave);
            close(master);
        }

        private void ReadLines()
        {
            var text = new StringBuilder();
            var buffer = new byte[256];
            while (!stopped)
            {
                var fds = new PollFd { fd = master, events = 1 };
                if (poll(ref fds, (UIntPtr)1, 50) <= 0)
                    continue;
                int n = (int)read(master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                int end;
                while ((end = text.ToString().IndexOf('\n')) >= 0)
                {
                    var line = text.ToString(0, end).TrimEnd('\r');
                    text.Remove(0, end + 1);
                    Handle(line);
                }
            }
        }

        private void Handle(string line)
        {
            var match = Line.Match(line);
            if (!match.Success)
                return;
            var address = ushort.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            var module = Modules.FirstOrDefault(m => m.Address == address);
            if (module == null)
                return; // no module at this address: the line goes unanswered
            lock (received)
            {
                received.Add(line);
                Monitor.PulseAll(received);
            }

            var header = line.Substring(0, line.IndexOf('['));
            var request = match.Groups[4].Value;
            if (request == "TYPE" || request == "SERIAL")
                Send($"{header}[{request}={(request == "TYPE" ? module.ProductCode : module.Serial)}]");
            else if (module.Replies.TryGetValue(request, out var reply))
                Send($"{header}[{reply}]");
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern int ptsname_r(int fd, StringBuilder buf, IntPtr len);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, UIntPtr nfds, int timeout);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern int unlink(string path);
    }
}
