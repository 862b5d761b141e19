/*
 * Declares a license-status checker whose members mostly hand their work to a MethodInterpreter.
 * Each such member packs its receiver and arguments into an object array and asks an engine from
 * ResourceBridge to run an entry, named by a string, in the resource stream. ResourceBridge keeps
 * one Context for the process and one resource stream per thread, and it initializes the engine
 * only when it creates that context. Methods with out or ref parameters read their results back
 * from the argument array after the call. In the constructor, the lock is set up before Initialize
 * runs.
 */
using GarmeVan.Common.Contracts.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Common.Services;
using GarmeVan.Modules.Contracts;
using GarmeVan.Configuration;
using System.Reflection;
using System.Collections.Concurrent;

static class ResourceBridge
{
    /// <summary>
    /// Shared by every engine; GetEngine assigns it only while it is null.
    /// </summary>
    private static Context context;
    /// <summary>
    /// Each thread starts with null here, which tells GetResourceStream to open a stream for that
    /// thread.
    /// </summary>
    [ThreadStatic]
    private static Stream resourceStream;
    public static string GetResourceKey() => StringTable.aud(-1276476403);
    /// <summary>
    /// The first call on a thread passes the embedded manifest resource, an ASCII byte array and
    /// GetResourceKey's string to StreamDecryptor, then caches the result. Later calls on that
    /// thread return the cached stream.
    /// </summary>
    public static Stream GetResourceStream() => resourceStream ?? (resourceStream = StreamDecryptor.UUqOHGwdobVM1ycYYlKu(
                typeof(ResourceBridge).Assembly.GetManifestResourceStream("482d7c7a7fdb476d4db2cfe44093398f"),
                Encoding.ASCII.GetBytes("RESOURCE_KEY_PLACEHOLDER"),
                GetResourceKey()));
    /// <summary>
    /// Runs one entry on a fresh engine, passing the engine being initialized as the only argument.
    /// </summary>
    internal static void InitializeEngine(MethodInterpreter engine) => GetEngine().RunMethod(GetResourceStream(), "h-F>o=BSg2", new object[] { engine });
	/// <summary>
	/// Synchronized locks the type, so only one thread can find context null and create it. Every
	/// call returns a new MethodInterpreter over the same Context, but only the creating call runs
	/// InitializeEngine. That call re-enters GetEngine on the same thread, which the monitor
	/// allows; because context is already set, the nested call returns a plain engine without
	/// initializing again.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] public static MethodInterpreter GetEngine() { bool created = false; if (context == null) { context = new Context(); created = true; } MethodInterpreter result = new MethodInterpreter(context); if (created) { InitializeEngine(result); } return result; }
}

abstract class LicenseCheckerBase : IDisposable, ILogGenerator
{
    public enum LicenseStatus
    {
        /// <summary>
        /// Underlying values run from Unknown = 0 to NoService = 7; LastKnownLicenseStatus stores
        /// them as int.
        /// </summary>
        Unknown, Invalid, Normal, Trial, NotRegistered, NotFound, LocalLicenseExpired, NoService
    }

    /// <summary>
    /// Set through InitializeLock's ref parameter during construction, which is why a readonly
    /// field can receive it.
    /// </summary>
    private readonly object syncLock;

    private readonly NullableTimeSpan periodicCheckPeriod;
    private readonly IGarmeVanServiceSecureData securedServicesProxy;
    private readonly LicenseRepository licenseRepository;
    private System.Timers.Timer checkTimer;
    private FileSystemWatcher licenseFileWatcher;
    private readonly LicenseRepository cacheRepository;
    private Debouncer debouncer;
    private LogGeneratedEventHandler logGenerated;
    private LicenseStore licenseStore;

    /// <summary>
    /// Each derived checker must implement this.
    /// </summary>
    protected abstract void OnLicenseStatusChanged(LicenseCheckerBase.LicenseStatus status);
    /// <summary>
    /// InitializeLock must run first: it receives syncLock while still null and writes back what
    /// the engine leaves in the argument slot. Initialize then hands the file name, check period
    /// and proxy to the engine.
    /// </summary>
    protected LicenseCheckerBase(TimeSpan periodicCheckPeriod, IGarmeVanServiceSecureData securesServicesProxy, string licenseFileName)
    {
        InitializeLock(ref this.syncLock);

        Initialize(licenseFileName, periodicCheckPeriod, securesServicesProxy);
    }

    public event LogGeneratedEventHandler LogGenerated
    {
        // Lock-free add: read the delegate, combine, then publish with CompareExchange. If another
        // thread changed the field in between, CompareExchange returns the newer value and the
        // loop retries with it.
        add
        {
            LogGeneratedEventHandler handler = this.logGenerated;
            LogGeneratedEventHandler handler2;
            do
            {
                handler2 = handler;
                LogGeneratedEventHandler value2 = (LogGeneratedEventHandler)Delegate.Combine(handler2, value);
                handler = Interlocked.CompareExchange<LogGeneratedEventHandler>(ref this.logGenerated, value2, handler2);
            } while (handler != handler2);
        }
        remove
        {
            // Same retry loop with Delegate.Remove; removing a handler that is not subscribed
            // leaves the list unchanged.
            LogGeneratedEventHandler handler = this.logGenerated;
            LogGeneratedEventHandler handler2;
            do
            {
                handler2 = handler;
                LogGeneratedEventHandler value2 = (LogGeneratedEventHandler)Delegate.Remove(handler2, value);
                handler = Interlocked.CompareExchange<LogGeneratedEventHandler>(ref this.logGenerated, value2, handler2);
            } while (handler != handler2);
        }
    }

    public LicenseStatus LastKnownLicenseStatus
    {
        // Kept in licenseStore as an int and cast back; any int outside 0 to 7 still casts, just
        // not to a named member.
        get => (LicenseStatus)this.licenseStore.phF9QCzCstW08();
        private set => this.licenseStore.NqeCtuGLKELjflbAV00LFSt0xV7d2c((int)value);
    }

    /// <summary>
    /// Like the other one-line members, this runs the engine entry named by the string with this as
    /// the first argument.
    /// </summary>
    public void Start() => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "mp07,=BSgE", new object[] { this });
    private void OnLicenseFileChanged(object sender, FileSystemEventArgs eventArgs) => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "&m\\gN=BSf<", new object[] { this, sender, eventArgs });
    private void ScheduleCheck() => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "L0\\+m=BSg;", new object[] { this });
    private void OnCheckTimerElapsed(object sender, ElapsedEventArgs e) => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "_HgJT=BSf=", new object[] { this, sender, e });
    private void CheckLicense() => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "BO+qO=BSfC", new object[] { this });
    protected virtual LicenseStatus QueryLicenseStatus() => (LicenseStatus)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "VHmM8=BSgJ", new object[] { this });
    private bool TryGetPeriods(CheckData checkData, out TimeSpan impendingPeriod, out TimeSpan decisivePeriod)
    {
        // Slots 2 and 3 start as zero TimeSpans. The engine may overwrite them, and the finally
        // block copies them out so both outs are assigned even if Execute throws. A slot the
        // engine leaves alone comes back as TimeSpan.Zero.
        object[] args = new object[] { this, checkData, default(TimeSpan), default(TimeSpan) };
        MethodInterpreter engine = ResourceBridge.GetEngine();
        Stream stream = ResourceBridge.GetResourceStream();
        try
        {
            return (bool)engine.Execute(stream, "@9m2H=BSfB", args);
        }
        finally
        {
            impendingPeriod = (TimeSpan)args[2];
            decisivePeriod = (TimeSpan)args[3];
        }
    }
    private bool TryGetEncryptionKey(out byte[] key)
    {
        // Same pattern with one slot; key stays null unless the engine writes args[1].
        object[] args = new object[] { this, default(byte[]) };
        MethodInterpreter engine = ResourceBridge.GetEngine();
        Stream stream = ResourceBridge.GetResourceStream();
        try
        {
            return (bool)engine.Execute(stream, "LL\"4n=BSf6", args);
        }
        finally
        {
            key = (byte[])args[1];
        }
    }
    private void Log(string message, LogLevel level) => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "^g18R=BSg)", new object[] { this, message, level });
    private TimeSpan GetImpendingPeriod(CheckData checkData) => (TimeSpan)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "gg+5n=BSg-", new object[] { this, checkData });
    private static CheckData ParseCheckData(XmlDocument doc) => (CheckData)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "cWsja=BSg&", new object[] { doc });
    private TimeSpan GetNextCheckPeriod(TimeSpan impendingPeriod, TimeSpan decisivePeriod) => (TimeSpan)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "4C)9#=BSfj", new object[] { this, impendingPeriod, decisivePeriod });
    private TimeSpan GetCachedPeriod() => (TimeSpan)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "r`ri;=BSfi", new object[] { this });
    private void SaveCheckState(DateTime timestamp, TimeSpan cachedPeriod, TimeSpan decisivePeriod) => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), ".:$7e=BSf1", new object[] { this, timestamp, cachedPeriod, decisivePeriod });
    private bool TryLoadCheckState(out DateTime timestamp, out TimeSpan cachedPeriod, out TimeSpan decisivePeriod)
    {
        // Three out slots at indexes 1 to 3; a DateTime slot left untouched comes back as
        // DateTime.MinValue.
        object[] args = new object[] { this, default(DateTime), default(TimeSpan), default(TimeSpan) };
        MethodInterpreter engine = ResourceBridge.GetEngine();
        Stream stream = ResourceBridge.GetResourceStream();
        try
        {
            return (bool)engine.Execute(stream, "rEW`:=BSfe", args);
        }
        finally
        {
            timestamp = (DateTime)args[1];
            cachedPeriod = (TimeSpan)args[2];
            decisivePeriod = (TimeSpan)args[3];
        }
    }
    private bool TryLoadXml(string path, out XmlDocument document)
    {
        // document comes back null unless the engine stores an XmlDocument in args[2].
        object[] args = new object[] { this, path, default(XmlDocument) };
        MethodInterpreter engine = ResourceBridge.GetEngine();
        Stream stream = ResourceBridge.GetResourceStream();
        try
        {
            return (bool)engine.Execute(stream, "Vd3V9=BSfo", args);
        }
        finally
        {
            document = (XmlDocument)args[2];
        }
    }
    private bool TryEncryptDocument(XmlDocument document, byte[] encryptionKey) => (bool)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "d9U'c=BSft", new object[] { this, document, encryptionKey });
    internal byte[] ReadLicenseBlob() => (byte[])ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "_d-SU=BSfd", new object[] { this });
    /// <summary>
    /// Static helpers have no instance, so their argument arrays start with the data itself instead
    /// of this.
    /// </summary>
    private static byte[] GetDocumentBytes(XmlDocument doc) => (byte[])ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "?<plE=BSf-", new object[] { doc });
    private static byte[] EncodeText(string plainText) => (byte[])ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "10n3n=BSf4", new object[] { plainText });
    private bool TryDecryptDocument(XmlDocument document, byte[] decryptionKey) => (bool)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), ",[F_`=BSf^", new object[] { this, document, decryptionKey });
    public virtual void Dispose() => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "em2Th=BSfA", new object[] { this });
    private static void InitializeLock(ref object @lock)
    {
        // The incoming value goes in as args[0]. Whatever the engine leaves there is written back
        // in finally, even if RunMethod throws.
        object[] args = new object[] { @lock };
        MethodInterpreter engine = ResourceBridge.GetEngine();
        Stream stream = ResourceBridge.GetResourceStream();
        try
        {
            engine.RunMethod(stream, "jBZ)!=BSfU", args);
        }
        finally
        {
            @lock = args[0];
        }
    }
    private void Initialize(string licenseFileName, TimeSpan periodicCheckPeriod, IGarmeVanServiceSecureData securedServicesProxy) => ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "10n3n=BSf[", new object[] { this, licenseFileName, periodicCheckPeriod, securedServicesProxy });
}

/// <summary>
/// Module-level attribute carrying one integer; it may be applied at most once per module and is
/// not inherited.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false), ModuleInfoAttribute] internal sealed class VersionAttribute : Attribute { public readonly int Version; public VersionAttribute(int version) { Version = version; } }
