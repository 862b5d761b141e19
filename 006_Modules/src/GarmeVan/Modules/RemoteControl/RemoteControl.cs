/*
 * Links this machine to a website for remote control over a WebSocket. Setting Enabled to true
 * creates the mouse highlight and session-code window on the UI dispatcher, starts a
 * mouse-movement detector and opens the connection. Incoming messages are handled on the UI
 * thread, and received session codes become a URL, a PNG QR-code data URI and a
 * SessionCodeReceived event. Errors are kept as bit flags in CurrentErrorState, and each change
 * refreshes the views and raises ErrorStatusChanged. The constructor's UpdateErrorState must
 * compute _baseUrl before any Connect uses it.
 */
using DryIoc;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using QRCoder;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.RemoteControl;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Input.MouseHighlight;
using GarmeVan.Modules.RemoteControl.Connection;
using GarmeVan.Modules.RemoteControl.Connection.WebSockets;
using GarmeVan.Modules.RemoteControl.Messages;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.RemoteControl;

public partial class RemoteControl : IRemoteControl, IDisposable
{
	private readonly ILogger _logger;

	private readonly ISiteRemote _siteRemote;

	private readonly ILocalization _localization;

	private readonly ITheme _theme;

	private readonly IWindows _windows;

	private readonly IMouseHighlighters _mouseHighlighters;

	/// <summary>
	/// Guards _enabled and _sessionActive. Monitor locks are reentrant, so the Enabled setter can
	/// call Disconnect, which takes the lock again through CloseActiveSession.
	/// </summary>
	private readonly object _sync = new object();

	private bool _enabled;

	private bool _sessionActive;

	/// <summary>
	/// Created in Connect and released and nulled in Disconnect.
	/// </summary>
	private EventDebouncer? _debouncer;

	private MouseMoveDetector? _mouseMoveDetector;

	/// <summary>
	/// Captured in the constructor so that socket, detector and debouncer callbacks can reach UI
	/// objects.
	/// </summary>
	private Dispatcher _dispatcher;

	private readonly MessageFactory _messageFactory;

	/// <summary>
	/// Scheme, host and optional port set by UpdateErrorState; the socket URL and the session URL
	/// append a suffix to it.
	/// </summary>
	private string _baseUrl;

	private WebSocketConnection? _connection;

	public IMouseHighlight? MouseCursorHighlight { get; private set; }

	public SessionCodeDisplay? SessionCodeDisplay { get; private set; }

	public global::GarmeVan.Configuration.RemoteControlConfig RemoteControlConfig { get; }

	public GarmeVan.Modules.Contracts.RemoteControl.Errors CurrentErrorState { get; private set; }

	public string? CurrentSessionCode { get; private set; }

	public string? CurrentSessionCodeImageUri { get; private set; }

	public event SessionCodeReceivedEventHandler? SessionCodeReceived;

	public event ErrorStatusChangedEventHandler? ErrorStatusChanged;

	public bool Enabled
	{
		get
		{
			lock (_sync)
			{
				return _enabled;
			}
		}
		set
		{
			lock (_sync)
			{
				// Assigning the current value is ignored, so Connect and Disconnect run only on a
				// real change.
				if (value == _enabled)
				{
					return;
				}
				_enabled = value;
				if (_enabled)
				{
					Connect();
				}
				else
				{
					Disconnect();
				}
			}
		}
	}

	public bool IsSessionActive
	{
		get
		{
			lock (_sync)
			{
				return _sessionActive;
			}
		}
	}

	public RemoteControl(IContainer container, ILogger logger, ISiteRemote siteRemote, ILocalization localization, ITheme theme, global::GarmeVan.Configuration.GarmeVanConfig config, IWindows windows, IMouseHighlighters mouseHighlighters)
	{
		_logger = logger;
		_siteRemote = siteRemote;
		_localization = localization;
		_theme = theme;
		_windows = windows;
		_mouseHighlighters = mouseHighlighters;
		RemoteControlConfig = config.RemoteControl;
		_messageFactory = new MessageFactory(container);
		// Requires Application.Current to exist when the constructor runs.
		_dispatcher = global::System.Windows.Application.Current.Dispatcher;
		// Fills _baseUrl; if the registration data cannot be read, the NotRegisteredToSiteRemote
		// flag is set instead.
		UpdateErrorState();
	}

	public void RequestNewCode()
	{
		lock (_sync)
		{
			// With no active session the request goes to the server; otherwise only the local
			// session flag is cleared, and nothing is sent.
			if (!IsSessionActive)
			{
				_connection.Send(StringResolver.GetString(-1889628680), global::System.Array.Empty<object>());
			}
			else
			{
				SendSessionClosedAndCloseConnection(sendSessionClosed: false);
			}
		}
	}

	public void CloseActiveSession()
	{
		lock (_sync)
		{
			SendSessionClosedAndCloseConnection(sendSessionClosed: true);
		}
	}

	private void Connect()
	{
		// Invoke is synchronous, so the highlight and code display exist before detection and the
		// connection start.
		_dispatcher.Invoke(delegate
		{
			CreateMouseCursorHighlight();
		});
		RemoveErrorStates(GarmeVan.Modules.Contracts.RemoteControl.Errors.Disabled);
		_logger.Debug(StringResolver.GetString(-1889628725), StringResolver.GetString(-1889629561), LogType.Screen);
		// The 0.1 second interval governs how OnMouseMovement's inactivity signals are coalesced.
		_debouncer = new EventDebouncer(global::System.TimeSpan.FromSeconds(0.1), true);
		_mouseMoveDetector = new MouseMoveDetector();
		_mouseMoveDetector.Start();
		_mouseMoveDetector.MouseMovementDetected += OnMouseMovement;
		_connection = new WebSocketConnection(_baseUrl + StringResolver.GetString(-1889635779), _logger, _messageFactory, RemoteControlConfig, _siteRemote);
		_connection.ConnectingFailed += OnConnectingFailed;
		_connection.ConnectionOpen += OnConnectionOpen;
		_connection.MessageReceived += OnMessageReceived;
		_connection.ConnectionLost += OnConnectionLost;
		// Not awaited; failures are reported through the ConnectingFailed event instead.
		_connection.StartAsync();
	}

	private void Disconnect()
	{
		_dispatcher.Invoke(delegate
		{
			DestroyMouseCursorHighlight();
		});
		_mouseMoveDetector?.Dispose();
		_mouseMoveDetector = null;
		// Runs before the connection is disposed so the session-closed message can still go out.
		CloseActiveSession();
		_connection?.Dispose();
		_connection = null;
		_debouncer.Dispose();
		_debouncer = null;
	}

	private void SendSessionClosedAndCloseConnection(bool sendSessionClosed)
	{
		// Without an active session nothing is logged or sent, so repeated calls have no effect.
		if (!_sessionActive)
		{
			return;
		}
		_logger.Debug(StringResolver.GetString(-1889635835), StringResolver.GetString(-1889629561), LogType.Screen);
		_sessionActive = false;
		if (sendSessionClosed)
		{
			_connection?.Send(StringResolver.GetString(-1889628680), global::System.Array.Empty<object>());
		}
	}

	public void Dispose()
	{
		// Goes through the setter so disposal runs the full Disconnect path, and does nothing when
		// already disabled.
		Enabled = false;
	}

	private void DestroyMouseCursorHighlight()
	{
		MouseCursorHighlight?.Remove();
		MouseCursorHighlight = null;
		SessionCodeDisplay?.ForceClose();
		SessionCodeDisplay = null;
	}

	private void CreateMouseCursorHighlight()
	{
		// Removes the previous highlight and display first so a refresh never leaves two on
		// screen.
		DestroyMouseCursorHighlight();
		if (RemoteControlConfig.Ui.ShowMouseHighlight)
		{
			MouseCursorHighlight = _mouseHighlighters.Create(RemoteControlConfig.Ui.MouseHighlightColor, (float)RemoteControlConfig.Ui.MouseHighlightScale);
		}
		// Depends on the configuration's Enabled flag, not on this object's Enabled property.
		if (RemoteControlConfig.Enabled)
		{
			SessionCodeDisplay = new SessionCodeDisplay(RemoteControlConfig, _localization, _theme, _windows);
		}
	}

	internal void RefreshSessionUi()
	{
		_dispatcher.Invoke(delegate
		{
			CreateMouseCursorHighlight();
		});
	}

	private void SetSessionCodeImageUri(string uri)
	{
		// The configured integer is cast directly to QRCoder's error-correction enum.
		QRCodeGenerator.ECCLevel eCCLevel = (QRCodeGenerator.ECCLevel)RemoteControlConfig.Ui.QrCodeErrorCorrectionLevel;
		string graphicsText = new PayloadGenerator.Url(uri).ToString();
		using (Bitmap? icon = ((!string.IsNullOrEmpty(RemoteControlConfig.Ui.QrCodeIconFilePath)) ? new Bitmap(Path.GetFullPath(RemoteControlConfig.Ui.QrCodeIconFilePath)) : null))
		{
			using (QRCodeGenerator qRCodeGenerator = new QRCodeGenerator())
			{
				using (QRCodeData data = qRCodeGenerator.CreateQrCode(graphicsText, eCCLevel, forceUtf8: false, utf8BOM: false, QRCodeGenerator.EciMode.Default))
				{
					using (QRCode qRCode = new QRCode(data))
					{
						System.Windows.Media.Color darkColor = global::System.Windows.Media.Colors.White;
						System.Windows.Media.Color lightColor = global::System.Windows.Media.Colors.Black;
						// By GetGraphic's parameter order, black fills the modules and white the
						// background. Each module is 20 pixels, and the optional icon covers 27
						// percent of the image with a 6 pixel border.
						using (Bitmap graphic = qRCode.GetGraphic(20, lightColor.ToColor(), darkColor.ToColor(), icon, 27, 6, drawQuietZones: true))
						{
							using (MemoryStream memoryStream = new MemoryStream())
							{
								graphic.Save(memoryStream, ImageFormat.Png);
								// The PNG bytes are base64-encoded after a fixed prefix to form an
								// image URI.
								CurrentSessionCodeImageUri = StringResolver.GetString(-1889621346) + Convert.ToBase64String(memoryStream.ToArray());
							}
						}
					}
				}
			}
		}
	}

	internal void HandleSessionCodeReceived(string code)
	{
		CurrentSessionCode = code;
		// The session URL is _baseUrl, a fixed path and the code. The QR image is built before the
		// event is raised, so handlers can read CurrentSessionCodeImageUri.
		string url = _baseUrl + StringResolver.GetString(-1889635716) + CurrentSessionCode;
		SetSessionCodeImageUri(url);
		this.SessionCodeReceived?.Invoke(code);
		_dispatcher.Invoke(delegate
		{
			SessionCodeDisplay?.SetUrl(url);
		});
	}

	private void UpdateErrorState()
	{
		// Both flags are cleared first so that a successful read leaves neither set.
		RemoveErrorStates(GarmeVan.Modules.Contracts.RemoteControl.Errors.NotConfigured, GarmeVan.Modules.Contracts.RemoteControl.Errors.NotRegisteredToSiteRemote);
		try
		{
			global::GarmeVan.SiteRemote.RegistrationData registrationData = _siteRemote.RegistrationData;
			int webServicePort = registrationData.WebServicePort;
			string serverName = registrationData.ServerName;
			// Port 443 yields a URL without a port. Any other port, such as 8443, is formatted
			// with the server name into the URL.
			_baseUrl = ((webServicePort != 443) ? string.Format(StringResolver.GetString(-1889635727), serverName, webServicePort) : (StringResolver.GetString(-1889635745) + serverName));
		}
		catch (global::System.Exception ex)
		{
			// Logs only when the flag is newly set, because AddErrorState returns false if it is
			// already present.
			if (AddErrorState(GarmeVan.Modules.Contracts.RemoteControl.Errors.NotRegisteredToSiteRemote))
			{
				_logger.Error(_localization.GetString(StringResolver.GetString(-1889635666)) + string.Format(StringResolver.GetString(-1889635686), ex), StringResolver.GetString(-1889629561), LogType.Screen);
			}
		}
	}

	private void OnConnectingFailed(global::System.Exception exception)
	{
		global::System.IO.StringWriter stringWriter = new global::System.IO.StringWriter();
		// Walks the inner-exception chain, writing one message per line.
		for (global::System.Exception ex = exception; ex != null; ex = ex.InnerException)
		{
			stringWriter.WriteLine(ex.Message);
		}
		if (AddErrorState(GarmeVan.Modules.Contracts.RemoteControl.Errors.ConnectingFailed))
		{
			_logger.Error(string.Format(StringResolver.GetString(-1889635603), stringWriter), StringResolver.GetString(-1889629561), LogType.Screen);
		}
	}

	private void OnMouseMovement(bool active)
	{
		if (!active)
		{
			// Only inactivity signals are passed to the debouncer, and the queued action closes
			// the session and notifies the server if one is still active.
			_debouncer.Debounce(delegate
			{
				if (IsSessionActive)
				{
					CloseActiveSession();
				}
			});
		}
	}

	private void OnConnectionLost()
	{
		lock (_sync)
		{
			// The socket is gone, so the session is ended locally without sending anything.
			SendSessionClosedAndCloseConnection(sendSessionClosed: false);
			AddErrorState(GarmeVan.Modules.Contracts.RemoteControl.Errors.ConnectionLost);
		}
	}

	private void RemoveErrorStates(params GarmeVan.Modules.Contracts.RemoteControl.Errors[] errors)
	{
		foreach (GarmeVan.Modules.Contracts.RemoteControl.Errors error in errors)
		{
			// Clears each flag bitwise; the views are refreshed once even if none was set.
			CurrentErrorState &= ~error;
		}
		UpdateErrorStateViews();
	}

	private bool AddErrorState(GarmeVan.Modules.Contracts.RemoteControl.Errors error)
	{
		// Returns false when every bit of error is already set, letting callers log only new
		// errors.
		if ((CurrentErrorState & error) == error)
		{
			return false;
		}
		CurrentErrorState |= error;
		UpdateErrorStateViews();
		return true;
	}

	private void UpdateErrorStateViews()
	{
		// Queued asynchronously so callers holding _sync never wait on the UI thread. A nonzero
		// state hides the highlight without destroying it.
		_dispatcher.InvokeAsync(delegate
		{
			if (CurrentErrorState != 0 && MouseCursorHighlight != null)
			{
				MouseCursorHighlight.Visible = false;
			}
			SessionCodeDisplay?.SetError(CurrentErrorState);
		});
		// Raised on the calling thread, possibly before the queued UI update has run.
		this.ErrorStatusChanged?.Invoke(CurrentErrorState);
	}

	private void OnMessageReceived(IMessage? message)
	{
		// Handles each message synchronously on the UI thread. Exceptions are logged with the
		// message type's name and do not propagate back to the connection.
		_dispatcher.Invoke(delegate
		{
			try
			{
				message.Handle();
			}
			catch (global::System.Exception value)
			{
				_logger.Error(string.Format(StringResolver.GetString(-1889628795), message.GetType().Name, value), StringResolver.GetString(-1889629561), LogType.Screen);
			}
		});
	}

	internal void ResetConnection()
	{
		_logger.Debug(StringResolver.GetString(-1889635624), StringResolver.GetString(-1889629561), LogType.Screen);
		// Ends the session locally without messaging, then rebuilds the highlight and code
		// display.
		SendSessionClosedAndCloseConnection(sendSessionClosed: false);
		RefreshSessionUi();
	}

	public void OnWebsiteConnected()
	{
		lock (_sync)
		{
			// Marks the session active, which RequestNewCode, SendSessionClosedAndCloseConnection
			// and the inactivity timeout all consult.
			_sessionActive = true;
		}
		_logger.Debug(StringResolver.GetString(-1889635531), StringResolver.GetString(-1889629561), LogType.Screen);
	}
}
