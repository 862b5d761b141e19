/*
 * Wraps a named-pipe JSON-RPC message client so callers can pass method arguments and results as
 * JSON strings. Each call parses the argument string as a JSON array and hands its elements to the
 * client as separate arguments, and Request turns the reply back into compact JSON text.
 * Registered callbacks are wrapped so they stop firing once the proxy is disposed and their
 * exceptions don't reach the client. Dispose runs only once under a lock, disposing the client
 * before the base class cleanup.
 */
namespace GarmeVan.Modules.MessageClientProxies
{
  using System;
  using System.Diagnostics;
  using System.Linq;

  using JsonRPC;
  using JsonRPC.Windows.NetPipes;

  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;

  using GarmeVan.Modules.Contracts.MessageClientProxies;

  public class MessageClientProxy : RPCLifeTimeAwareInstance, IMessageClientProxy
  {
    private readonly object syncDispose = new object();
    private readonly MessageClient client;
    /// <summary>
    /// Set under syncDispose in Dispose; callback wrappers read it to drop events that arrive after
    /// disposal.
    /// </summary>
    private bool isDisposed;
    /// <summary>
    /// Stays false until ActivateDebugMode is called, and gates all stack-trace logging.
    /// </summary>
    private bool isDebugModeActive;

    #region Constructors

    public MessageClientProxy(string address)
    {
      client = NetPipeClient.MessageClient(address, "NetPipes-MessageClient-" + address + "-#=");
      client.AllowRequestProxies = false;
      client.AutomaticallyHandleInstanceUnregistration = false; // This instance is kept alive, therefor unregistration of the instance should not be automatic
      client.Start(int.MaxValue, false);
    }

    #endregion

    #region Implementation of IMessageClientProxy

    public void FireInstanceUnregistered(string instanceId)
    {
      try
      {
        this.client.FireInstanceUnregistered(instanceId);
      }
      catch
      {
        return;
      }
    }

    public void Notify(string methodName, string jsonArguments, string stackTrace = null)
    {
      LogStackTrace(stackTrace, "Notify");

      // Parse throws if jsonArguments is not JSON array text; for example "[1,\"a\"]" becomes two
      // JToken arguments, while "{}" fails here before anything is sent.
      var arguments = JArray.Parse(jsonArguments);
      var args = arguments.Select(o => (object)o).ToArray();

      client.Notify(methodName, args);
    }

    public void Send(string methodName, string jsonArguments, string stackTrace = null)
    {
      LogStackTrace(stackTrace, "Send");

      var arguments = JArray.Parse(jsonArguments);
      var args = arguments.Select(o => (object)o).ToArray();

      client.Send(methodName, args);
    }

    public string Request(string methodName, string jsonArguments, string stackTrace = null)
    {
      LogStackTrace(stackTrace, "Request");

      var arguments = JArray.Parse(jsonArguments);
      var args = arguments.Select(o => (object)o).ToArray();

      JToken result = this.client.Request<JToken>(methodName, args);
      // A null token result gives the string "null", so callers get valid JSON text whether or not
      // the method returned a value.
      var stringResult = result?.ToString(Formatting.None);

      return stringResult ?? "null";
    }

    public int RegisterCallback(string name, MessageClientProxyCallback callback, string stackTrace = null)
    {
      LogStackTrace(stackTrace, "RegisterCallback");

      var callbackId = this.client.RegisterCallback(name, new UntransformedEventCallbackEventHandler(arguments =>
      {
        // Events arriving after Dispose are dropped without calling the caller's callback.
        if (this.isDisposed) return;

        try
        {
          callback(arguments.ToString(Formatting.None));
        }
        catch (Exception)
        {
          return;
        }
      }), false);

      return callbackId;
    }

    public void UnregisterCallback(string name, int callbackId, string stackTrace = null)
    {
      this.client.UnregisterCallback(name, callbackId);

      LogStackTrace(stackTrace, "UnregisterCallback");
    }

    public void Crash()
    {
      throw new Exception("just testing...");
    }

    public void ActivateDebugMode()
    {
      this.isDebugModeActive = true;
    }

    #endregion

    public bool IsConnected
    {
      get
      {
        return this.client.IsStarted;
      }
    }

    private void LogStackTrace(string stackTrace, string type)
    {
      // Logging happens only when debug mode is on and a non-empty stack trace was passed.
      if (!this.isDebugModeActive || string.IsNullOrEmpty(stackTrace)) return;

      Trace.WriteLine(type + " - called by following stacktrace: " + stackTrace);
    }

    public void Remove()
    {
      Dispose();
    }

    #region Implementation of IDisposable

    public override void Dispose()
    {
      lock (this.syncDispose)
      {
        // Repeated Dispose or Remove calls return here, so both the client disposal and the base
        // cleanup run only once.
        if (this.isDisposed) return;

        this.isDisposed = true;
        this.client.Dispose();
      }
      base.Dispose();
    }

    #endregion
  }
}
