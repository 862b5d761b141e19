using System;
using System.ComponentModel;
using System.Threading;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.PerformanceSystem.Hardware;

/// <summary>
/// Measures CPU voltages, using CPUID SDKs HWMonitorSDK.
/// </summary>
/// <seealso cref="k_CounterBase" />
internal sealed class SensorCounter
	: k_CounterBase
{
	private enum VoltageRail : uint
	{
		// ReSharper disable InconsistentNaming

		/// <summary>
		/// CPU core voltage
		/// </summary>
		VCORE = 0x00401000,

		/// <summary>
		/// 3.3V rail voltage
		/// </summary>
		V3V3 = 0x00801000,

		/// <summary>
		/// 5V rail voltage
		/// </summary>
		VP5V = 0x00c01000,

		/// <summary>
		/// 12V rail voltage
		/// </summary>
		VP12V = 0x01001000,

		/// <summary>
		/// -5V rail voltage
		/// </summary>
		VM5V = 0x01401000,

		/// <summary>
		/// VBAT battery voltage
		/// </summary>
		VBAT = 0x01801000

		// ReSharper restore InconsistentNaming
	}

	private static int s_lastInformationRefresh;
	private int m_sensorSlot = -1;
	private int m_sensorSubSlot = -1;
	private k_CpuIdSdk.e_SensorClass m_sensorType = k_CpuIdSdk.e_SensorClass.None;
	private k_CpuIdSdk.e_DeviceClass m_deviceClass = k_CpuIdSdk.e_DeviceClass.Unknown;
	private k_CpuIdSdk.e_SensorType? m_sensor;

    /// <summary>
    /// Initializes a new instance of the <see cref="SensorCounter"/> class.
    /// </summary>
    /// <param name="p_lInstanceId">The instance identifier.</param>
    /// <param name="p_counterDefinition">The counter definition.</param>
    public SensorCounter(long p_lInstanceId, ICounterDefinition p_counterDefinition)
        : base(p_lInstanceId, p_counterDefinition)
    {
		m_sensorSlot = -1;
		m_sensorSubSlot = -1;
		m_sensorType = k_CpuIdSdk.e_SensorClass.None;
		m_deviceClass = k_CpuIdSdk.e_DeviceClass.Unknown;
		s_lastInformationRefresh = 0;
	}

    /// <summary>
    /// Refreshes the hardware information.
    /// </summary>
    private static void RefreshHardwareInformation()
	{
        // refresh hardware information every 30s only
        int currentTickCount = Environment.TickCount;

		// uint subtraction ensures correct result when Environment.TickCount overflows after almost 25 days
        if (((uint)currentTickCount - (uint)s_lastInformationRefresh) > 30 * 1000)
		{
			Interlocked.Exchange(ref s_lastInformationRefresh, currentTickCount);
			k_CpuIdSdk.Instance.RefreshInformation();
		}
	}

    #region k_CounterBase Members

    /// <summary>
    /// Gets a value indicating whether this instance is initialized.
    /// </summary>
    /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
    public override bool IsInitialized
		=> (m_sensorSlot != -1) && (m_sensorSubSlot != -1) && (m_sensorType != k_CpuIdSdk.e_SensorClass.None);

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <exception cref="System.Exception">SDK error or no measurement available.</exception>
    public override void Initialize()
	{
		if (k_CpuIdSdk.Instance == null)
			throw new Exception("CpuID SDK not initialized");

		string subject = InitializeFromCounterDefinition();

		m_sensorSlot = -1;
		for (int i = 0, n = k_CpuIdSdk.Instance.GetNumberOfDevices(); i < n; ++i)
		{
			if (k_CpuIdSdk.Instance.GetDeviceClass(i) == m_deviceClass)
			{
				if ((m_sensorType == k_CpuIdSdk.e_SensorClass.Voltage) && (m_sensorSubSlot == -1))
				{
					var sensorType = (k_CpuIdSdk.e_SensorType)Enum.Parse(typeof(VoltageRail), subject);
					if (k_CpuIdSdk.Instance.GetSensorTypeValue(sensorType, ref i, ref m_sensorSubSlot) == k_CpuIdSdk.UNDEFINED_FLOAT_VALUE)
						throw new Exception("SDK error for sensor " + subject);

					m_sensor = sensorType;
				}
				else
				{
					float value = 0.0F;
					if (!k_CpuIdSdk.Instance.GetSensorInfos(i, m_sensorSubSlot, m_sensorType, ref value))
						throw new Exception("SDK error for sensor " + subject);
				}

				m_sensorSlot = i;
				break;
			}
		}

		if (m_sensorSlot == -1)
			throw new Exception("No sensor with device class " + m_deviceClass);
	}

	private string InitializeFromCounterDefinition()
	{
		string[] splitInstanceName = CounterDefinition.InstanceName.Split('\\');

		if (splitInstanceName == null || splitInstanceName.Length <= 0)
			throw new ArgumentException("InstanceName of counter is no tree path.");

		string subject = splitInstanceName.Length < 2 ? null : splitInstanceName[1];

		if (!ParseInstance(CounterDefinition.CounterName, subject, out m_sensorType, out m_sensorSubSlot))
			throw new Exception("Counter name is not a valid hardware sensor");

		if (!ParseParent(splitInstanceName[0], out m_deviceClass, m_sensorType))
			throw new Exception("Instance name is not a valid hardware device");

		return subject;
	}

	private static bool ParseInstance(string p_szCounterName, string p_szInstanceName, out k_CpuIdSdk.e_SensorClass p_sensorType, out int p_iSensorSlot)
	{
		p_sensorType = (k_CpuIdSdk.e_SensorClass)Enum.Parse(typeof(k_CpuIdSdk.e_SensorClass), p_szCounterName);

		if (String.IsNullOrEmpty(p_szInstanceName))
		{
			p_iSensorSlot = 0;
		}
		else if (!int.TryParse(p_szInstanceName, out p_iSensorSlot))
		{
			p_iSensorSlot = -1;
		}

		return true;
	}

	private static bool ParseParent(string p_szInstanceName, out k_CpuIdSdk.e_DeviceClass p_deviceType, k_CpuIdSdk.e_SensorClass p_sensorType)
	{
		switch (p_szInstanceName)
		{
			case "PSU":
				p_deviceType = k_CpuIdSdk.e_DeviceClass.PSU;
				break;

			case "Display adapter":
				p_deviceType = k_CpuIdSdk.e_DeviceClass.DISPLAY_ADAPTER;
				break;

			case "GPU":
				p_deviceType = (p_sensorType == k_CpuIdSdk.e_SensorClass.Fan) ? k_CpuIdSdk.e_DeviceClass.FAN : k_CpuIdSdk.e_DeviceClass.GPU;
				break;

			case "CPU":
				p_deviceType = (p_sensorType == k_CpuIdSdk.e_SensorClass.Voltage) ? k_CpuIdSdk.e_DeviceClass.CORE : k_CpuIdSdk.e_DeviceClass.CPU;
				break;

			case "Harddisks":
				p_deviceType = k_CpuIdSdk.e_DeviceClass.Unknown;
				break;

			default:
				p_deviceType = k_CpuIdSdk.e_DeviceClass.Unknown;
				break;
		}

		return p_deviceType != k_CpuIdSdk.e_DeviceClass.Unknown;
	}

	/// <summary>
	/// Generates the next value of the performance counter.
	/// </summary>
	/// <returns>Next value of the performance counter.</returns>
	public override float NextValue()
	{
        // refresh hardware information every 30s only
        RefreshHardwareInformation();

		float returnValue = -1.0F;

		if (m_sensor.HasValue)
		{
			returnValue = k_CpuIdSdk.Instance.GetSensorTypeValue(
				m_sensor.Value,
				ref m_sensorSlot,
				ref m_sensorSubSlot);

			if (returnValue == k_CpuIdSdk.UNDEFINED_FLOAT_VALUE)
				throw new Win32Exception(/* ERROR_NOT_SUPPORTED */ 50);
		}
		else if (!k_CpuIdSdk.Instance.GetSensorInfos(
			m_sensorSlot,
			m_sensorSubSlot,
			m_sensorType,
			ref returnValue))
		{
			throw new Win32Exception(/* ERROR_NOT_SUPPORTED */ 50);
		}

		return returnValue;
	}

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public override void Dispose()
	{
		m_sensorSlot = -1;
		m_sensorSubSlot = -1;
		m_sensorType = k_CpuIdSdk.e_SensorClass.None;
		m_deviceClass = k_CpuIdSdk.e_DeviceClass.Unknown;

		base.Dispose();
	}

	#endregion
}
