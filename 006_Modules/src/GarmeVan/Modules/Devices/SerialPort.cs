using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Devices;
using JsonRPC;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;

namespace GarmeVan.Modules.Devices;

/// <inheritdoc />
[RPC("garmeVan.io.devices.device.serialPort")]
[Device("SerialPort")]
public class SerialPort : SensorBase<SerialPortConfig, SerialPortSensorData>
{
  private System.IO.Ports.SerialPort _serialPort;
  private SingleTaskProcessor _singleTaskProcessor;
  private readonly object _lock = new();
  private readonly object _subsequentLock = new();
  private readonly List<byte> _receiveBuffer = [];
  private byte[] _termination = [];

  /// <inheritdoc />
  public SerialPort(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
  {
  }

  /// <summary>
  /// Com port number of COM port or 0
  /// </summary>
  [RPC]
  public byte Port { get; private set; }

  /// <inheritdoc />
  protected override void OnStart()
  {
    lock (_lock)
    {
      _singleTaskProcessor = new SingleTaskProcessor(@"Serial port fire event processor");

      _serialPort = new UnboundSerialPortFinder().FindAsync(DeviceConfig.SerialPortFinderConfig).GetAwaiter().GetResult() ?? throw new InvalidOperationException(@"Could not find serial port for " + DeviceRegistrationData.Name + @" with type " + DeviceRegistrationData.Type + @" on any port");
      Port = byte.TryParse(_serialPort.PortName.Replace(@"COM", string.Empty), out var port) ? port : (byte)0;
      _termination = _serialPort.Encoding.GetBytes(_serialPort.NewLine);

      if (!DeviceConfig.ComPort.HasValue && string.IsNullOrEmpty(DeviceConfig.VendorId) && string.IsNullOrEmpty(DeviceConfig.ProductId))
      {
        Logger.Warn(string.Format(@"Started sensor {0} with type {1} on port {2}. If the port is wrong, configure it in the device settings", DeviceRegistrationData.Name, DeviceRegistrationData.Type, Port), null, LogType.Device);
      }
      else
      {
        Logger.Info(string.Format(@"Started sensor {0} with type {1} on port {2}", DeviceRegistrationData.Name, DeviceRegistrationData.Type, Port), null, LogType.Device);
      }

      if (!DeviceConfig.ManualRead)
      {
        _serialPort.DataReceived += DataReceivedHandler;
      }
    }
  }

  /// <inheritdoc />
  protected override void OnStop()
  {
    CloseSerialPort();
  }

  private void CloseSerialPort()
  {
    try
    {
      if (_serialPort != null)
      {
        _serialPort.DataReceived -= DataReceivedHandler;
        _serialPort.Dispose();
      }
      lock (_lock)
      {
        _singleTaskProcessor?.Dispose();
      }
    }
    catch
    {
      // ignored
    }

    lock (_lock)
    {
      Port = 0;
      _serialPort = null;
      _singleTaskProcessor = null;
    }
  }

  private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
  {
    try
    {
      lock (_lock)
      {
        var availableBytes = _serialPort.BytesToRead;
        var buffer = new byte[availableBytes];
        var read = _serialPort.BaseStream.Read(buffer, 0, availableBytes);

        if (read <= 0)
        {
          // port has been closed
          return;
        }

        _receiveBuffer.AddRange(buffer.Take(read));

        var lines = ProcessBytes();
        if (lines.Count > 0)
        {
          HandleLines(lines.ToArray());
        }
      }
    }
    catch (Exception ex)
    {
      Logger.Warn(string.Format(@"Error while receiving data of sensor {0} with type {1}: {2}", DeviceRegistrationData.Name, DeviceRegistrationData.Type, ex.Message), null, LogType.Device);
    }
  }

  private List<string> ProcessBytes()
  {
    var processed = new List<string>(1);

    // no termination
    if (_termination.Length == 0)
    {
      // Processing all data
      var allBytes = _receiveBuffer.ToArray();
      _receiveBuffer.Clear();
      if (allBytes.Length == 0)
      {
        // nothing to process
        return processed;
      }

      var processedData = _serialPort.Encoding.GetString(allBytes);
      processed.Add(processedData);

      // Multiple lines could be processed, that is why we return a list
      return processed;
    }

    while (true)
    {
      var terminationLength = _termination.Length;
      var index = -1;
      var currentTerminationIndex = 0;

      // Check if data contains termination
      for (var i = 0; i < _receiveBuffer.Count; i++)
      {
        if (_receiveBuffer[i] == _termination[currentTerminationIndex])
        {
          // Store first index
          if (currentTerminationIndex == 0)
          {
            index = i;
          }

          currentTerminationIndex++;

          // complete termination found?
          if (currentTerminationIndex == terminationLength)
          {
            break;
          }
        }
        else
        {
          // terminator not found, resetting 
          if (currentTerminationIndex > 0)
          {
            // continue searching right after the previous start
            i = index;
          }
          currentTerminationIndex = 0;
          index = -1;
        }
      }

      // Check if data contains complete termination
      if (index < 0 || currentTerminationIndex != terminationLength)
      {
        // Nothing to process
        break;
      }

      // Process only data up to termination
      var bytes = _receiveBuffer.Take(index).ToArray();

      // Remove everything including termination
      _receiveBuffer.RemoveRange(0, index + terminationLength);

      var data = _serialPort.Encoding.GetString(bytes);
      processed.Add(data);
    }

    return processed;
  }

  private void HandleLines(string[] lines)
  {
    _singleTaskProcessor.Enqueue(Process);

    void Process()
    {
      foreach (var line in lines)
      {
        FireDataGenerated(new SerialPortSensorData
        {
          Data = line
        });
      }
    }
  }

  #region rpc

  /// <summary>
  /// Read current buffer up to terminator
  /// </summary>
  [RPC]
  public string ReadLine()
  {
    return _serialPort.ReadLine();
  }

  /// <summary>
  /// Read bytes up to termination and convert to string
  /// </summary>
  /// <returns>Async converted text</returns>
  [RPC]
  public async Task<string> ReadLineAsync()
  {
    var buffer = new byte[1];
    var result = string.Empty;
    while (true)
    {
      // Read the character
      var read = await _serialPort.BaseStream.ReadAsync(buffer, 0, 1).ConfigureAwait(false);

      if (read == 0)
      {
        continue;
      }

      // Append data
      result += _serialPort.Encoding.GetString(buffer);

      // Check if termination reached
      if (result.EndsWith(_serialPort.NewLine))
      {
        return result.Substring(0, result.Length - _serialPort.NewLine.Length);
      }
    }
  }

  /// <summary>
  /// Read bytes and convert to string using <see cref="SerialPortConfig.Encoding" />
  /// </summary>
  /// <param name="count">Max amount of bytes to read</param>
  /// <returns>Converted text</returns>
  [RPC]
  public string ReadText(int count)
  {
    var bytes = new byte[count];
    var read = _serialPort.BaseStream.Read(bytes, 0, count);

    // Using this read overload, it can happen that an incomplete amount of bytes was read
    return _serialPort.Encoding.GetString(bytes, 0, read);
  }

  /// <summary>
  /// Read bytes and convert to string using <see cref="SerialPortConfig.Encoding" />
  /// </summary>
  /// <param name="count">Max amount of bytes to read</param>
  /// <returns>Async converted text</returns>
  [RPC]
  public async Task<string> ReadTextAsync(int count)
  {
    var bytes = new byte[count];
    var read = await _serialPort.BaseStream.ReadAsync(bytes, 0, count).ConfigureAwait(false);

    // Using this read overload, it can happen that an incomplete amount of bytes was read
    return _serialPort.Encoding.GetString(bytes, 0, read);
  }

  /// <summary>
  /// Write line with the configured encoding
  /// </summary>
  [RPC]
  public void WriteLine(string data)
  {
    _serialPort.WriteLine(data);
  }

  /// <summary>
  /// Write text with the configured encoding
  /// </summary>
  [RPC]
  public void WriteText(string data)
  {
    _serialPort.Write(data);
  }

  /// <summary>
  /// Write bytes
  /// </summary>
  [RPC]
  public void WriteBytes(byte[] data)
  {
    _serialPort.Write(data, 0, data.Length);
  }

  /// <summary>
  /// Read max count bytes
  /// </summary>
  [RPC]
  public byte[] ReadBytes(int count)
  {
    var bytes = new byte[count];
    var read = _serialPort.BaseStream.Read(bytes, 0, count);

    // Using this read overload, it can happen that an incomplete amount of bytes was read
    return bytes.Take(read).ToArray();
  }

  /// <summary>
  /// Read max count bytes async
  /// </summary>
  [RPC]
  public async Task<byte[]> ReadBytesAsync(int count)
  {
    var bytes = new byte[count];
    var read = await _serialPort.BaseStream.ReadAsync(bytes, 0, count).ConfigureAwait(false);

    // Using this read overload, it can happen that an incomplete amount of bytes was read
    return bytes.Take(read).ToArray();
  }

  /// <inheritdoc cref="System.IO.Ports.SerialPort.DiscardInBuffer" />
  [RPC]
  public void DiscardInBuffer()
  {
    _serialPort.DiscardInBuffer();
  }

  /// <inheritdoc cref="System.IO.Ports.SerialPort.DiscardOutBuffer" />
  [RPC]
  public void DiscardOutBuffer()
  {
    _serialPort.DiscardOutBuffer();
  }

  /// <inheritdoc cref="System.IO.Ports.SerialPort.ReadTimeout" />
  [RPC]
  public int ReadTimeout
  {
    get => _serialPort.ReadTimeout;
    set => _serialPort.ReadTimeout = value;
  }

  /// <inheritdoc cref="System.IO.Ports.SerialPort.WriteTimeout" />
  [RPC]
  public int WriteTimeout
  {
    get => _serialPort.WriteTimeout;
    set => _serialPort.WriteTimeout = value;
  }

  #endregion rpc
}

/// <inheritdoc />
public class SerialPortConfig : HardwareSensorConfig
{
  /// <inheritdoc cref="System.IO.Ports.SerialPort.BaudRate" />
  public int BaudRate = 9600;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.DataBits" />
  public int DataBits = 8;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.DiscardNull" />
  public bool DiscardNull;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.DtrEnable" />
  public bool DtrEnable;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.Encoding" />
  public string Encoding = System.Text.Encoding.Default.BodyName;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.Handshake" />
  public Handshake Handshake;

  /// <summary>
  /// Data is only read on request instead of being raised as sensor data when received
  /// </summary>
  public bool ManualRead;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.NewLine" />
  public string NewLine = "\r\n";

  /// <inheritdoc cref="System.IO.Ports.SerialPort.Parity" />
  public Parity Parity;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.ReadBufferSize" />
  public int ReadBufferSize = 4096;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.ReadTimeout" />
  public int ReadTimeout = -1;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.RtsEnable" />
  public bool RtsEnable;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.StopBits" />
  public StopBits StopBits = StopBits.One;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.WriteBufferSize" />
  public int WriteBufferSize = 2048;

  /// <inheritdoc cref="System.IO.Ports.SerialPort.WriteTimeout" />
  public int WriteTimeout = -1;

  /// <summary>
  /// Configuration used to find the serial port
  /// </summary>
  public GarmeVan.Common.SerialPortFinder.SerialPortConfig SerialPortFinderConfig => new()
  {
    BaudRate = BaudRate,
    Parity = Parity,
    DataBits = DataBits,
    StopBits = StopBits,
    NewLine = NewLine,
    Encoding = Encoding,
    Handshake = Handshake,
    RtsEnable = RtsEnable,
    ProductId = ProductId,
    VendorId = VendorId,
    ComPort = ComPort,
    ReadBufferSize = ReadBufferSize,
    WriteBufferSize = WriteBufferSize,
    DiscardNull = DiscardNull,
    DtrEnable = DtrEnable,
    ReadTimeout = ReadTimeout,
    WriteTimeout = WriteTimeout
  };
}
