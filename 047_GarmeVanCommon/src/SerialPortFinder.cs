namespace GarmeVan.Common
{
    using System;
    using System.IO.Ports;
	using System.Threading;
    using System.Threading.Tasks;

	public static class SerialPortFinder
    {
        public class SerialPortConfig : IDeviceIdentificator
        {
            private int baudRate = 9600;
            private int dataBits = 8;
            private string encoding = "1252";
            private Handshake handshake;
            private string newLine = "\r\n";
            private Parity parity;
            private bool rtsEnable;
            private StopBits stopBits = StopBits.One;
            private int readBufferSize = 4096;
            private int writeBufferSize = 2048;
            private bool dtrEnable;
            private bool discardNull;
            private int readTimeout = -1;
            private int writeTimeout = -1;
            private string vendorId;
            private string productId;
            private byte? comPort;

            public int BaudRate { get => this.baudRate; set => this.baudRate = value; }

            public int DataBits { get => this.dataBits; set => this.dataBits = value; }

            public string Encoding { get => this.encoding; set => this.encoding = value; }

            public Handshake Handshake { get => this.handshake; set => this.handshake = value; }

            public string NewLine { get => this.newLine; set => this.newLine = value; }

            public Parity Parity { get => this.parity; set => this.parity = value; }

            public bool RtsEnable { get => this.rtsEnable; set => this.rtsEnable = value; }

            public StopBits StopBits { get => this.stopBits; set => this.stopBits = value; }

            public int ReadBufferSize { get => this.readBufferSize; set => this.readBufferSize = value; }

            public int WriteBufferSize { get => this.writeBufferSize; set => this.writeBufferSize = value; }

            public bool DtrEnable { get => this.dtrEnable; set => this.dtrEnable = value; }

            public bool DiscardNull { get => this.discardNull; set => this.discardNull = value; }

            public int ReadTimeout { get => this.readTimeout; set => this.readTimeout = value; }

            public int WriteTimeout { get => this.writeTimeout; set => this.writeTimeout = value; }

            public string VendorId { get => this.vendorId; set => this.vendorId = value; }

            public string ProductId { get => this.productId; set => this.productId = value; }

            public byte? ComPort { get => this.comPort; set => this.comPort = value; }
        }
    }

	/// <summary>
	/// SerialPortFinder for serial port based device (rfid, nfc, ..).
	/// </summary>
	/// <typeparam name="TDeviceResult">Device handle type returned in result.</typeparam>
    public abstract class SerialPortFinder<TDeviceResult> where TDeviceResult : class
    {
        /// <summary>
        /// Process serial port for compatibility.
        /// </summary>
        /// <param name="serialPort">Serial port to process.</param>
        /// <param name="comPort">Port number.</param>
        /// <returns>Device specific result.</returns>
        protected abstract Task<TDeviceResult> GenerateDeviceAsync(SerialPort serialPort, byte comPort);

        // single timer interrupt occurs on each com port - multiple interrupts result in timeout to disconnect during serial read for device specific retry
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Looks for serial port based device.
        /// </summary>
        /// <param name="config">Serial port identification.</param>
        /// <returns>Device result.</returns>
        public async Task<TDeviceResult> FindAsync(SerialPortFinder.SerialPortConfig config)
        {
            // only once at a time - see semaphore slim info
            await _semaphoreSlim.WaitAsync();
            try
            {
                var ports = DeviceHelper.GetComPorts(config);

                // check each com device
                foreach (var port in ports)
                {
                    // identification parameters
                    var com = new SerialPort
                    {
                        PortName = $@"COM{port}",
                        BaudRate = config.BaudRate,
                        Parity = config.Parity,
                        DataBits = config.DataBits,
                        StopBits = config.StopBits,
                        NewLine = config.NewLine,
                        Encoding = System.Text.Encoding.GetEncoding(config.Encoding),
                        Handshake = config.Handshake,
                        RtsEnable = config.RtsEnable,
                        ReadBufferSize = config.ReadBufferSize,
                        WriteBufferSize = config.WriteBufferSize,
                        DtrEnable = config.DtrEnable,
                        ReadTimeout = config.ReadTimeout,
                        WriteTimeout = config.WriteTimeout,
                    };

                    // Mono's SerialPort implements no DiscardNull setter; false is the default anyway
                    if (config.DiscardNull)
                        com.DiscardNull = true;

                    // do possible device identification
                    try
                    {
                        com.Open();

                        // launch device specific process
                        var device = await this.GenerateDeviceAsync(com, port).ConfigureAwait(false);

                        // Identify by returning device structure/handle
                        if (device != null)
                        {
                            // reset buffer up until now due to noise etc
                            com.DiscardInBuffer();

                            return device;
                        }

                        // not the device, release the port
                        com.Dispose();
                    }
                    catch
                    {
                        // make sure to properly dispose com object
                        com.Dispose();
                    }
                }

                // nothing found
                return null;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
