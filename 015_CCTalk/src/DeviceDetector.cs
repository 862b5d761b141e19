using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CCTalk.Commands.MultiDrop;
using CCTalk.Devices;

namespace CCTalk;

/// <summary>
/// Describes the settings and filtering to use when detecting CCTalk peripheral devices.
/// </summary>
public class DeviceDetectionSettings
{
    /// <summary>
    /// Gets or sets an optional device address to look for.
    /// </summary>
    public byte? Address { get; set; }

    /// <summary>
    /// Gets or sets an optional COM port to look for devices on.
    /// </summary>
    public byte? ComPort { get; set; }

    /// <summary>
    /// Gets or sets an optional CCTalk encryption key. Required to peripheral devices which uses eSSP (encrypted session).
    /// </summary>
    public int? EncryptionKey { get; set; }

    /// <summary>
    /// Gets an optional value describing what the equipment category of the
    /// device must match.
    /// </summary>
    public string EquipmentCategory { get; set; }

    /// <summary>
    ///     Checks whether a <see cref="CCTalk.Devices.Device"/> instance matches
    ///     the data contained in this class.
    /// </summary>
    /// <returns>
    ///     True, if <paramref name="device"/> matches the data in this object,
    ///     otherwise false.
    /// </returns>
    public bool Matches(Device device)
    {
        if (!device.DetectFunctionalSettings(EncryptionKey))
        {
            return false;
        }

        if (ComPort != device.Port.ComPort)
        {
            return false;
        }

        if (Address is not null && device.Address != Address)
        {
            return false;
        }

        if (EquipmentCategory is not null && device.EquipmentCategory != EquipmentCategory)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates a copy of this detection settings object which has the specified COM port.
    /// </summary>
    /// <param name="comPort">
    /// The COM port to use.
    /// </param>
    /// <returns>
    /// A clone of this object, but with the specified COM port.
    /// </returns>
    internal DeviceDetectionSettings ForPort(byte comPort)
    {
        return new DeviceDetectionSettings
        {
            ComPort = comPort,
            Address = Address,
            EncryptionKey = EncryptionKey,
            EquipmentCategory = EquipmentCategory,
        };
    }
}

/// <summary>
/// Contains the result of a CCTalk peripheral device detection attempt.
/// </summary>
public class DeviceDetectionResult
{
    /// <summary>
    ///     Array with all peripheral devices successfully detected.
    /// </summary>
    public Device[] Devices;

    /// <summary>
    ///     The <see cref="CCTalk.PortDetectionResult"/> object containing
    ///     the details of the attempt to detect devices on the specified port.
    /// </summary>
    /// <remarks>
    /// This field will be null if the detection was performed for all ports,
    /// not a specific port.
    /// </remarks>
    public PortDetectionResult PortDetectionResult;
}

/// <summary>
/// Detects CCTalk peripheral devices.
/// </summary>
public class DeviceDetector : IDisposable
{
    /// <summary>
    /// Cached results per port.
    /// </summary>
    private readonly Dictionary<byte, PortDetectionResult> cachedResults = new Dictionary<byte, PortDetectionResult>();

    /// <summary>
    /// Object for synchronizing access to the detector API.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    ///     Gets or sets a value describing whether the address should be recalculated
    ///     on devices which report the same address as another device.
    /// </summary>
    /// <remarks>
    /// If this is false, address collisions will be ignored and only the unique addresses
    /// will be reported.
    /// </remarks>
    public bool ResolveAddressCollisions { get; set; }

    /// <summary>
    ///     Disposes all COM port and device instances created during device detection.
    /// </summary>
    public void Dispose()
    {
        lock (syncRoot)
        {
            foreach (var detectionResult in cachedResults.Values)
            {
                detectionResult.Dispose();
            }

            cachedResults.Clear();
        }
    }

    /// <summary>
    /// Detect one or more CCTalk peripheral devices.
    /// </summary>
    /// <param name="settings">
    /// The settings to use when performing the detection.
    /// </param>
    /// <returns>
    /// A <see cref="DeviceDetectionResult"/> containing the result of the detection.
    /// </returns>
    public DeviceDetectionResult Detect(DeviceDetectionSettings settings)
    {
        PortDetectionResult result;
        if (!settings.ComPort.HasValue)
        {
            byte[] comPorts = LockableSerialPort.AvailableComPorts;

            var devices = new List<Device>();
            foreach (byte comPort in comPorts)
            {
                DeviceDetectionResult subResult = this.Detect(settings.ForPort(comPort));
                devices.AddRange(subResult.Devices);
            }

            return new DeviceDetectionResult { Devices = devices.ToArray(), PortDetectionResult = null };
        }

        lock (syncRoot)
        {
            if (!cachedResults.TryGetValue(settings.ComPort.Value, out result))
            {
                result = new PortDetectionResult(settings.ComPort.Value, settings.EncryptionKey, ResolveAddressCollisions);
                cachedResults.Add(settings.ComPort.Value, result);
            }
        }

        return new DeviceDetectionResult
                   {
                       Devices = result.Detect(settings),
                       PortDetectionResult = result,
                   };
    }

    /// <summary>
    /// Detects CCTalk peripheral devices listening on a specified COM port.
    /// </summary>
    /// <param name="comPort">
    /// The COM port to detect peripheral devices on.
    /// </param>
    /// <param name="encryptionKey">
    /// An optional CCTalk encryption key. If specified, this key will be used to attempt
    /// to detect Encrypted eSSP-based equipment.
    /// </param>
    /// <returns>
    /// A <see cref="PortDetectionResult"/> object with the result of the detection.
    /// </returns>
    public PortDetectionResult Detect(byte comPort, int? encryptionKey = null)
    {
        PortDetectionResult result;

        lock (syncRoot)
        {
            if (!cachedResults.TryGetValue(comPort, out result))
            {
                result = new PortDetectionResult(comPort, encryptionKey, ResolveAddressCollisions);
                cachedResults.Add(comPort, result);
            }
        }

        result.Scan().GetAwaiter().GetResult();

        return result;
    }
}

/// <summary>
/// Contains details about the detection attempt on a specific COM port.
/// May not contain any devices, if they were not detected.
/// </summary>
public class PortDetectionResult : IDisposable
{
    /// <summary>
    /// Whether to attempt to resolve address collisions (see <see cref="AddressCollisionResolver"/>)
    /// </summary>
    private readonly bool resolveAddressCollisions;

    /// <summary>
    /// List of successfully detected devices.
    /// </summary>
    private readonly List<Device> devicesList = new List<Device>();

    /// <summary>
    /// Lock object.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// Task for a port scanning operation that may be currently active.
    /// </summary>
    private Task scanTask;

    /// <summary>
    /// Initializes a new instance of the <see cref="PortDetectionResult"/>
    /// </summary>
    /// <param name="comPort">
    /// The COM Port the result relates to.
    /// </param>
    /// <param name="encryptionKey">
    /// An optional CCTalk encryption key. If specified, this key will be used to attempt
    /// to detect Encrypted eSSP-based equipment.
    /// </param>
    /// <param name="resolveAddressCollisions">
    ///     Determines whether to attempt to re-address devices reporting the same address as another device.
    /// </param>
    internal PortDetectionResult(byte comPort, int? encryptionKey, bool resolveAddressCollisions)
    {
        this.resolveAddressCollisions = resolveAddressCollisions;
        this.ComPort = comPort;
        this.EncryptionKey = encryptionKey;
    }

    /// <summary>
    /// Gets an array of <see cref="Device"/> instances which were detected on the COM port.
    /// </summary>
    public Device[] Devices
    {
        get
        {
            lock (this.devicesList)
            {
                return this.devicesList.ToArray();
            }
        }
    }

    /// <summary>
    /// Gets an optional value describing whether an echo of the sent bytes was detected on the COM port.
    /// If this property has no value, no response was received from the COM port.
    /// </summary>
    public bool? IsEcho { get; private set; }

    /// <summary>
    /// Gets the <see cref="LockableSerialPort"/> instance included in the detection.
    /// </summary>
    public LockableSerialPort Port { get; private set; }

    /// <summary>
    /// Gets the COM port the result relates to.
    /// </summary>
    public byte ComPort { get; }

    /// <summary>
    /// Gets a value indicating whether devices were detected on the COM port.
    /// </summary>
    public bool HasDevices => Devices.Length != 0;

    /// <summary>
    /// Gets an optional CCTalk encryption key.
    /// </summary>
    public int? EncryptionKey { get; }

    /// <summary>
    /// Disposes the detection result, closing the COM port, and disposing all detected
    /// device instances.
    /// </summary>
    public void Dispose()
    {
        lock (syncRoot)
        {
            scanTask?.GetAwaiter().GetResult();
            Port?.Dispose();
            Port = null;

            foreach (var device in Devices)
            {
                device.Dispose();
            }

            devicesList.Clear();
            IsEcho = false;
        }
    }

    /// <summary>
    /// Attempts to open the COM port.
    /// </summary>
    /// <returns>
    /// True, if the port was opened successfully, otherwise false.
    /// </returns>
    private bool TryOpenPort()
    {
        lock (syncRoot)
        {
            if (Port is not null)
            {
                return true;
            }

            try
            {
                Port = new LockableSerialPort(ComPort);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Scans the COM port for peripheral devices.
    /// </summary>
    public Task Scan()
    {
        lock (syncRoot)
        {
            if (scanTask is not null)
            {
                return scanTask;
            }

            if (!TryOpenPort())
            {
                scanTask = Task.CompletedTask;
                return scanTask;
            }

            scanTask =
                Task.Run(
                         () =>
                         {
                             try
                             {
                                 AddressPoll.Response response = AddressPoll.Execute(Port);

                                 if (response is null)
                                 {
                                     Port.Dispose();
                                     Port = null;
                                     return;
                                 }

                                 IsEcho = response.EchoDetected;

                                 AddressPoll.DetectedDevice[] deviceAddresses = response.Devices;
                                 if (resolveAddressCollisions)
                                 {
                                     AddressCollisionResolver.Resolve(new BroadcastCommandContext(Port, response.EchoDetected), ref deviceAddresses);
                                 }

                                 //	Add the detected devices which are not yet in the list
                                 foreach (var detectedDevice in deviceAddresses)
                                 {
                                     lock (devicesList)
                                     {
                                         if (devicesList.All(d => d.Address != detectedDevice.Address))
                                         {
                                             devicesList.Add(new Device(Port, IsEcho, detectedDevice.Address, EncryptionKey));
                                         }
                                     }
                                 }

                                 if (HasDevices)
                                 {
                                     return;
                                 }

                                 Port.Dispose();
                                 Port = null;
                             }
                             catch (Exception)
                             {
                                 Port?.Dispose();
                                 Port = null;
                             }
                         });

            return scanTask;
        }
    }

    /// <summary>
    /// Detects a specific type of CCTalk peripheral device.
    /// </summary>
    /// <param name="settings">
    /// The settings to use when performing the detection.
    /// </param>
    /// <returns>
    /// An array of <see cref="Device"/> instances which match
    /// the specified <paramref name="settings"/>.
    /// </returns>
    public Device[] Detect(DeviceDetectionSettings settings)
    {
        var detectedDevices = new List<Device>();

        //	If Address is specified, just check if we have a device with that address
        //	and re-detect its functional settings.
        if (settings.Address.HasValue)
        {
            lock (syncRoot)
            {
                lock (devicesList)
                {
                    TryOpenPort();
                    if (Port is null)
                    {
                        return Array.Empty<Device>();
                    }

                    Device device = Devices.FirstOrDefault(d => d.Address == settings.Address);
                    if (device is null)
                    {
                        device = new Device(Port, null, settings.Address.Value, settings.EncryptionKey);
                        if (!device.DetectFunctionalSettings(settings.EncryptionKey))
                        {
                            return Array.Empty<Device>();
                        }
                        devicesList.Add(device);
                    }

                    return settings.Matches(device) ? new[] { device } : Array.Empty<Device>();
                }
            }
        }

        this.Scan().GetAwaiter().GetResult();

        detectedDevices.AddRange(Devices.Where(settings.Matches));

        return detectedDevices.ToArray();
    }
}
