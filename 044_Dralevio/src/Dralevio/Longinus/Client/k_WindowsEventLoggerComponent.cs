/*
 * Hosts a Windows event log listener as a loadable component. Initialize reads the configuration
 * name and path from XML arguments, creates the listener from the log manager and configuration
 * manager, registers it as IOperationSystemEventLogListener with the host's service locator, and
 * starts it. The component also serves that listener through FindService, and Dispose unregisters
 * and disposes it.
 */
using System;
using System.Xml.Serialization;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Configuration;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;

namespace Dralevio.Longinus.Client;

[ComponentConfigurationType(typeof(k_Arguments))]
public class k_WindowsEventLoggerComponent : IComponent, IServiceLocator, IDisposable
{
    private static readonly ILogger s_Logger;
    private IServiceLocator _serviceLocator;
    private WindowsEventLogListener _listener;
    private k_Arguments _arguments;

    static k_WindowsEventLoggerComponent()
    {
        var lo_Factory = LoggerFactory.Default;
        // The logger is shared by all instances and created once when the type is first used.
        s_Logger = lo_Factory.Create(ResourceCache.GetString(-1711585326));
    }

    public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
    {
        var lo_LoginRepository = ak_SvLocator.FindThrow<ILogManager>();

        _arguments = (k_Arguments)ak_Arguments;
        // Both the name and the path are required; a missing one aborts initialisation before
        // anything is registered or started.
        if (_arguments.ms_ConfigurationName == null || _arguments.ms_ConfigurationPath == null)
        {
            throw new k_ConfigurationErrorsException(ResourceCache.GetString(-1711585296));
        }

        var lo_Manager = ak_SvLocator.FindThrow<IConfigurationManager>();
        // The returned element is not kept; the listener receives the manager with the same name
        // and path instead.
        lo_Manager.GetElement<WindowsEventLoggerConfiguration>(_arguments.ms_ConfigurationName, _arguments.ms_ConfigurationPath);
        _serviceLocator = ak_SvLocator;
        _listener = new(lo_LoginRepository, lo_Manager, _arguments.ms_ConfigurationName, _arguments.ms_ConfigurationPath);
        // Registration happens before Start, so the listener can be looked up as soon as it begins
        // running.
        _serviceLocator.TryRegister<IOperationSystemEventLogListener>(_listener);
        _listener.Start();
        s_Logger.Info(ResourceCache.GetString(-1711585372));
    }

    public object FindService(Type ak_Type)
    {
        // Only the listener interface is answered; any other type gives null.
        return ak_Type == typeof(IOperationSystemEventLogListener) ? _listener : null;
    }

    public void Dispose()
    {
        // Unregistration is done only when Initialize has stored a locator.
        if (_serviceLocator != null)
        {
            _serviceLocator.TryUnregister<IOperationSystemEventLogListener>(_listener);
            _serviceLocator = null;
        }
        _listener.SafeDispose();
        _listener = null;
        s_Logger.Info(ResourceCache.GetString(-1711585502));
    }

    /// <summary>
    /// Arguments are deserialized from this XML root, with each field mapped to the element named
    /// beside it.
    /// </summary>
    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_Arguments
    {
        [XmlElement("ConfigurationName")] public string ms_ConfigurationName;

        [XmlElement("ConfigurationPath")] public string ms_ConfigurationPath;
    }
}
