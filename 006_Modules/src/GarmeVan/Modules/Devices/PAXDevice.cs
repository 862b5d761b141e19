/*
 * Exposes a PAX payment terminal as a registered device by wrapping one PaxLibApi instance, which
 * this class owns. OnStart starts the library, builds a ConnectRequest for the configured
 * transport and connects. It may also run a DLL step. OnStop disconnects and shuts the library
 * down. Every public member forwards to the library while holding m_lockObject. For the async
 * calls, that lock covers only the synchronous part that returns the Task; it is released before
 * the Task completes, so calls are serialized when they start but may overlap while they run.
 */
using Connection.Layer.Csharp.Lib;
using Connection.Layer.Csharp.Lib.src;
using Connection.Layer.Csharp.Lib.src.Model;

using DryIoc;

using JsonRPC;

using MPos.ConnectionLayer;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Devices;

using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static GarmeVan.Modules.Devices.PAXDevice;

namespace GarmeVan.Modules.Devices
{
	/// <summary>
	/// The device is registered under the name "PAX". The enum attributes name the enum types used
	/// by this device's RPC members, so they are included in the JavaScript proxy.
	/// </summary>
	[DeviceAttribute(nameof(PAX))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(CommDeviceType))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(MobilePosAdapterEvent))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(MobilePosStatus))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(MobilePosConnectionType))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(MobilePosTransportProtocol))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(DeviceIdentifier))]
	public class PAXDevice : DeviceAsyncBase<PAXDeviceConfig>, IPAXDevice, IRPCMethodCallSynchronizationContextProvider
	{
		public const string PAX = nameof(PAX);

		/// <summary>
		/// Through IRPCMethodCallSynchronizationContextProvider, gives RPC method calls the context
		/// of this device's own dispatcher.
		/// </summary>
		public SynchronizationContext SynchronizationContext => m_dispatcher.SynchronizationContext;

		/// <summary>
		/// The dispatcher's name is resolved through StringResolver in the constructor and is fixed
		/// for the lifetime of the instance.
		/// </summary>
		private readonly NamedDispatcher m_dispatcher;

		/// <summary>
		/// This single lock guards every call into m_paxLibApi, including Dispose.
		/// </summary>
		private readonly object m_lockObject = new();

		private readonly PaxLibApi m_paxLibApi = new();

		public PAXDevice(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container)
		{
			m_dispatcher = new NamedDispatcher(StringResolver.GetString(-1889618524));
		}

		/// <summary>
		/// Disposal happens under the lock, so it cannot interleave with the synchronous part of
		/// another library call. The base class is disposed first, then the library, then the
		/// dispatcher.
		/// </summary>
		public override void Dispose()
		{
			lock (m_lockObject)
			{
				base.Dispose();
				m_paxLibApi.Dispose();
				m_dispatcher?.Dispose();
			}
		}

		protected override async Task OnStart()
		{
			// With no transport configured, start returns quietly: the library is neither started
			// nor connected, and OnStop later sees IsStartedUp as false.
			PAXDeviceConfig deviceConfig = DeviceConfig;

			if (!deviceConfig.CommDeviceType.HasValue)
			{
				return;
			}

			if (!await StartupAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				throw new Exception("Did not start PAX Consolidation API reliably");
			}

			var connectRequest = new ConnectRequest()
			{
				DeviceIdentifier = ((int)deviceConfig.DeviceIdentifier),
				CommDeviceType = ((int)deviceConfig.CommDeviceType.Value)
			};

			// The default label shares the serial branch, so any transport value not listed here
			// is treated as serial.
			switch (deviceConfig.CommDeviceType.Value)
			{
				case CommDeviceType.CommDeviceSerial:
				default:
					{
						// Only the first configured port is used; for example, port 3 becomes
						// "COM3". First throws if DeviceHelper returns no ports.
						byte comPort = DeviceHelper.GetComPorts(deviceConfig).First();
						connectRequest.DeviceName = $"COM{comPort}";
						break;
					}
				case CommDeviceType.CommDeviceUSB:
					// VendorId and ProductId are hex text without a "0x" prefix (AllowHexSpecifier
					// rejects one). For example, "1A2B" parses to 6699. Invalid text throws
					// FormatException.
					connectRequest.UsbVendorId = int.Parse(deviceConfig.VendorId, NumberStyles.AllowHexSpecifier);
					connectRequest.UsbProductId = int.Parse(deviceConfig.ProductId, NumberStyles.AllowHexSpecifier);
					break;
				case CommDeviceType.CommDeviceSocks:
					connectRequest.IpAddress = deviceConfig.IpAddress;
					connectRequest.IpPort = deviceConfig.IpPort;
					connectRequest.MacAddress = deviceConfig.MacAddress;
					break;
				case CommDeviceType.CommDeviceFlash:
					throw new NotSupportedException();
			}

			if (!await ConnectAsync(connectRequest).ConfigureAwait(continueOnCapturedContext: false))
			{
				throw new Exception("Pax Consolidation API connection failed");
			}

			// The DLL step runs only when the terminal reports EmvApplicationSelection and a
			// BankHost is configured. TidFlags falls back to "1", and a null DllResult fails the
			// start.
			if (PosStatus == MobilePosStatus.EmvApplicationSelection && deviceConfig.DllConfiguration?.BankHost != null && (await DllAsync(deviceConfig.DllConfiguration.BankHost, deviceConfig.DllConfiguration.TidFlags ?? "1").ConfigureAwait(continueOnCapturedContext: false)) == null)
			{
				throw new Exception("Pax Consolidation API failed to open dll");
			}
		}

		protected override async Task OnStop()
		{
			// Disconnect is attempted only if the library reports being started up. If it returns
			// false, the exception is thrown before Shutdown runs.
			if (IsStartedUp && !await DisconnectAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				throw new Exception("Failed to disconnect from PAX API");
			}
			Shutdown();
		}

		public bool IsStartedUp
		{
			get
			{
				lock (m_lockObject)
				{
					// The library reports its state as an int; any nonzero value counts as
					// started.
					return m_paxLibApi.IsStartedUp() != 0;
				}
			}
		}

		public int CurrentPos
		{
			get
			{
				lock (m_lockObject)
				{
					// Like the getters below, this is a locked passthrough. The value is read from
					// the library on each access and not cached here.
					return m_paxLibApi.GetCurrentPos();
				}
			}
		}

		public PosInfo PosInfo
		{
			get
			{
				lock (m_lockObject)
				{
					return m_paxLibApi.GetPosInfo();
				}
			}
		}

		public string PosId
		{
			get
			{
				lock (m_lockObject)
				{
					return m_paxLibApi.GetPosId();
				}
			}
		}

		public string PosTerminalId
		{
			get
			{
				lock (m_lockObject)
				{
					return m_paxLibApi.GetPosTerminalId();
				}
			}
		}

		public TransactionResult LastTransaction
		{
			get
			{
				lock (m_lockObject)
				{
					return m_paxLibApi.GetLastTransaction();
				}
			}
		}

		public string PosSoftwareVersion
		{
			get
			{
				lock (m_lockObject)
				{
					return m_paxLibApi.GePosSoftwareVersion();
				}
			}
		}

		public string SoftwareVersion
		{
			get
			{
				lock (m_lockObject)
				{
					return m_paxLibApi.GeSoftwareVersion();
				}
			}
		}

		public MobilePosAdapterEvent PosEvent
		{
			get
			{
				lock (m_lockObject)
				{
					// The library returns the event as text, which is parsed by enum member name.
					// Text that matches no member makes Enum.Parse throw instead of returning a
					// default.
					return (MobilePosAdapterEvent)Enum.Parse(typeof(MobilePosAdapterEvent), m_paxLibApi.GetPosEvent());
				}
			}
		}

		public MobilePosStatus PosStatus
		{
			get
			{
				lock (m_lockObject)
				{
					// Parsed the same way as PosEvent. OnStart reads this right after connecting
					// to decide whether the DLL step is needed.
					return (MobilePosStatus)Enum.Parse(typeof(MobilePosStatus), m_paxLibApi.GetPosStatus());
				}
			}
		}

		public void SetUserId(string newUserId)
		{
			lock (m_lockObject)
			{
				m_paxLibApi.SetUserId(newUserId);
			}
		}

		public Task<bool> StartupAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			lock (m_lockObject)
			{
				// The lock is released once the library returns the Task, so OnStart awaits the
				// startup result outside the lock.
				return m_paxLibApi.Startup(cancellationToken);
			}
		}

		public Task<bool> ConnectAsync(ConnectRequest connectRequest, CancellationToken cancellationToken = default(CancellationToken))
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.Connect(connectRequest, cancellationToken);
			}
		}

		public Task<bool> DisconnectAsync(CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.Disconnect(cancellationToken);
			}
		}

		public void Shutdown()
		{
			lock (m_lockObject)
			{
				m_paxLibApi.Shutdown();
			}
		}

		public void Reboot()
		{
			lock (m_lockObject)
			{
				m_paxLibApi.Reboot();
			}
		}

		/// <summary>
		/// OnStart uses this with the configured BankHost. DllWithTidAsync below differs only by
		/// also passing an explicit terminal id.
		/// </summary>
		public Task<DllResult> DllAsync(BankHost bankHost, string tidFlags, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.Dll(bankHost, tidFlags, cancellationToken);
			}
		}

		public Task<DllResult> DllWithTidAsync(string terminalId, BankHost bankHost, string tidFlags, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.DllWithTid(terminalId, bankHost, tidFlags, cancellationToken);
			}
		}

		public Task<ReadNationalCardResult> ReadNationalCardAsync(int waitCardTimeout, int cardType, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.ReadNationalCard(waitCardTimeout, cardType, cancellationToken);
			}
		}

		/// <summary>
		/// Amounts are passed through as int without any conversion or range check in this class.
		/// </summary>
		public Task<PaymentResult> PaymentAsync(int amount, int onlineFlag, string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.Payment(amount, onlineFlag, addDataField47, addDataField48, cancellationToken);
			}
		}

		public Task<PaymentResult> PaymentCashbackAsync(int paymentAmount, int paymentCashbackAmount, string payTechFilter, string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.PaymentCashback(paymentAmount, paymentCashbackAmount, payTechFilter, addDataField47, addDataField48, cancellationToken);
			}
		}

		public Task<ReversalResult> ReversePaymentAsync(CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.ReversePayment(cancellationToken);
			}
		}

		/// <summary>
		/// This variant of ReversePaymentAsync also forwards the two additional data fields.
		/// RetroactiveReversePaymentAsync adds RetroactiveReversalData on top of them.
		/// </summary>
		public Task<ReversalResult> ReversePaymentExtAsync(string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.ReversePaymentExt(addDataField47, addDataField48, cancellationToken);
			}
		}

		public Task<ReversalResult> RetroactiveReversePaymentAsync(RetroactiveReversalData retroactiveReversalData, string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.RetroactiveReversePayment(retroactiveReversalData, addDataField47, addDataField48, cancellationToken);
			}
		}

		public Task<RefundResult> RefundAsync(int amount, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.Refund(amount, cancellationToken);
			}
		}

		public Task<PreAuthorizationResult> PreAuthorizationAsync(int preAuthorizationAmount, string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.PreAuthorization(preAuthorizationAmount, addDataField47, addDataField48, cancellationToken);
			}
		}

		/// <summary>
		/// Closing a pre-authorization identifies it by the code, the last four PAN digits, the
		/// acquirer and the service id. IntegrativeAuthorizationAsync below takes the same
		/// parameters.
		/// </summary>
		public Task<PreAuthorizationResult> ClosePreAuthorizationAsync(int preAuthorizationAmount, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.ClosePreAuthorization(preAuthorizationAmount, preAuthorizationCode, lastFourPanDigits, acquirerId, serviceId, addDataField47, addDataField48, cancellationToken);
			}
		}

		public Task<PreAuthorizationResult> IntegrativeAuthorizationAsync(int preAuthorizationAmount, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47, string addDataField48, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.IntegrativeAuthorization(preAuthorizationAmount, preAuthorizationCode, lastFourPanDigits, acquirerId, serviceId, addDataField47, addDataField48, cancellationToken);
			}
		}

		/// <summary>
		/// The three totals methods differ only in which library call they forward to. All return a
		/// TotalResult.
		/// </summary>
		public Task<TotalResult> LocalTotalsAsync(CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.LocalTotals(cancellationToken);
			}
		}

		public Task<TotalResult> DailyTotalsAsync(CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.DailyTotals(cancellationToken);
			}
		}

		public Task<TotalResult> HostTotalsAsync(CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.HostTotals(cancellationToken);
			}
		}

		/// <summary>
		/// Takes a raw command string, while CardInteractionRequestAsync below takes a structured
		/// request. Both yield a CardInteractionResult.
		/// </summary>
		public Task<CardInteractionResult> CardInteractionAsync(string cardInteractionCommand, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.CardInteraction(cardInteractionCommand, cancellationToken);
			}
		}

		public Task<CardInteractionResult> CardInteractionRequestAsync(CardInteractionRequest request, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.CardInteractionRequest(request, cancellationToken);
			}
		}

		public Task<bool> CloseSessionAsync(CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.CloseSession(cancellationToken);
			}
		}

		public Task<DataAcquisitionResult> DataAcquisitionAsync(DataAcquisitionRequest dataAcquisitionRequest, CancellationToken cancellationToken = default)
		{
			lock (m_lockObject)
			{
				return m_paxLibApi.DataAcquisition(dataAcquisitionRequest, cancellationToken);
			}
		}

		/// <summary>
		/// Runs synchronously under the same lock. Pending transaction Tasks do not hold the lock,
		/// so this call can proceed while a payment is still in progress.
		/// </summary>
		public void CancelTransaction()
		{
			lock (m_lockObject)
			{
				m_paxLibApi.CancelTransaction();
			}
		}

		/// <summary>
		/// Synchronous like CancelTransaction and Reboot: it returns once the library call itself
		/// returns.
		/// </summary>
		public void ShowPosMenu()
		{
			lock (m_lockObject)
			{
				m_paxLibApi.ShowPosMenu();
			}
		}
	}
}
