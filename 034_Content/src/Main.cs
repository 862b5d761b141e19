/*
 * Hosts the content service process. Main sets up assembly loading and NLog logging, hooks
 * unhandled exceptions, logs environment and module identifiers, runs the service through the
 * ServiceProgramBase host and disposes it afterwards. ConsoleMain is the interactive path: it
 * starts the service, echoes its log entries to the console and stops it after Ctrl-C.
 * ServiceDiagnostics wraps named actions with an invocation counter and timing. Its Failure method
 * walks an exception graph breadth-first, logging aggregated, inner and loader exceptions once
 * each. File identifiers are only logged when they end in .dll, .sys or .exe and are at most 256
 * characters long.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using NLog;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Services;
using static GarmeVan.Properties.Resources;

sealed partial class ServiceHost : ServiceProgramBase<global::GarmeVan.Content.Service>
{
    private static readonly Logger Logger = LogManager.GetLogger(ContentServiceName);

    public ServiceHost(global::GarmeVan.Content.Service service) : base(service)
    {
    }

    private static int Main(string[] args)
    {
        // This runs outside the try, so an exception thrown here is neither caught below nor
        // reported through ServiceDiagnostics.
        AssemblyHelper.LoadAssembliesFromSameFolder(additionalSearchFolders: Array.Empty<string>());
        try
        {
            NLogConfiguration.Initialize(null);

            // The handler is registered after NLog is initialized, so it can log; it also flushes,
            // because the process may be terminating.
            AppDomain.CurrentDomain.UnhandledException += Domain_UnhandledException;

            Logger.Info("Startup Process {ProcessId}, Version {Version}", Process.GetCurrentProcess().Id, typeof(ServiceHost).Assembly.GetName().Version);                
            Logger.Info("Environment Is64BitOperatingSystem={Is64BitOperatingSystem}, Is64BitProcess={Is64BitProcess}, UserInteractive={UserInteractive}, OSVersion={OSVersion}, JsonRPCVersion={JsonRPCVersion}, NetPipeClientVersion={NetPipeClientVersion}",
                Environment.Is64BitOperatingSystem, Environment.Is64BitProcess, Environment.UserInteractive, Environment.OSVersion, typeof(MessageClient).Assembly.GetName().Version, typeof(NetPipeClient).Assembly.GetName().Version);
            Logger.Info("ModuleVersionIds {0} {1} {2}", typeof(ServiceHost).Module.ModuleVersionId, typeof(MessageClient).Module.ModuleVersionId, typeof(NetPipeClient).Module.ModuleVersionId);

            // The service is created before the inner try, so the finally disposes only an
            // instance that was actually constructed. Exceptions from construction, Run or Dispose
            // all reach the outer catch, which returns -1.
            var service = new global::GarmeVan.Content.Service();

            try
            {
                Logger.Info("Run");
                var exitCode = new ServiceHost(service).Run(args);
                Logger.Info("Exit service with {0}", exitCode);
                return exitCode;
            }
            finally
            {
                service.Dispose();
            }
        }
        catch (Exception exception)
        {
            ServiceDiagnostics.Failure("Service Startup or Run Error", exception);
            return -1;
        }
        finally
        {
            // This flush, with a five-second limit, runs on every exit path, including after the
            // -1 return.
            LogManager.Flush(TimeSpan.FromSeconds(5));
        }
    }

    /// <summary>
    /// When ExceptionObject is not an Exception, only the first error line is written before the
    /// flush.
    /// </summary>
    private static void Domain_UnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        Logger.Error("UnhandledException IsTerminating={IsTerminating} ManagedThreadId={ManagedThreadId}", e.IsTerminating, Thread.CurrentThread.ManagedThreadId);
        var exception = e.ExceptionObject as Exception;
        if (exception != null)
            ServiceDiagnostics.Failure("Unhandled Exception", exception);
        LogManager.Flush(TimeSpan.FromSeconds(5));
    }

    protected override int ConsoleMain(string[] args)
    {
        try
        {
            var cancel = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (_, e) =>
            {
                // Setting Cancel keeps Ctrl-C from killing the process, so the wait below returns
                // normally and Stop still runs.
                e.Cancel = true;
                cancel.Set();
            };

            service.Start(args);

            // The handler is attached after Start returns, so entries raised during Start are not
            // echoed to the console.
            service.Logger.LogGenerated += (logEntry) =>
            {
                var logTime = logEntry.TimeUTC.ToLocalTime();
                Console.WriteLine("{0:o} {1} {2} {3}", logTime.ToString(CultureInfo.InvariantCulture), logEntry.Level, logEntry.Facility, logEntry.Text);
            };

            // Wait until Console process receives a Ctrl-C keypress (like GarmeVan is terminating) 
            cancel.Wait();
            service.Stop();
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "In Console Process: Exception {When}", exception.ToString());
            Console.Error.WriteLine(exception.ToString());
            // Returns 1 on any exception and 0 after a clean stop. If Start throws, Stop is never
            // called.
            return 1;
        }
        return 0;
    }
}

static class ServiceDiagnostics
{
    /// <summary>
    /// Shared by all threads and incremented with Interlocked, so concurrent Run calls get distinct
    /// numbers, for example Run(1) and Run(2).
    /// </summary>
    static int s_Counter;
    private static readonly Logger Logger = LogManager.GetLogger(ContentServiceName);

    /// <summary>
    /// Logs the start, then success or cancellation together with the elapsed time. Other
    /// exceptions go through Failure. Every exception is rethrown with its original stack, so the
    /// default result is returned only if the action itself returns it.
    /// </summary>
    public static T Run<T>(string name, Func<T> action)
    {
        T result = default(T)!;
        var invocation = Interlocked.Increment(ref s_Counter);

        var stopwatch = Stopwatch.StartNew();

        Logger.Info("Run({Invocation}) Name={Name} - Thread {ManagedThreadId}", invocation, name, Thread.CurrentThread.ManagedThreadId);

        try
        {
            result = action();

            Logger.Info("Run({Invocation}) Name={Name} - Success. Elapsed: {Elapsed:c}", invocation, name, stopwatch.Elapsed);
        }
        catch (OperationCanceledException)
        {
            Logger.Info("Run({Invocation}) Name={Name} - Canceled. Elapsed: {Elapsed:c}", invocation, name, stopwatch.Elapsed);
            throw;
        }
        catch (Exception exception)
        {
            Failure($"Run({invocation}) Name={name} - Failed. Elapsed: {stopwatch.Elapsed:c}.", exception);
            throw;
        }

        return result;
    }

    /// <summary>
    /// Adapts a void action to the generic overload by returning null, so both overloads share the
    /// same logging.
    /// </summary>
    public static void Run(string name, System.Action action) => Run<object?>(name, () =>
    {
        action();
        return null;
    });

    /// <summary>
    /// Exceptions are queued breadth-first and deduplicated in a HashSet, and the walk stops after
    /// 32 distinct exceptions, even if the graph is cyclic or very large. Example: an
    /// AggregateException with two inner exceptions produces three error entries, the aggregate
    /// first and then each inner exception.
    /// </summary>
    public static void Failure(string name, Exception? exception)
    {
        #region Diagnostics - Log System Exception details "beyond the top level", e.g. aggregated, inner etc. Log each Excpetion only once.

        if (exception != null)
        {
            var exceptionsToLog = new Queue<Exception>();
            exceptionsToLog.Enqueue(exception);
            var exceptionsLogged = new HashSet<Exception>();
            while (exceptionsToLog.Count > 0 && exceptionsLogged.Count < 32)
            {
                var dequeuedException = exceptionsToLog.Dequeue();
                if (exceptionsLogged.Add(dequeuedException))
                {
                    Logger.Error("{Name} - Exception - Type '{ExceptionName}' Code: '0x{HRESULT:X}'\n{StackTrace}", name, dequeuedException.GetType().FullName, dequeuedException.HResult, dequeuedException.StackTrace);

                    LogExceptionDetail(name, dequeuedException);

                    // For an AggregateException only InnerExceptions is queued. Its InnerException
                    // is the first of these, and the HashSet would skip it anyway.
                    if (dequeuedException is AggregateException aggregateException)
                        foreach (var innerException in aggregateException.InnerExceptions)
                            exceptionsToLog.Enqueue(innerException);
                    else if (dequeuedException.InnerException is { } innerException)
                        exceptionsToLog.Enqueue(innerException);

                    // Null entries in LoaderExceptions are skipped, so the queue holds only real
                    // exceptions.
                    if (dequeuedException is ReflectionTypeLoadException { LoaderExceptions: { } } reflectionTypeLoadException)
                        foreach (var loaderException in reflectionTypeLoadException.LoaderExceptions)
                            if (loaderException is not null)
                                exceptionsToLog.Enqueue(loaderException);
                }
            }
        }

        #endregion
    }

    private static void LogExceptionDetail(string name, Exception exception)
    {
        #region Diagnostics - Retrieve SyntaxError/Native ErrorCode from SystemExceptions. Log messages must never include text of file being loaded or names of assemblies!!!

        // NativeErrorCode is an int, so this pattern matches every Win32Exception. The text logged
        // comes from a new exception built from the code alone, never from the original message.
        if (exception is Win32Exception { NativeErrorCode: { } nativeErrorCode })
            Logger.Error("{Name} - Win32ErrorCode Code='{NativeErrorCode}' Text.En='{Win32ExceptionMessageEn}'", name, nativeErrorCode, new Win32Exception(nativeErrorCode).Message);

        // Each of these names is logged only if it passes LogValidAssemblyName. For example, a
        // type name such as "A.B" is dropped because it does not end in .dll, .sys or .exe.
        if (exception is ContainerException containerException)
            LogValidAssemblyName(name, "DryIoC.Resolve Code", containerException.ErrorName);

        if (exception is TypeInitializationException typeInitializationException)
            LogValidAssemblyName(name, "Type.Initialize Type", typeInitializationException.TypeName);

        if (exception is TypeLoadException typeLoadException)
            LogValidAssemblyName(name, "Type.Load Type", typeLoadException.TypeName);

        if (exception is ArgumentException argumentException)
            LogValidAssemblyName(name, "Arg.Invalid ParamName", argumentException.ParamName); // No argumentException_Message

        if (exception is JsonReaderException jsonReaderException)
            Logger.Error("{Name} - Json.Reader LineNumber={LineNumber} LinePosition={LinePosition}", name, jsonReaderException.LineNumber, jsonReaderException.LinePosition);
        // No jsonReaderException_Message, No jsonReaderException_Path

        #endregion

        #region Diagnostics - Retrieve AssemblyName/Module from Exception types FileNotFoundException, FileLoadException and BadImageFormatException. Do Not Log FileNameOnly (not generic & json variable!!!).

        var assemblyIdentifier = exception is FileNotFoundException fileNotFoundException ? fileNotFoundException.FileName :
                                 exception is FileLoadException fileLoadException         ? fileLoadException.FileName :
                                 exception is BadImageFormatException badImageFormatException ? badImageFormatException.FileName : null;

        // Null or empty identifiers skip name extraction altogether.
        if (!string.IsNullOrEmpty(assemblyIdentifier))
        {
            try
            {
                var assemblyShortName = (assemblyIdentifier!.Contains(", Version=")) ? new AssemblyName(assemblyIdentifier!).Name : Path.GetFileName(assemblyIdentifier);
                // ArgumentException and FileLoadException from parsing are swallowed, so
                // diagnostic logging cannot throw out of Failure.
                if ((assemblyIdentifier!.Contains(", Version=")) || (string.Equals(Path.GetExtension(assemblyShortName), ".dll", StringComparison.OrdinalIgnoreCase)) || (string.Equals(Path.GetExtension(assemblyShortName), ".exe", StringComparison.OrdinalIgnoreCase)))
                    LogValidAssemblyName(name, "Module Name", assemblyShortName);
            }
            catch (ArgumentException) { }
            catch (FileLoadException) { }
        }

        #endregion
    }

    private static void LogValidAssemblyName(string name, string message, string? fileIdentifier)
    {
        // Nothing is logged when the identifier is null, longer than 256 characters, or does not
        // end in ".dll", ".sys" or ".exe". The regex is case-sensitive, so "Foo.dll" is logged but
        // "Foo.DLL" is not.
        if ((fileIdentifier != null) && (fileIdentifier.Length <= 256) && (Regex.IsMatch(fileIdentifier, "^.*[.](dll|sys|exe)$")))
            Logger.Error("{Name} - {Message} {FileIdentifier}", name, message, fileIdentifier);
    }
}
