/*
 * Wraps a native hardware-monitoring SDK, loaded as a 32- or 64-bit DLL chosen by process bitness,
 * behind a lazily created singleton. Every call first resolves its native function: GetF turns a
 * private delegate type into an interface code, asks the DLL's exported QueryInterface for a
 * pointer, and marshals that pointer into the delegate, with no caching between calls. The
 * constructor creates the native object, initializes it with all feature flags and records its
 * version. Callers then enumerate devices and sensors, or read a sensor by type. Dispose closes
 * and destroys the native object and zeroes its handle.
 */
using System;
using System.Runtime.InteropServices;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Longinus.Client.PerformanceSystem.Hardware;

/// <summary>
/// Native object handle and version are per instance, but all access goes through the static
/// Instance property because the constructor is private.
/// </summary>
public class k_CpuIdSdk : IDisposable
{

    #region Enums

    /// <summary>
    /// GetF parses these member names from delegate type names with the trailing "Delegate"
    /// removed, so each name must match a delegate below exactly. The value is the code handed to
    /// QueryInterface.
    /// </summary>
    public enum e_FunctionType : uint
    {
        CreateInstance = 0x5E80BD01,
        DestroyInstance = 0xD8BBB177,
        Init = 0x6168C2D1,
        Init2 = 0x17A62F4C,
        Close = 0xAA27544E,
        RefreshInformation = 0x952D2A5A,
        GetDllVersion = 0xE7C7CF8F,
        GetNumberOfDevices = 0x5BEAB7D5,
        GetDeviceName = 0x9CF939F2,
        GetDeviceClass = 0x7494E929,
        GetNumberOfSensors = 0x96832D06,
        GetSensorInfos = 0x95012A02,
        GetSensorTypeValue = 0xC87190E3,
    }


    /// <summary>
    /// Bits 12 to 15 of each value hold the matching e_SensorClass code, and the top two bits
    /// select a CPU index. For example, TemperatureCPU2 = CPU2 (0x80000000) | TemperatureProcessor
    /// (0x00402000) = 0x80402000.
    /// </summary>
    public enum e_SensorType : uint
    {
        VoltageCORE        = 0x00401000,
        Voltage3V3         = 0x00801000,
        VoltageP5V         = 0x00C01000,
        VoltageP12V        = 0x01001000,
        VoltageM5V         = 0x01401000,
        VoltageM12V        = 0x01801000,
        Voltage5VSB        = 0x01C01000,
        VoltageDRAM        = 0x02001000,
        VoltageCpuUncore   = 0x04801000,
        TemperatureProcessor  = 0x00402000,
        TemperatureVREG       = 0x00802000,
        TemperatureDRAM       = 0x00C02000,
        TemperaturePCH        = 0x01002000,
        TemperatureGPU        = 0x01402000,
        TemperatureCPU_DTS    = 0x01802000,
        TemperatureCpuVrm     = 0x03002000,
        FanCPU                = 0x00403000,
        FanGPU                = 0x01803000,
        PowerCPU              = 0x00405000,
        PowerCORE             = 0x00805000,
        PowerCPU_GT           = 0x00C05000,
        PowerGPU              = 0x01805000,
        UtilizationCPU               = 0x0040E000,
        UtilizationGPU               = 0x0180E000,
        UtilizationPhysicalMemory    = 0x01C0E000,
        UtilizationVirtualMemoty     = 0x0200E000,
        /// <summary>
        /// CPU index masks meant to be OR-ed onto a sensor value, not used as sensor types on their
        /// own.
        /// </summary>
        CPU0 = 0x00000000,
        CPU1 = 0x40000000,
        CPU2 = 0x80000000,
        CPU3 = 0xC0000000,
        /// <summary>
        /// The CPU0 entries share their values with VoltageCORE, TemperatureProcessor and FanCPU,
        /// so ToString on those values may print either name.
        /// </summary>
        VoltageCPU0            = 0x00401000,
        VoltageCPU1            = 0x40401000,
        VoltageCPU2            = 0x80401000,
        VoltageCPU3            = 0xC0401000,
        TemperatureCPU0        = 0x00402000,
        TemperatureCPU1        = 0x40402000,
        TemperatureCPU2        = 0x80402000,
        TemperatureCPU3        = 0xC0402000,
        FanCPU0                = 0x00403000,
        FanCPU1                = 0x40403000,
        FanCPU2                = 0x80403000,
        FanCPU3                = 0xC0403000,
    }


    [Flags]
    public enum e_InitConfigFlags
    {
        ACPI               = 0x00000010,
        SMBUS              = 0x00000040,
        Storage            = 0x00000100,
        Graphics           = 0x00000200,
        HWMonitoring       = 0x00000400,
        Processor          = 0x00000800,
        /// <summary>
        /// Sets every bit below the sign bit, so it covers each flag listed above.
        /// </summary>
        Everything         = 0x7FFFFFFF
    }

    /// <summary>
    /// Init2 writes one of these through its ref parameter; GetInitErrorMessage matches single
    /// values only, so a combination of bits falls to its default case.
    /// </summary>
    [Flags]
    public enum e_InitError
    {
        NoError            = 0x00000000,
        TrialVersion       = 0x00000001,
        Driver             = 0x00000002,
        VM_Running         = 0x00000004,
        Locked             = 0x00000008
    }

    [Flags]
    public enum e_DeviceClass
    {
        Unknown            = 0x00000000,
        PCI                = 0x00000001,
        SMBUS              = 0x00000002,
        PROCESSOR          = 0x00000004,
        LPCIO              = 0x00000008,
        DRIVE              = 0x00000010,
        DISPLAY_ADAPTER    = 0x00000020,
        HID                = 0x00000040,
        BATTERY            = 0x00000080,
        EVBOT              = 0x00000100,
        NETWORK            = 0x00000200,
        MAINBOARD          = 0x00000400,
        MEMORY_MODULE      = 0x00000800,
        PSU                = 0x00001000,
        // Used by SensorCounter; their values are not in the code.
        FAN                = 0x00002000,
        GPU                = 0x00004000,
        CORE               = 0x00008000,
        CPU                = 0x00010000,
        TYPE_MASK          = 0x7FFFFFFF
    }


    /// <summary>
    /// Despite [Flags], these are sequential codes rather than independent bits: Voltage |
    /// Temperature yields 0x3000, which is Fan. Pass one class at a time.
    /// </summary>
    [Flags]
    public enum e_SensorClass
    {
        None               = 0x00000000,
        Voltage            = 0x00001000,
        Temperature        = 0x00002000,
        Fan                = 0x00003000,
        Current            = 0x00004000,
        Power              = 0x00005000,
        Fan_PWM            = 0x00006000,
        Pump_PWM           = 0x00007000,
        WaterLevel         = 0x00008000,
        Position           = 0x00009000,
        Capacity           = 0x0000A000,
        OpenCase           = 0x0000B000,
        Level              = 0x0000C000,
        Counter            = 0x0000D000,
        Utilization        = 0x0000E000,
        ClockSpeed         = 0x0000F000,
        BandWidth          = 0x00010000,
        PerfLimiter        = 0x00011000,
    }

    #endregion

    #region Delegates

    /// <summary>
    /// The DLL's only bound export; it maps an e_FunctionType code to a function pointer, or zero
    /// when the code is unknown.
    /// </summary>
    private delegate IntPtr QueryInterface(UInt32 aui_InterfaceCode);
    private delegate IntPtr CreateInstanceDelegate();
    private delegate void DestroyInstanceDelegate(IntPtr ak_ObjPtr);
    /// <summary>
    /// Reached through GetF as "Init2", so the e_FunctionType.Init2 code is used, not Init.
    /// </summary>
    private delegate bool Init2Delegate(IntPtr ak_ObjPtr, e_InitConfigFlags ae_ConfigFlags, ref e_InitError ae_ErrorCode, ref int ai_ExtErrorCode);
    private delegate void CloseDelegate(IntPtr ak_ObjPtr);
    private delegate void RefreshInformationDelegate(IntPtr ak_ObjPtr);
    private delegate void GetDllVersionDelegate(IntPtr ak_ObjPtr, ref int ai_Version);
    private delegate int GetNumberOfDevicesDelegate(IntPtr ak_ObjPtr);
    private delegate IntPtr GetDeviceNameDelegate(IntPtr ak_ObjPtr, int ai_HwmIndex);
    private delegate int GetDeviceClassDelegate(IntPtr ak_ObjPtr, int ai_HwmIndex);
    private delegate int GetNumberOfSensorsDelegate(IntPtr ak_ObjPtr, int ai_HwmIndex, int ai_SensorClass);
    /// <summary>
    /// Returns 1 on success; the name comes back as a native string pointer that the caller reads
    /// and releases.
    /// </summary>
    private delegate int GetSensorInfosDelegate(
        IntPtr ak_ObjPtr,
        int ai_HwmIndex,
        int ai_SensorIndex,
        int ai_SensorClass,
        ref int sensorId,//optional
        ref IntPtr ak_NamePtr,
        ref int ai_RawValue,//optional
        ref float af_Value,
        ref float af_MinValue,//optional
        ref float af_MaxValue);//optional
    private delegate float GetSensorTypeValueDelegate(IntPtr ak_ObjPtr, int ai_SensorType, ref int ai_HwmIndex, ref int ai_SensorIndex);

    #endregion


    private static readonly ILogger Log = LoggerFactory.Default.Create("CPUID");

    #region Attributes - Fields

    /// <summary>
    /// Set before the first construction attempt so that a failed load is never retried.
    /// </summary>
    private static bool mb_TriedToCreateInstance;
    private static k_CpuIdSdk mk_Instance;

    /// <summary>
    /// Handle to the native object; zero means not created or already destroyed, which Dispose
    /// checks.
    /// </summary>
    protected nint mr_ObjPtr;


    /// <summary>
    /// Sentinel used by the IS_I_DEFINED overloads; being a mutable static, changing it changes
    /// every check.
    /// </summary>
    internal static int UNDEFINED_INTEGER_VALUE = -1;
    internal static float UNDEFINED_FLOAT_VALUE = -1;


    protected Version mk_Version;

    private static readonly Version mk_Version01077 = new Version(1, 0, 7, 7);

    /// <summary>
    /// Resolves QueryInterface from the DLL named by DllName, so the bitness check decides which
    /// file is used.
    /// </summary>
    private static NamedValue<QueryInterface> QueryInterfaceMethod = new NamedValue<QueryInterface>("QueryInterface", DllName);


    #endregion

    #region Constructors

    /// <summary>
    /// Creates an instance of the CpuIdSdk object
    /// </summary>
    /// <exception cref="ExternalException">CPUID SDK could not be initialized</exception>
    private k_CpuIdSdk()
    {
        // create cpuid_sdk object
        mr_ObjPtr = CreateInstance();
        // init some flags
        e_InitError le_InitError = e_InitError.TrialVersion;
        int li_ExtInitError = 0;
        // init the cpuid_sdk object with all feature flags
        bool lb_Success = Init(e_InitConfigFlags.Everything, ref le_InitError, ref li_ExtInitError);
        // On failure the native code has written the error and extended code through the ref
        // parameters, which feed the exception message.
        if (!lb_Success)
        {
            // cpuid_sdk.dll must be placed in the correct directory (check on 32/64 bit)
            // you need a license to init the SDK successfully when it is called more than 10 times (a 'call' means a running process, ie. an application, that uses the SDK)
            throw new ExternalException("CPUID SDK could not be initialized! Working Dir: " + Environment.CurrentDirectory + " cpu_id_sdk.dll path: " + DllName + ".\r\nError: " + this.GetInitErrorMessage(le_InitError, li_ExtInitError),
                li_ExtInitError);
        }

        // save version
        mk_Version = this.GetDllVersion();
    }

    #endregion



    #region Properties
    public static k_CpuIdSdk Instance
    {
        get
        {

            // A failed construction leaves mk_Instance null, and with the flag set every later
            // call returns null without trying again.
            if (mk_Instance == null && !mb_TriedToCreateInstance)
            {
                mb_TriedToCreateInstance = true;
                try
                {
                    mk_Instance = new k_CpuIdSdk();
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so callers must null-check Instance
                    // rather than catch.
                    Log.Warn(ex, "CPU ID SDK can not be loaded. Reason: " + ex.Message);
                }

            }
            return mk_Instance;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Zero and every negative value count as undefined here, not only the -1 sentinel.
    /// </summary>
    internal bool IS_F_DEFINED(float af_Value)
    {
        return af_Value > 0;
    }
    internal bool IS_F_DEFINED(double ad_Value)
    {
        return ad_Value > 0;
    }
    internal bool IS_I_DEFINED(int ai_Value)
    {
        return ai_Value != UNDEFINED_INTEGER_VALUE;
    }
    /// <summary>
    /// Casting uint 0xFFFFFFFF to int gives -1, so the all-ones value is the undefined one.
    /// </summary>
    internal bool IS_I_DEFINED(uint aui_Value)
    {
        return (int)aui_Value != UNDEFINED_INTEGER_VALUE;
    }
    internal bool IS_I_DEFINED(short aw_Value)
    {
        return aw_Value != (short)UNDEFINED_INTEGER_VALUE;
    }
    internal bool IS_I_DEFINED(ushort auw_Value)
    {
        // The cast maps -1 to 65535; the byte and sbyte overloads likewise treat 255 and -1 as
        // undefined.
        return auw_Value != (ushort)UNDEFINED_INTEGER_VALUE;
    }
    internal bool IS_I_DEFINED(sbyte ab_Value)
    {
        return ab_Value != (sbyte)UNDEFINED_INTEGER_VALUE;
    }
    internal bool IS_I_DEFINED(byte ab_Value)
    {
        return ab_Value != (byte)UNDEFINED_INTEGER_VALUE;
    }


    internal static bool Is64 => IntPtr.Size == 8;

    /// <summary>
    /// IntPtr.Size is 8 in a 64-bit process, selecting the 64-bit DLL.
    /// </summary>
    internal static string DllName => Is64 ? "cpuid_sdk64.dll" : "cpuid_sdk.dll";

    // ReSharper disable once MemberHidesStaticFromOuterClass
    private static nint CreateInstance()
    {
        return GetF<CreateInstanceDelegate>()();
    }

    private static TFunc GetF<TFunc>()
    {
        var type = typeof(TFunc);
        // Strips the eight characters of "Delegate" from the type name, e.g.
        // CreateInstanceDelegate becomes "CreateInstance", then parses it into the enum; a
        // delegate without a matching member makes Enum.Parse throw.
        var i_FunctionType =
            (e_FunctionType)Enum.Parse(typeof(e_FunctionType), type.Name[..^8]);

        // Boxing through object allows the cast from Delegate to the generic TFunc.
        return (TFunc)(object)GetF(type, i_FunctionType);
    }


    private static Delegate GetF(Type ak_Type, e_FunctionType ae_FunctionType)
    {
        var li_UnmanagedFunctions =
            QueryInterfaceMethod.GetFunction()((uint)ae_FunctionType);
        // A zero pointer means the DLL has no function for that code, reported as a Win32Exception
        // with code 1761.
        if (li_UnmanagedFunctions == IntPtr.Zero)
        {
            throw new System.ComponentModel.Win32Exception(1761,
                "Unable to load unmanaged function pointers from " + DllName +
                ". Probably the dll is not correctly exposing the functions, or we did not updated well enough the interop functions types code.");
        }
        return Marshal.GetDelegateForFunctionPointer(li_UnmanagedFunctions, ak_Type);
    }

    /// <summary>
    /// Relies on Dispose's zero-handle check so that running after an explicit Dispose does
    /// nothing.
    /// </summary>
    ~k_CpuIdSdk()
    {
        this.Dispose();
    }

    private static System.Version GetFileVersion(string as_Path)
    {
        try
        {
            System.Diagnostics.FileVersionInfo lk_Info = System.Diagnostics.FileVersionInfo.GetVersionInfo(as_Path);
            // Files without version resources yield null; any failure reading the file also yields
            // null.
            if (lk_Info.FileVersion == null) return null;
            return new Version(lk_Info.FileMajorPart, lk_Info.FileMinorPart, lk_Info.FileBuildPart, lk_Info.FilePrivatePart);
        }
        catch { return null; }
    }

    private String GetInitErrorMessage(e_InitError ae_Error, int ai_ExtError)
    {
        switch (ae_Error)
        {
            case e_InitError.TrialVersion:
                // The extended code separates the two trial cases: 1 means expired, 2 means more
                // than ten calls; any other value is printed as a number.
                switch (ai_ExtError)
                {
                    case 1: return "The trial period for this software has expired.";
                    case 2: return "SDK has been called more than 10 times.";
                    default: return String.Format("Trial: {0}.", ai_ExtError);
                }
            case e_InitError.Driver: return String.Format("Driver error: {0}.", ai_ExtError);
            case e_InitError.VM_Running: return "CPUID SDK will not run inside a virtual environment.";
            case e_InitError.Locked: return "SDK has been locked.";
            default: return String.Format("Unknown Error: {0}.", ae_Error);
        }
    }

    private bool Init(e_InitConfigFlags ae_ConfigFlags, ref e_InitError ae_Error, ref int ai_ExtError)
    {
        // Passes the errors by ref so the native call can fill them; the constructor relies on
        // this for its message.
        return GetF<Init2Delegate>()(mr_ObjPtr, ae_ConfigFlags, ref ae_Error, ref ai_ExtError);
    }


    private void Close()
    {
        GetF<CloseDelegate>()(mr_ObjPtr);
    }

    private void DestroyInstance()
    {
        GetF<DestroyInstanceDelegate>()(mr_ObjPtr);
        // Zeroing the handle makes later Dispose calls return early.
        mr_ObjPtr = IntPtr.Zero;
    }


    public Version GetDllVersion()
    {
        try
        {
            var ldel_GetDllVersion = GetF<GetDllVersionDelegate>();
            int li_IntVersion = -1;
            ldel_GetDllVersion(mr_ObjPtr, ref li_IntVersion);
            // The -1 starting value survives if the native call writes nothing, so it also lands
            // here; a value with the top bit set is negative and yields null as well.
            if (li_IntVersion <= 0) return null;
            var gen = (li_IntVersion >> 24) & 0xFF;
            var li_Major = (li_IntVersion >> 16) & 0xFF;
            var li_Minor = (li_IntVersion >> 8) & 0xFF;
            var li_Build = (li_IntVersion >> 0) & 0xFF;
            return new Version(gen, li_Major, li_Minor, li_Build);
        }
        catch { return null; }
    }


    public String GetDeviceName(int ai_HwmIndex)
    {
        // The native call returns a pointer to an ANSI string, copied here into a managed string.
        return Marshal.PtrToStringAnsi(GetF<GetDeviceNameDelegate>()(mr_ObjPtr, ai_HwmIndex));
    }

    public e_DeviceClass GetDeviceClass(int ai_HwmIndex)
    {
        return (e_DeviceClass)GetF<GetDeviceClassDelegate>()(mr_ObjPtr, ai_HwmIndex);
    }

    public int GetNumberOfDevices()
    {
        return GetF<GetNumberOfDevicesDelegate>()(mr_ObjPtr);
    }

    public bool GetSensorInfos(int ai_HwmIndex, int ai_SensorIndex, e_SensorClass ae_SensorClass, ref string as_Name, ref int ai_RawValue, ref float af_Value, ref float af_MinValue, ref float af_MaxValue)
    {
        var ldel_GetSensorInfos = GetF<GetSensorInfosDelegate>();
        var li_StringPtr = IntPtr.Zero;
        int sensorId = 0;
        var li_ResultValue =
            ldel_GetSensorInfos(mr_ObjPtr, ai_HwmIndex, ai_SensorIndex, (int)ae_SensorClass,
                ref sensorId, ref li_StringPtr, ref ai_RawValue, ref af_Value, ref af_MinValue, ref af_MaxValue);
        // Any result other than 1 returns false before the name is read or the pointer released,
        // leaving as_Name unchanged.
        if (li_ResultValue != 1)
        {
            return false;
        }

        // The string is copied first, because the buffer is released on the next line.
        as_Name = Marshal.PtrToStringAnsi(li_StringPtr);
        // The sensor id from the native call is discarded; only the name and values reach the
        // caller.
        Marshal.FreeBSTR(li_StringPtr);
        return true;
    }

    public bool GetSensorInfos(int ai_HwmIndex, int ai_SensorIndex, e_SensorClass ae_SensorClass, ref float af_Value)
    {
        var ldel_GetSensorInfos = GetF<GetSensorInfosDelegate>();
        var li_StringPtr = IntPtr.Zero;
        // Throwaway locals satisfy the native signature when only the value is wanted.
        int li_RawValue = 0; float lf_MinValue = 0; float lf_MaxValue = 0;

        int sensorId = 0;
        var li_ResultValue = ldel_GetSensorInfos(mr_ObjPtr, ai_HwmIndex, ai_SensorIndex, (int)ae_SensorClass, ref sensorId, ref li_StringPtr, ref li_RawValue, ref af_Value, ref lf_MinValue, ref lf_MaxValue);
        // Unlike the full overload, the pointer is released whatever the result.
        Marshal.FreeBSTR(li_StringPtr);
        return li_ResultValue == 1;
    }


    public int GetNumberOfSensors(int ai_HwmIndex, e_SensorClass ae_SensorClass)
    {
        // The class is sent as its numeric code, so the count covers that one class on that
        // device.
        return GetF<GetNumberOfSensorsDelegate>()(mr_ObjPtr, ai_HwmIndex, (Int32)ae_SensorClass);
    }

    public float GetSensorTypeValue(e_SensorType ae_SensorType, ref int ai_HwmIndex, ref int ai_SensorIndex)
    {
        // Values with the top CPU bits set turn negative in the Int32 cast, but the bit pattern
        // reaching the native side is unchanged. The indices are passed by ref so the native side
        // can write them back.
        return GetF<GetSensorTypeValueDelegate>()(mr_ObjPtr, (Int32)ae_SensorType, ref ai_HwmIndex, ref ai_SensorIndex);
    }


    public void RefreshInformation()
    {
        GetF<RefreshInformationDelegate>()(mr_ObjPtr);
    }

    public void Dispose()
    {
        // A zero handle means the object was never created or is already destroyed.
        if (mr_ObjPtr == IntPtr.Zero)
            return;

        try
        {
            // Close must come before DestroyInstance. If either throws, the error is swallowed,
            // and a failure in Close skips DestroyInstance, so the handle stays set.
            this.Close();
            this.DestroyInstance();
        }
        catch { }
    }

    #endregion Method

}
