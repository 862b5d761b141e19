// Stand-in for a ccTalk bus with its peripherals (a device): a pseudo-terminal reachable as "COMn" in the
// working directory, as CCTalk's LockableSerialPort opens it. Frames [dest][len][src][header][data][checksum]
// addressed to a peripheral on the bus are answered by it; a single-wire bus may echo what the master sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CCTalkDevice
{
    public class Bus : IDisposable
    {
        private readonly int master;
        private readonly int slave;
        private readonly Thread reader;
        private volatile bool stopped;

        public Bus(byte comPort, params Peripheral[] peripherals)
        {
            Peripherals = new List<Peripheral>(peripherals);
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
            foreach (var p in Peripherals)
                p.Handle(p.Reply(254)); // compiles the answering path ahead: a master waits only 100 ms while detecting
            reader = new Thread(ReadFrames) { IsBackground = true };
            reader.Start();
        }

        public string LinkPath { get; }

        public List<Peripheral> Peripherals { get; }

        // Single-wire bus: every byte the master sends comes back to it first.
        public bool Echo { get; set; }

        public void Dispose()
        {
            stopped = true;
            reader.Join();
            unlink(LinkPath);
            close(slave);
            close(master);
        }

        private void ReadFrames()
        {
            var frame = new List<byte>();
            var buffer = new byte[256];
            while (!stopped)
            {
                var fds = new PollFd { fd = master, events = 1 };
                if (poll(ref fds, (UIntPtr)1, 50) <= 0)
                {
                    frame.Clear(); // a gap of 50 ms ends a partial frame
                    continue;
                }
                int n = (int)read(master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                frame.AddRange(buffer.Take(n));
                while (frame.Count >= 2 && frame.Count >= frame[1] + 5)
                {
                    byte[] bytes = frame.Take(frame[1] + 5).ToArray();
                    frame.RemoveRange(0, bytes.Length);
                    if (Echo)
                        Send(bytes);
                    Dispatch(bytes);
                }
            }
        }

        private void Dispatch(byte[] bytes)
        {
            byte destination = bytes[0];
            if (destination == 0)
            {
                // Broadcast (always Addition8): address poll answers one raw byte per peripheral after 4 ms x address.
                if (!Peripheral.IsValid(bytes, false))
                    return;
                var header = bytes[3];
                if (header == 253)
                {
                    int waited = 0;
                    foreach (var p in Peripherals.OrderBy(p => p.Address))
                    {
                        Thread.Sleep(Math.Max(0, p.Address * 4 - waited));
                        waited = p.Address * 4;
                        Send(new[] { p.Address });
                    }
                }
                else if (header == 250)
                {
                    var random = new Random();
                    foreach (var p in Peripherals)
                        p.Address = (byte)random.Next(2, 255);
                }
                return;
            }
            foreach (var p in Peripherals.Where(p => p.Address == destination).ToArray())
            {
                byte[] reply = p.Handle(bytes);
                if (reply != null)
                    Send(reply);
            }
        }

        private void Send(byte[] bytes)
        {
            write(master, bytes, (IntPtr)bytes.Length);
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
