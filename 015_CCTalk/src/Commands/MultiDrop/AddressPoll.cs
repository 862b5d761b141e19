/*
 * Broadcasts an address poll on a serial bus and collects the single-byte replies of each device
 * that answers, until the line stays silent. Execute holds the port lock for the whole exchange:
 * it writes one frame with an empty data section, then passes the still-locked port to Response,
 * which reads one byte at a time with a timeout that shrinks as addresses rise. A zero first byte
 * is taken as the echo of the sent frame and skipped. Duplicate addresses are then flagged, and
 * the collected devices are returned, or null when none replied.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace CCTalk.Commands.MultiDrop
{
    public static class AddressPoll
    {
        public static Response Execute(LockableSerialPort lockablePort)
        {
            // The context supplies the address, checksum type and encryption key used to build the
            // request frame.
            BroadcastCommandContext context = new BroadcastCommandContext(lockablePort, false);

            // The lock spans both writing and reading, so no other command can use the port
            // between the request and the replies.
            using (LockedSerialPort port = lockablePort.Lock())
            {
                var commandObserverBlock = CommandObserverBlock.Create(Header.AddressPoll, port.PortName, context);
                var requestPacket = new CommandFrame<Header>(context.Address, Header.AddressPoll, Array.Empty<byte>(), commandObserverBlock);
                var requestData = requestPacket.AsBytes(port, context.ChecksumType, context.EncryptionKey);
                port.Write(requestData, 0, requestData.Length);

                var address = new Response(commandObserverBlock);
                address.ReadReplyData(port, context);

                commandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, null);

                // Null, not an empty response, signals that no device answered.
                return address.Devices.Any() ? address : null;
            }
        }

        public class DetectedDevice
        {
            public byte Address;
            public bool AddressCollisionDetected;

            /// <summary>
            /// Clears every flag first so a repeat call starts fresh, then marks each device whose
            /// address occurs more than once. Example: addresses 3, 7, 3 flag both devices with
            /// address 3. The returned sequence is a lazy filter, so it reflects the flags at the
            /// time it is enumerated.
            /// </summary>
            public static IEnumerable<DetectedDevice> DetectAddressCollisions(IEnumerable<DetectedDevice> devices)
            {
                foreach (var device in devices)
                    device.AddressCollisionDetected = false;
                
                foreach (var device in devices
                    .GroupBy(d => d.Address)
                    .Where(g => g.Count() > 1)
                    .SelectMany(g => g))
                    device.AddressCollisionDetected = true;

                return devices.Where(d => d.AddressCollisionDetected);
            }
        }

        public class Response
        {
            private readonly CommandObserverBlock commandObserverBlock;

            public bool EchoDetected { get; private set; }
            public bool AddressCollisionsDetected { get; private set; }
            public DetectedDevice[] Devices { get; private set; } 

            public Response(CommandObserverBlock commandObserverBlock)
            {
                this.commandObserverBlock = commandObserverBlock;
            }

            public void ReadReplyData(LockedSerialPort port, ICommandContext context)
            {
                var devices = new List<DetectedDevice>();
                // The first reply may take up to 1200 ms; each later read uses the shorter timeout
                // set in FindNextDevice.
                port.ReadTimeout = 1200;

                // Null means the echo check has not yet run; it runs only on the first byte
                // received.
                bool? isEcho = null;

                DetectedDevice device;
                // Reading stops at the first timeout, which FindNextDevice turns into null.
                do
                {
                    device = FindNextDevice(port, ref isEcho);
                    if (device != null)
                        devices.Add(device);
                } while (device != null);

                // Any enumerates the lazy result, which is what sets the collision flags on the
                // stored devices.
                AddressCollisionsDetected = DetectedDevice.DetectAddressCollisions(devices).Any();

                EchoDetected = isEcho ?? false;

                Devices = devices.ToArray();

                Thread.Sleep(300); // Give the serial port a break.
            }

            private DetectedDevice FindNextDevice(LockedSerialPort port, ref bool? isEcho)
            {
                try
                {
                    // The int from ReadByte is cast to a byte; a timeout throws and is caught
                    // below.
                    byte deviceAddress = (byte)port.ReadByte();

                    if (isEcho == null)
                        isEcho = CheckIsEcho(ref deviceAddress, port);
                    
                    commandObserverBlock.AddEntry(CommandObserverEntryType.Plain, Frame.ByteArrayToString(new[] { deviceAddress }) ?? "");

                    var result = new DetectedDevice { Address = deviceAddress };
                    
                    // Higher addresses get shorter waits: after address 40 the next read waits
                    // 1200 - 160 = 1040 ms, and after 255 it waits only 180 ms.
                    port.ReadTimeout = 1200 - deviceAddress * 4;

                    return result;
                }
                catch (TimeoutException)
                {
                    // A timeout means no further device replied, which ends the loop in
                    // ReadReplyData; a timeout inside CheckIsEcho also lands here, before isEcho
                    // is set.
                    return null;
                }
            }

            private bool CheckIsEcho(ref byte deviceAddress, LockedSerialPort port)
            {
                // Only a zero first byte is treated as an echo; any other value is taken as a
                // device address.
                if (deviceAddress != 0)
                    return false;
                
                int initialReadTimeout = port.ReadTimeout;

                // The zero plus four more bytes read within 50 ms each make up the five-byte echo
                // that is logged below.
                port.ReadTimeout = 50;
                var buffer = new byte[5];
                buffer[0] = deviceAddress;
                for (int idx = 1; idx < 5; ++idx)
                    buffer[idx] = (byte)port.ReadByte();
                
                commandObserverBlock.AddEntry(CommandObserverEntryType.Plain, Frame.ByteArrayToString(buffer) ?? "");
                
                // The original timeout is restored before the real address is read, so the first
                // device still gets the full wait.
                port.ReadTimeout = initialReadTimeout;
                
                deviceAddress = (byte)port.ReadByte(); // Next byte (should be the actual device address).

                return true;
            }
        }
    }
}
