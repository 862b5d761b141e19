/*
 * Supplies registration-verify commands to a delayed data source and reacts to their outcome.
 * TryGetData and DataProcessed pass this instance, and either an out slot or the server result, to
 * a script engine that builds the command or handles the result. After a server or sending failure
 * the source marks data as pending and schedules a retry. ForceRefreshIn may set forceRetry;
 * TryGetData_local reads and clears it, and when the local signed license file checks out against
 * the RSA public key it returns false so the forced online check is skipped.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Dralevio.Common.Tools;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using GarmeVan.Remote.Client;

internal sealed partial class LicenseDataSource : DelayedDataSource<ClientCommandData, ClientCommandResult>
{
    /// <summary>
    /// Called again on each verification; a null result makes both VerifySignatureFile and
    /// TryGetData_local return false.
    /// </summary>
    private readonly Func<byte[]> publicKeyProvider;
    private readonly ILocalSettings localSettings;
    private readonly string configFilePath;
    /// <summary>
    /// Set by ForceRefreshIn only when the caller reports the check was already forced, and cleared
    /// by the next TryGetData_local call.
    /// </summary>
    private bool forceRetry;
    public event Action<LicenseDataSource.LicenseUpdateEventArgs> Updated;

    private static readonly TimeSpan MAX_OFFLINE_SILENT_SUBMIT = TimeSpan.FromSeconds(0);

    public LicenseDataSource(ILoggerFactory loggerFactory, ILocalSettings localSettings, string licenseFile,
        Func<byte[]> publicKeyProvider)
        : base(loggerFactory.Create(nameof (LicenseDataSource)), 
            Dralevio.Longinus.Common.Blackboard.Local.RegistrationVerify.Path.FilePath,
            (IDataSourceDelay) new DelayStrategy(MAX_OFFLINE_SILENT_SUBMIT, TimeSpan.FromHours(12), TimeSpan.Zero, true),
            true
            )
    {
        // licenseFile must be non-empty because VerifySignatureFile reads it; localSettings is
        // stored without a null check.
        Microsoft.Requires.NotNullOrEmpty(licenseFile, "licenseFile");
        Microsoft.Requires.NotNull<Func<byte[]>>(publicKeyProvider, nameof(publicKeyProvider));
        this.publicKeyProvider = publicKeyProvider;
        this.localSettings = localSettings;
        this.configFilePath = licenseFile;
    }

    public override string Target
    {
      get
      {
        return "RegistrationVerify";
      }
    }

    public override string Address
    {
      get
      {
        return (string) null;
      }
    }

    public override bool TryGetData(out ClientCommandData data)
    {
      // Slot 0 carries this instance to the engine, and slot 1 is where the engine leaves the
      // outgoing command.
      object[] objArray = new object[2]
      {
        (object) this,
        null
      };
      try
      {
        // The engine's return value is unboxed to bool, so a null or non-bool return throws here.
        return (bool) ScriptEngineHost.GetEngine().ceg(ScriptEngineHost.GetResourceStream(), "", objArray);
      }
      finally
      {
        // Assigned in finally so the out parameter is set even when the engine call throws; it is
        // null if the engine never filled slot 1.
        data = (ClientCommandData) objArray[1];
      }
    }

    public override void DataProcessed(ClientCommandResult result)
    {
      object[] objArray = new object[2]
      {
        (object) this,
        (object) result
      };
      // Hands both this instance and the server result to the engine; nothing is returned to the
      // caller.
      ScriptEngineHost.GetEngine().ciz(ScriptEngineHost.GetResourceStream(), "SE]>)m-X5b", objArray);
    }

    private void OnDataProcessed_registrationFailed(LicenseUpdateEventArgs resultData)
    {
      // The null-conditional call makes raising the event a no-op when nobody has subscribed.
      this.Updated?.Invoke(resultData);
    }

    public override void DataProcessingFailed(TargetException exception)
    {
      // Marking data as pending lets the rescheduled send go out; a server failure waits 120
      // minutes, twice the 60 used for a sending failure.
      UpdateHasData(true);
      delay.ForceSending(TimeSpan.FromMinutes(120d));
      this.Log.Info("Connection or server failure during registration verify. Retry scheduled.");
    }

    public override void DataSendingFailed(SendingFailedException exception)
    {
      UpdateHasData(true);
      delay.ForceSending(TimeSpan.FromMinutes(60d));
      this.Log.Info("Request cannot be send during registration verify. Retry scheduled.");
    }

    public override Type GetResultType()
    {
      return typeof (LicenseResult);
    }

    internal void ForceRefresh()
    {
      // A zero delay asks for the next send as soon as the delay strategy allows.
      this.delay.ForceSending(TimeSpan.Zero);
    }

    internal void ForceRefreshIn(TimeSpan checkOnlineTimeout, bool isDataCheckAlreadyForced)
    {
      // An earlier pending send is kept: with data pending, a next send at 30 s and a 60 s
      // timeout, only this message is logged; with the next send at 300 s it is pulled in to 60 s.
      if (this.cachedHasData && base.NextDataTime < checkOnlineTimeout)
      {
        this.Log.Info("License check online already pending at {time} sec.", new object[1]
        {
          (object) base.NextDataTime.TotalSeconds
        });
      }
      else
      {
        this.Log.Info("If no license check is received within {s} sec, force online license verify it at {t} sec.",
          new object[2]
          {
            (object) base.NextDataTime.TotalSeconds,
            (object) checkOnlineTimeout.TotalSeconds
          });
        delay.ForceSending(checkOnlineTimeout);
        // Without the already-forced flag only the delay is moved and TryGetData_local will not
        // attempt the local shortcut.
        if (!isDataCheckAlreadyForced)
          return;
        forceRetry = true;
      }
    }

    private static byte[] GetConfigStringBinary(string configString)
    {
        // Parses two hex characters per byte, so "0AFF" gives {0x0A, 0xFF}; an odd length makes
        // the final Substring throw, and non-hex characters throw FormatException.
        int length = configString.Length;
        byte[] numArray = new byte[length / 2];
        for (int index = 0; index < length; index += 2)
            numArray[index / 2] = Convert.ToByte(configString.Substring(index, 2), 16);
      return numArray;
    }

    private static byte[] GetSigningCertificate(XmlDocument doc)
    {
      return (byte[]) ScriptEngineHost.GetEngine().ceg(ScriptEngineHost.GetResourceStream(), "", new object[1]
      {
        (object) doc
      });
    }

    internal bool VerifySignatureFile()
    {
      // A missing license file counts as unverified instead of raising an exception.
      if (!File.Exists(this.configFilePath))
        return false;
      byte[] protectedData = File.ReadAllBytes(this.configFilePath);
      // The file bytes go through ProtectedDataHelper.Unprotect before being read as UTF-8 XML.
      byte[] bytes = ProtectedDataHelper.Unprotect(protectedData);
      string xml = Encoding.UTF8.GetString(bytes);
      XmlDocument doc = new XmlDocument();
      // Malformed XML throws XmlException, which is not caught here and reaches the caller.
      doc.LoadXml(xml);
      SignedXml signedXml = new SignedXml(doc);
      // Only the first Signature element in the document is checked.
      XmlNodeList elementsByTagName = doc.GetElementsByTagName("Signature");
      if (elementsByTagName == null || elementsByTagName.Count == 0 || !(elementsByTagName[0] is XmlElement))
        return false;
      XmlElement xmlElement = (XmlElement) elementsByTagName[0];
      signedXml.LoadXml(xmlElement);
      byte[] publicKey = publicKeyProvider();
      if (publicKey == null)
        return false;
      using (RSACryptoServiceProvider key = new RSACryptoServiceProvider())
      {
        // The provider's bytes must be a CSP key blob; the key is disposed when the using block
        // ends.
        key.ImportCspBlob(publicKey);
        return signedXml.CheckSignature((AsymmetricAlgorithm) key);
      }
    }

    /// <summary>
    /// Performs the same signature check as VerifySignatureFile on an already loaded document with
    /// a caller-supplied key; doc must be non-null, rsa is not checked.
    /// </summary>
    internal static bool VerifySignature(XmlDocument doc, RSA rsa)
    {
        Microsoft.Requires.NotNull<XmlDocument>(doc, nameof(doc));
        SignedXml signedXml = new SignedXml(doc);
        XmlNodeList elementsByTagName = doc.GetElementsByTagName("Signature");
        if (elementsByTagName == null || elementsByTagName.Count == 0 ||
            !(elementsByTagName[0] is XmlElement signatureElement))
            return false;
        signedXml.LoadXml(signatureElement);
        return signedXml.CheckSignature((AsymmetricAlgorithm) rsa);
    }

    private byte[] GetMachineKey()
    {
        return (byte[]) ScriptEngineHost.GetEngine().ceg(ScriptEngineHost.GetResourceStream(), "", new object[1]
        {
          (object) this
        });
    }

    private string GetMachineKeyHex()
    {
      return (string) ScriptEngineHost.GetEngine().ceg(ScriptEngineHost.GetResourceStream(), "", new object[1]
      {
        (object) this
      });
    }

    private bool TryGetData_local()
    {
        // The flag is consumed before any check, so one forced request gets at most one local
        // shortcut, even if VerifySignatureFile throws.
        bool wasForced = forceRetry;
        forceRetry = false;
        if (publicKeyProvider() == null)
            return false;
        // The file is only checked for forced requests; a missing file or a bad signature falls
        // through to true, so the online check still runs.
        if (wasForced && VerifySignatureFile())
        {
            this.Log.Info("License signature is valid. Forced online license check skipped.");
            return false;
        }

        return true;
    }
}
