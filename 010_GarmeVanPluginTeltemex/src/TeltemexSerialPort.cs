/*
 * Wraps one serial port shared by a plugin's devices. A background thread reads lines and raises
 * DataReceived, while Write sends a line and can subscribe a ReadBackHandler for the reply. Both
 * run under syncRoot, so a handler is registered before its command goes out, and no line is
 * delivered while a write and its delay are in progress. ExecuteAsync builds an
 * ExecutingCommandContext for each command and runs it either through singleTaskProcessor or on
 * the thread pool.
 */
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Plugin.Teltemex
{
	public class TeltemexSerialPort : IDisposable
	{
		private readonly Plugin plugin;
		private readonly SerialPort serialPort;
		private readonly ILogger logger;
		private readonly object syncRoot = new object();
		private readonly SingleTaskProcessor singleTaskProcessor = new SingleTaskProcessor(nameof(TeltemexSerialPort));
		private volatile bool disposed;

		public TeltemexSerialPort(SerialPort serialPort, Plugin plugin, ILogger logger)
		{
			this.plugin = plugin;
			this.logger = logger;
			this.serialPort = serialPort;
			// SerialPort.DataReceived is never raised under Mono: a reader thread reads the lines on every runtime.
			new Thread(ReadLines) { IsBackground = true, Name = nameof(TeltemexSerialPort) }.Start();
		}

		public string PortName => serialPort.PortName;

		/// <summary>
		/// Strips "COM" and parses the rest: "COM3" gives 3, while "/dev/ttyUSB0" or "COM300" give
		/// 0.
		/// </summary>
		public byte Port => byte.TryParse(PortName.Replace("COM", string.Empty), out byte port) ? port : (byte)0;

		public int CommandTimeOutInMs => plugin.Configuration.CommandTimeoutMs;

		public event DataReceivedEventHandler DataReceived;

		public void Write(string data, ReadBackHandler readBackHandler = null)
		{
			lock (syncRoot)
			{
				if (readBackHandler != null)
				{
					// The handler unsubscribes itself when it closes, so a finished read-back
					// stops receiving lines.
					readBackHandler.OnClosed += () => DataReceived -= readBackHandler.FireDataReceived;
					DataReceived += readBackHandler.FireDataReceived;
				}

				if (plugin.Configuration.LogCommunication)
				{
					logger.Debug("'" + plugin.PluginConfiguration.Name + "' @ " + PortName + " send: " + data, "Teltemex", LogType.Teltemex);
				}

				serialPort.WriteLine(data);
				// Sleeping inside the lock spaces consecutive writes by CommandDelayMs, 125 ms by
				// default, and holds back incoming lines meanwhile.
				Thread.Sleep(plugin.Configuration.CommandDelayMs);
			}
		}

		public void Dispose()
		{
			// Set before the port is closed, so the reader thread, whose ReadLine then fails,
			// exits instead of retrying.
			disposed = true;
			serialPort.Dispose();
		}

		private void ReadLines()
		{
			while (!disposed)
			{
				string data;
				try
				{
					data = serialPort.ReadLine();
				}
				catch (Exception) when (!disposed && serialPort.IsOpen)
				{
					Thread.Sleep(10);
					continue;
				}
				catch (Exception)
				{
					return;
				}

				OnLineReceived(data);
			}
		}

		private void OnLineReceived(string data)
		{
			lock (syncRoot)
			{
				if (plugin.Configuration.LogCommunication)
				{
					logger.Debug("'" + plugin.PluginConfiguration.Name + "' @ " + PortName + " received: " + data, "Teltemex", LogType.Teltemex);
				}

				DataReceived?.Invoke(data);
			}
		}

		internal Task<TResult> ExecuteAsync<TResult>(Command<TResult> command, ushort address, IDictionary<string, object> parameters, bool allowValueMapping)
		{
			var commandContext = new ExecutingCommandContext<TResult>(address, parameters, command, this, allowValueMapping);
			if (!plugin.Configuration.UseSerialCommandQueue)
			{
				// Run on a new thread in order to always be able to await commands
				return Task.Run(() => commandContext.Execute());
			}

			return singleTaskProcessor.Enqueue(() => commandContext.Execute());
		}

		internal async Task<bool> IsSerialPortCompatibleAsync()
		{
			// Any configured COM port, vendor ID or product ID is taken as enough, and no device
			// is contacted.
			var hasConfig = plugin.Configuration.ComPort.HasValue || !String.IsNullOrEmpty(plugin.Configuration.VendorId) || !String.IsNullOrEmpty(plugin.Configuration.ProductId);
			if (hasConfig) return true;

			try
			{
				// Otherwise the port is probed by asking the device at address 1 for its product
				// code; any exception means the port is not compatible.
				await ExecuteAsync(BaseCommands.GetProductCode, 1, null, false).ConfigureAwait(false);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
