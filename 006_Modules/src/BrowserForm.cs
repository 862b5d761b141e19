/*
 * Hosts one WebView2 control in a borderless form that has no taskbar entry and stands in for a
 * single browser tab, translating between the tab object and the CoreWebView2 core. Startup has a
 * fixed order: the constructor sets creation properties and navigation handlers,
 * GetCoreWebView2Async builds the environment, settings, profile registration and bridge, and
 * SubscribeWebViewEvents then wires the core events and replays the tab's current state into the
 * view. Main-frame and subframe navigation events feed one set of pending-navigation bookkeeping,
 * keyed by navigation id and guarded by a single lock, which drives loading state, navigation
 * reports and restriction redirects. Tab requests such as back, reload, search, zoom and script
 * execution are marshalled onto the UI thread, and ReleaseResources detaches, disposes helpers and
 * closes the form, which in turn unregisters the profile.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Browsers.Edge;
using GarmeVan.Modules.Browsers.Edge.HostObjects;
using GarmeVan.Modules.Contracts.BasicAuthenticationAutomations;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Downloads;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Windows.ZOrder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using IBrowser = GarmeVan.Modules.Contracts.Browsers.IBrowser;
using IEnvironment = GarmeVan.Modules.Contracts.Environment.IEnvironment;
using IWindow = GarmeVan.Modules.Contracts.Windows.IWindow;
using Rectangle = GarmeVan.Configuration.Rectangle;

/// <summary>
/// The form positions itself over the owning browser window by adding the tab's bounds to that
/// window's client-area origin. The collections below are read from WebView2 callbacks and from
/// download completion callbacks, so every access to them goes through syncRoot.
/// </summary>
internal sealed class BrowserForm : Form
{
	/// <summary>
	/// Created per form in the constructor and seeded from the browser settings.
	/// OnServerCertificateErrorDetected consults it, and ReleaseResources disposes it.
	/// </summary>
	private readonly ICertificateErrorsStore certificateErrorsStore;

	private readonly WebViewTab tab;

	private readonly WebView2Globals webViewGlobals;

	private readonly IDevToolCapableUnit devToolUnit;

	private readonly IBrowserHelper browserHelper;

	private readonly IEnvironment environment;

	private readonly ILocalization localization;

	private readonly GarmeVanConfig config;

	private readonly ILogger logger;

	private readonly IDialogs dialogs;

	private readonly IBasicAuthenticationAutomations basicAuthAutomations;

	private readonly ICryptography cryptography;

	private readonly IBrowsers browsers;

	/// <summary>
	/// Obtained through GetInstance instead of being constructed here. The profile is registered
	/// once the core exists and unregistered at most once, guarded by isProfileRegistered and
	/// isProfileUnregistered.
	/// </summary>
	private readonly BrowserProfileRegistry profileRegistry;

	private readonly EdgeProfileKeepAlive profileKeepAlive;

	private readonly GarmeVan.Common.Contracts.IRuntime runtime;

	/// <summary>
	/// True when the browser carries a private label. It selects the profile name and decides
	/// whether GetCoreWebView2Async runs the keep-alive step and which environment it requests.
	/// </summary>
	private readonly bool inPrivateMode;

	private CoreWebView2Environment webViewEnvironment;

	private CoreWebView2Profile profile;

	/// <summary>
	/// The private label when inPrivateMode is set, otherwise the fixed name
	/// "DefaultInPrivateModeEnabled". The same value goes into the creation properties and into the
	/// registry unregister call.
	/// </summary>
	private readonly string profileName;

	/// <summary>
	/// Set only after RegisterProfileUsageAsync completes, so a form closed before that point never
	/// tries to unregister.
	/// </summary>
	private bool isProfileRegistered;

	/// <summary>
	/// Stops a second unregister when both the closed handler and the
	/// disposed-during-initialisation path in GetCoreWebView2Async reach UnregisterProfileUsage.
	/// </summary>
	private bool isProfileUnregistered;

	/// <summary>
	/// Makes ReleaseResources run its body only once, however many times it is called.
	/// </summary>
	private bool isReleased;

	/// <summary>
	/// The owner window whose MovedOrResized event is currently subscribed. It is null until a
	/// browser window is attached and again after release.
	/// </summary>
	private IWindow window;

	private ProtectedBridge bridge;

	private global::System.ComponentModel.IContainer components;

	private WebView2 webView;

	private readonly IDownloads downloads;

	/// <summary>
	/// The most recently started navigation in any frame. ApplyNavigationRestriction reads it to
	/// choose between a main-frame redirect and a frame script redirect, and every
	/// NavigationStarting overwrites it.
	/// </summary>
	private PendingNavigation currentNavigation;

	/// <summary>
	/// Remembers the basic-auth automations used by this form so a repeat challenge arriving right
	/// after stored credentials were sent can be recognised as a failure.
	/// </summary>
	private readonly AutomationCache automationCache = new AutomationCache();

	/// <summary>
	/// Guards activeDownloads, frames and pendingNavigations. C# lock is reentrant, so
	/// HandleNavigationStarting can call FindFrame, IsPendingNavigation and
	/// RemovePendingNavigations while already holding it.
	/// </summary>
	private readonly object syncRoot = new object();

	/// <summary>
	/// Keeps each accepted DownloadHandler referenced until its Finished event removes it.
	/// </summary>
	private readonly List<DownloadHandler> activeDownloads = new List<DownloadHandler>();

	/// <summary>
	/// Holds handles for subframes reported by FrameCreated, removed again on Destroyed. The main
	/// frame never appears here; a null frame stands for it throughout.
	/// </summary>
	private readonly List<FrameHandle> frames = new List<FrameHandle>();

	/// <summary>
	/// Keyed by WebView2 NavigationId. An entry is added on start and removed on completion, or
	/// earlier when another navigation starts in the same frame.
	/// </summary>
	private readonly Dictionary<ulong, PendingNavigation> pendingNavigations = new Dictionary<ulong, PendingNavigation>();

	/// <summary>
	/// InitializeComponent must run before CreationProperties is assigned because it creates
	/// webView and resets CreationProperties to null. The navigation and content-loading handlers
	/// are attached to the WinForms control, which raises them once a core exists.
	/// </summary>
	public BrowserForm(WebViewTab tab, Rectangle bounds, WebView2Globals webViewGlobals, GarmeVanConfig config, IDevToolCapableUnit devToolUnit, IDownloads downloads, IBrowserHelper browserHelper, IEnvironment environment, ILogger logger, ILocalization localization, ICertificateErrors certificateErrors, IBrowsers browsers, ISessions sessions, EdgeProfileKeepAlive profileKeepAlive, GarmeVan.Common.Contracts.IRuntime runtime, IDialogs dialogs, IBasicAuthenticationAutomations basicAuthAutomations, ICryptography cryptography)
	{
		profileRegistry = BrowserProfileRegistry.GetInstance(sessions, config, logger, profileKeepAlive);
		this.tab = tab;
		this.devToolUnit = devToolUnit;
		this.webViewGlobals = webViewGlobals;
		this.config = config;
		this.downloads = downloads;
		this.browserHelper = browserHelper;
		this.environment = environment;
		this.logger = logger;
		this.localization = localization;
		this.browsers = browsers;
		this.profileKeepAlive = profileKeepAlive;
		this.runtime = runtime;
		this.dialogs = dialogs;
		this.basicAuthAutomations = basicAuthAutomations;
		this.cryptography = cryptography;
		certificateErrorsStore = certificateErrors.CreateStore();
		// A null IgnoreCertificateErrors setting counts as false through GetValueOrDefault.
		certificateErrorsStore.IgnoreCertificateErrors = ((BrowserConfig)this.tab.Browser.Settings).IgnoreCertificateErrors.GetValueOrDefault();
		certificateErrorsStore.TrustedHosts = ((BrowserConfig)this.tab.Browser.Settings).AllowedCertificateErrorHosts;
		InitializeComponent();
		inPrivateMode = ((KioskBrowser)tab.Browser).HasPrivateLabel();
		// Either the private label or a fixed default name, so the creation properties below
		// always carry a non-null profile name.
		profileName = inPrivateMode ? ((KioskBrowser)tab.Browser).GetPrivateLabel() : "DefaultInPrivateModeEnabled";
		webView.CreationProperties = new CoreWebView2CreationProperties
		{
			ProfileName = profileName,
			IsInPrivateModeEnabled = inPrivateMode
		};
		// Initial position only. ApplyBounds recomputes it relative to the owner window once
		// SetWindow runs.
		Bounds = (global::System.Drawing.Rectangle)bounds;
		// A disabled control does not receive user input, so DisableInteraction makes the page
		// view-only.
		webView.Enabled = !this.tab.Browser.Settings.DisableInteraction;
		webView.NavigationCompleted += OnNavigationCompleted;
		webView.NavigationStarting += OnNavigationStarting;
		webView.ContentLoading += OnContentLoading;
		this.browsers = browsers;
	}

	/// <summary>
	/// Values with the 25-character prefix "encrypted.microsoft_edge." have that prefix cut off and
	/// the rest decrypted, so "encrypted.microsoft_edge.ABC" becomes DecryptString("ABC"). Null,
	/// empty or unprefixed values come back unchanged.
	/// </summary>
	private string DecryptIfEncrypted(string value)
	{
		if (!string.IsNullOrEmpty(value) && value.StartsWith("encrypted.microsoft_edge."))
		{
			return cryptography.DecryptString(value.Substring(25));
		}
		return value;
	}

	/// <summary>
	/// The deferral covers the whole method, including the awaited dialog, so WebView2 waits for a
	/// response. Stored automation credentials are tried first unless they were just sent for the
	/// same key; otherwise the user is asked through a login dialog.
	/// </summary>
	private async void OnBasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs args)
	{
		using (args.GetDeferral())
		{
			Automation automation = basicAuthAutomations.GetAutomation(args.Uri);
			if (automation != null)
			{
				// The key combines the challenge and the URI around a resolved separator, so the
				// same URI with a different challenge is tracked as a separate entry.
				string automationKey = args.Challenge + StringResolver.GetString(-1889599728) + args.Uri;
				AutomationEntry entry = automationCache.GetAutomation(automationKey);
				// A missing entry, or one last used 1000 ms or more ago, counts as a fresh
				// attempt. AddOrUpdateAutomation refreshes LastUsed. If credentials go out at t=0
				// and the server challenges again at t=300 ms, IsFailed is true and control falls
				// through to the dialog.
				if (entry == null || !entry.IsFailed)
				{
					automationCache.AddOrUpdateAutomation(automation, automationKey);
					args.Response.UserName = DecryptIfEncrypted(automation.UserName);
					args.Response.Password = DecryptIfEncrypted(automation.Password);
					return;
				}
				// The warning is written only on the first failure for this entry. On this path
				// LastUsed is not refreshed, so a challenge arriving more than a second after the
				// last automated attempt tries the stored credentials again.
				if (!entry.ReportedFailure)
				{
					logger.Warn(StringResolver.GetString(-1889610177) + args.Uri + StringResolver.GetString(-1889610134));
				}
				entry.ReportedFailure = true;
			}
			// The dialog is parented to the tab's window and registered with the tab for removal,
			// so it goes away together with the tab.
			ILoginDialog loginDialog = dialogs.CreateLoginDialog(new LoginDialogSettings
			{
				ParentWindowHandle = tab.WindowHandle
			});
			tab.AddResourceToRemove(loginDialog);
			LoginDialogResult result = await ((IDialog<LoginDialogResult>)loginDialog).Show();
			// OK with at least one non-empty field supplies the credentials. Cancel, or OK with
			// both fields empty, cancels the authentication request.
			if (result.CloseResult == DialogCloseResult.Ok && (!string.IsNullOrEmpty(result.UserName) || !string.IsNullOrEmpty(result.Password)))
			{
				args.Response.UserName = result.UserName;
				args.Response.Password = result.Password;
			}
			else
			{
				args.Cancel = true;
			}
		}
	}

	/// <summary>
	/// Decisions are checked in order: internal scheme, host listed in AllowedCertificateErrorHosts
	/// (case-insensitive), the ignore flag (allow with a warning), and finally the store under a
	/// deferral. AlwaysAllow is remembered by WebView2 for the session, which is why
	/// GetCoreWebView2Async clears earlier decisions.
	/// </summary>
	private async void OnServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs args)
	{
		if (browserHelper.IsInternalGarmeVanScheme(args.RequestUri))
		{
			args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
			return;
		}
		Uri uri = new Uri(args.RequestUri);
		if (((BrowserConfig)tab.Browser.Settings).AllowedCertificateErrorHosts.Any(host => host.Equals(uri.Host, StringComparison.InvariantCultureIgnoreCase)))
		{
			args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
			return;
		}
		string requestUrl = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(args.RequestUri);
		string message = string.Format(StringResolver.GetString(-1889610036), args.ErrorStatus, requestUrl, uri.Host);
		if (((BrowserConfig)tab.Browser.Settings).IgnoreCertificateErrors.GetValueOrDefault())
		{
			logger.Warn(message + StringResolver.GetString(-1889605132));
			args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
			return;
		}
		// Captured before the await so a redirect is applied only if the page has not moved
		// elsewhere while the store was deciding.
		string sourceBefore = webView.CoreWebView2.Source;
		using (args.GetDeferral())
		{
			// A null result allows the certificate. An empty string cancels the request without
			// navigating. Any other string is navigated to, and the request is then cancelled.
			string redirectUrl = await certificateErrorsStore.HandleCertificateErrorAsync(args.RequestUri, args.ErrorStatus.ToString(), true);
			if (redirectUrl == null)
			{
				args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
				return;
			}
			if (!string.IsNullOrEmpty(redirectUrl) && sourceBefore == webView.CoreWebView2.Source)
			{
				webView.CoreWebView2.Navigate(redirectUrl);
				logger.Info(string.Format(StringResolver.GetString(-1889609921), requestUrl, args.ErrorStatus));
			}
			args.Action = CoreWebView2ServerCertificateErrorAction.Cancel;
		}
	}

	/// <summary>
	/// When the context menu is disabled, Handled=true suppresses the menu entirely. Otherwise each
	/// builder flag is ANDed with the current history and target state, items are grouped into
	/// named categories in the order of first use, and the default menu is replaced.
	/// </summary>
	private void OnContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs args)
	{
		if (!((BrowserConfig)tab.Browser.Settings).ContextMenu.Enabled.GetValueOrDefault())
		{
			args.Handled = true;
			return;
		}
		ContextMenuBuilder menuSettings = new ContextMenuBuilder(tab.Browser, config);
		menuSettings.ShowBack = menuSettings.ShowBack && webView.CoreWebView2.CanGoBack;
		menuSettings.ShowForward = menuSettings.ShowForward && webView.CoreWebView2.CanGoForward;
		menuSettings.ShowCopyImage = menuSettings.ShowCopyImage && args.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.Image;
		menuSettings.ShowCopy = menuSettings.ShowCopy && args.ContextMenuTarget.HasSelection;
		// Cut needs editable selected text, while Delete below needs only selected text.
		menuSettings.ShowCut = menuSettings.ShowCut && args.ContextMenuTarget.IsEditable && args.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.SelectedText;
		menuSettings.ShowPaste = menuSettings.ShowPaste && args.ContextMenuTarget.IsEditable;
		menuSettings.ShowDelete = menuSettings.ShowDelete && args.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.SelectedText;
		menuSettings.ShowSelectAll = menuSettings.ShowSelectAll && args.ContextMenuTarget.IsEditable;
		menuSettings.ShowUndo = menuSettings.ShowUndo && args.ContextMenuTarget.IsEditable;
		menuSettings.ShowRedo = menuSettings.ShowRedo && args.ContextMenuTarget.IsEditable;
		// Uses the already narrowed ShowCopy, so Search appears only when the target has a
		// selection.
		menuSettings.ShowSearch = menuSettings.ShowSearch && menuSettings.ShowCopy;
		menuSettings.ShowOpenLinkInNewWindow = menuSettings.ShowOpenLinkInNewWindow && args.ContextMenuTarget.HasLinkUri;
		menuSettings.ShowOpenLinkInNewTab = menuSettings.ShowOpenLinkInNewTab && args.ContextMenuTarget.HasLinkUri;
		menuSettings.ShowDownload = menuSettings.ShowDownload && args.ContextMenuTarget.HasSourceUri && args.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.Image;
		menuSettings.ShowOpenImageInNewTab = menuSettings.ShowOpenImageInNewTab && args.ContextMenuTarget.HasSourceUri && args.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.Image;
		List<ContextMenuGroup> categories = new List<ContextMenuGroup>();
		if (menuSettings.ShowBack)
		{
			// Custom items call back into the tab, so the tab's own navigation logic runs instead
			// of WebView2's built-in command.
			AddCustomItem(() => tab.GoBack(), "Tab", localization.GetString("System.General.Navigation.Back"));
		}
		if (menuSettings.ShowForward)
		{
			AddCustomItem(() => tab.GoForward(), "Tab", localization.GetString("System.General.Navigation.Forward"));
		}
		if (menuSettings.ShowReload)
		{
			AddCustomItem(() => tab.Reload(), "Tab", localization.GetString("System.General.Navigation.Reload"));
		}
		if (menuSettings.ShowPrint)
		{
			AddCustomItem(() => tab.Print(), "BrowserMenuItems", localization.GetString("System.BrowserTab.ContextMenu.Body.Print"));
		}
		if (menuSettings.ShowOpenLinkInNewWindow)
		{
			AddCustomItem(OpenLinkInNewWindow, "Link", localization.GetString("System.BrowserTab.ContextMenu.Link.Open"));
		}
		if (menuSettings.ShowOpenLinkInNewTab)
		{
			AddCustomItem(() => tab.Browser.CreateTabForUrl(args.ContextMenuTarget.LinkUri), "Link", localization.GetString("System.BrowserTab.ContextMenu.Link.OpenForTab"));
		}
		if (menuSettings.ShowOpenImageInNewTab)
		{
			AddCustomItem(() => tab.Browser.CreateTabForUrl(args.ContextMenuTarget.SourceUri), "Image", localization.GetString("System.BrowserTab.ContextMenu.Image.OpenForTab"));
		}
		if (menuSettings.ShowCopyImage)
		{
			AddCommandItem(ContextMenuCommand.ContentContextCopyimage, "Clipboard", localization.GetString("System.BrowserTab.ContextMenu.Body.CopyImage"));
		}
		if (menuSettings.ShowUndo)
		{
			AddCommandItem(ContextMenuCommand.ContentContextUndo, "TextOperations", localization.GetString("System.BrowserTab.ContextMenu.Body.Undo"));
		}
		if (menuSettings.ShowRedo)
		{
			AddCommandItem(ContextMenuCommand.ContentContextRedo, "TextOperations", localization.GetString("System.BrowserTab.ContextMenu.Body.Redo"));
		}
		if (menuSettings.ShowCut)
		{
			// Both command ids are looked up. AddCommandItem skips any id missing from the default
			// menu, so whichever one WebView2 offered is reused, and both appear if both were
			// offered.
			AddCommandItem(ContextMenuCommand.Cut, "Clipboard", localization.GetString("System.General.Edit.Cut"));
			AddCommandItem(ContextMenuCommand.ContentContextCut, "Clipboard", localization.GetString("System.General.Edit.Cut"));
		}
		if (menuSettings.ShowCopy)
		{
			AddCommandItem(ContextMenuCommand.Copy, "Clipboard", localization.GetString("System.General.Edit.Copy"));
			AddCommandItem(ContextMenuCommand.ContentContextCopy, "Clipboard", localization.GetString("System.General.Edit.Copy"));
		}
		if (menuSettings.ShowSearch)
		{
			string searchTerm = args.ContextMenuTarget.SelectionText;
			// Splitting with an empty separator array splits on whitespace, so only the first word
			// is shown in the label. A 30-character first word is cut to its first 20 characters
			// plus an ellipsis, while the query still uses the full selection.
			string displayedTerm = searchTerm.Split(Array.Empty<char>())[0];
			if (displayedTerm.Length > 20)
			{
				displayedTerm = displayedTerm.Substring(0, 20) + "…";
			}
			AddCustomItem(() => browsers.OpenUrl(browserHelper.GetSearchQueryUrl(searchTerm), tab.Browser, null), "Tab", localization.GetString("System.BrowserTab.ContextMenu.Search").Replace("[Term]", displayedTerm));
		}
		if (menuSettings.ShowPaste)
		{
			AddCommandItem(ContextMenuCommand.Paste, "Clipboard", localization.GetString("System.BrowserTab.ContextMenu.Body.PasteWithoutFormatting"));
			AddCommandItem(ContextMenuCommand.ContentContextPaste, "Clipboard", localization.GetString("System.BrowserTab.ContextMenu.Body.PasteWithoutFormatting"));
		}
		if (menuSettings.ShowDelete)
		{
			AddCommandItem(ContextMenuCommand.ContentContextDelete, "InlineTextEditing", localization.GetString("System.General.Edit.Delete"));
		}
		if (menuSettings.ShowSelectAll)
		{
			AddCommandItem(ContextMenuCommand.ContentContextSelectall, "InlineTextEditing", localization.GetString("System.General.Edit.SelectAll"));
		}
		// Must run last, because AddCommandItem looks up default items in args.MenuItems, which
		// BuildMenu clears.
		BuildMenu();

		// Builds floating UI browser settings from the current browser and opens the link there as
		// the initial URL.
		void OpenLinkInNewWindow()
		{
			UiBrowserSettings settings = browsers.CreateFloatingUiBrowserSettings(tab.Browser, null);
			((BrowserSettings)settings).InitialUrl = args.ContextMenuTarget.LinkUri;
			browsers.CreateUiBrowser(settings, null, null);
		}

		// Clears the default items and re-adds the grouped ones, putting a separator before every
		// category except the first. Categories exist only once an item has been added, so no
		// empty group is produced. It relies on webViewEnvironment, which GetCoreWebView2Async
		// assigns.
		void BuildMenu()
		{
			args.MenuItems.Clear();
			foreach (ContextMenuGroup category in categories)
			{
				if (args.MenuItems.Count > 0)
				{
					args.MenuItems.Add(webViewEnvironment.CreateContextMenuItem(string.Empty, Stream.Null, CoreWebView2ContextMenuItemKind.Separator));
				}
				foreach (CoreWebView2ContextMenuItem item in category.Items)
				{
					args.MenuItems.Add(item);
				}
			}
		}

		// Creates a new command item without an icon, whose selection runs the given action.
		void AddCustomItem(Action command, string categoryName, string label)
		{
			CoreWebView2ContextMenuItem item = webViewEnvironment.CreateContextMenuItem(label, Stream.Null, CoreWebView2ContextMenuItemKind.Command);
			item.CustomItemSelected += (itemSender, itemArgs) => command();
			AddToCategory(item, categoryName);
		}

		// Reuses the built-in item with the same CommandId so WebView2 performs the command
		// itself. If the default menu did not offer it, nothing is added.
		void AddCommandItem(ContextMenuCommand commandId, string categoryName, string label)
		{
			CoreWebView2ContextMenuItem item = args.MenuItems.FirstOrDefault(menuItem => menuItem.CommandId == (int)commandId);
			if (item == null)
			{
				return;
			}
			AddToCategory(item, categoryName);
		}

		// A category is created on first use, so the menu order follows the first item added to
		// each category, for example Tab before BrowserMenuItems before Link.
		void AddToCategory(CoreWebView2ContextMenuItem item, string categoryName)
		{
			ContextMenuGroup category = categories.FirstOrDefault(group => group.Name == categoryName);
			if (category == null)
			{
				category = new ContextMenuGroup(categoryName);
				categories.Add(category);
			}
			category.Items.Add(item);
		}
	}

	/// <summary>
	/// Creates the Win32 handle without showing the form. This lets InvokeOnUi and BeginInvokeOnUi
	/// work, since both require IsHandleCreated, and lets OnHandleCreated publish the handle to the
	/// tab.
	/// </summary>
	internal void EnsureHandleCreated()
	{
		if (!IsHandleCreated)
		{
			CreateHandle();
		}
	}

	/// <summary>
	/// May be raised off the UI thread, hence the synchronous marshal.
	/// </summary>
	private void OnToggleDevTools(IDevToolCapableUnit unit)
	{
		InvokeOnUi(OpenDevTools);
	}

	/// <summary>
	/// If visibility is set before a handle exists, the handle is created and the form stays
	/// hidden. Real visibility is later driven by OnTabIsVisibleChanged.
	/// </summary>
	protected override void SetVisibleCore(bool value)
	{
		if (!IsHandleCreated)
		{
			CreateHandle();
			value = false;
		}
		base.SetVisibleCore(value);
	}

	/// <summary>
	/// Does nothing when the window is unchanged. Otherwise it unsubscribes from the old window,
	/// makes the tab window owned by the new one with a matching z-order rule, subscribes, and
	/// recomputes bounds. A null window leaves the form positioned against an origin of (0,0).
	/// </summary>
	internal void SetWindow(IWindow newWindow)
	{
		if (window == newWindow)
		{
			return;
		}
		if (window != null)
		{
			window.MovedOrResized -= OnWindowMovedOrResized;
		}
		if (newWindow != null)
		{
			Vanara.PInvoke.HWND hwnd = newWindow.Hwnd;
			ZOrderRule zOrderRule = new ZOrderRule
			{
				ParentWindowHwnd = hwnd
			};
			tab.Window.SetZOrderRule(zOrderRule);
			tab.Window.MakeOwnedWindow(hwnd.DangerousGetHandle().ToInt64());
			newWindow.MovedOrResized += OnWindowMovedOrResized;
		}
		window = newWindow;
		ApplyBounds(GetClientRectangle(window), tab.Bounds);
	}

	private static Rectangle GetClientRectangle(IWindow window)
	{
		if (window == null)
		{
			return default(Rectangle);
		}
		return window.ClientRectangle;
	}

	/// <summary>
	/// Tab bounds are relative to the owner's client area. With the client area at (100,50) and a
	/// tab at (0,40) sized 800x600, the form lands at (100,90) sized 800x600. The assignment is
	/// posted, so this is callable from any thread and is dropped before a handle exists or after
	/// disposal.
	/// </summary>
	private void ApplyBounds(Rectangle windowBounds, Rectangle tabBounds)
	{
		Rectangle newBounds = new Rectangle(tabBounds.Left + windowBounds.Left, tabBounds.Top + windowBounds.Top, tabBounds.Width, tabBounds.Height);
		BeginInvokeOnUi(() => Bounds = (global::System.Drawing.Rectangle)newBounds);
	}

	private void OnWindowMovedOrResized(IWindow movedWindow)
	{
		ApplyBounds(GetClientRectangle(movedWindow), tab.Bounds);
	}

	/// <summary>
	/// Raised by the core; the tab title follows the document title.
	/// </summary>
	private void OnDocumentTitleChanged(object sender, object args)
	{
		tab.Title = webView.CoreWebView2.DocumentTitle;
	}

	/// <summary>
	/// Publishes the new handle as a 64-bit value so the tab and its dialogs can parent to it.
	/// </summary>
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		tab.WindowHandle = Handle.ToInt64();
	}

	/// <summary>
	/// Runs the action synchronously: inline on the UI thread, through Invoke from other threads.
	/// It silently does nothing when the form is disposed, disposing, or has no handle yet.
	/// </summary>
	internal void InvokeOnUi(Action action)
	{
		if (!IsDisposed && !Disposing && IsHandleCreated)
		{
			if (InvokeRequired)
			{
				Invoke(action);
			}
			else
			{
				action();
			}
		}
	}

	/// <summary>
	/// Always posts, even when already on the UI thread, and drops the action under the same
	/// conditions as InvokeOnUi.
	/// </summary>
	private void BeginInvokeOnUi(Action action)
	{
		if (!IsDisposed && !Disposing && IsHandleCreated)
		{
			BeginInvoke(action);
		}
	}

	/// <summary>
	/// Hooked in InitializeComponent, so closing the form, including the Close in ReleaseResources,
	/// unregisters the profile.
	/// </summary>
	private void HandleFormClosed(object sender, FormClosedEventArgs args)
	{
		UnregisterProfileUsage();
	}

	private void UnregisterProfileUsage()
	{
		if (isProfileRegistered && !isProfileUnregistered)
		{
			isProfileUnregistered = true;
			profileRegistry.UnregisterProfileUsage(profileName, profile);
		}
	}

	/// <summary>
	/// base.Dispose also disposes child controls, which includes webView.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// webView fills the form. CreationProperties is left null here and set by the constructor
	/// afterwards. The later AllowExternalDrop assignment is the one that takes effect, so external
	/// drops are off.
	/// </summary>
	private void InitializeComponent()
	{
		webView = new WebView2();
		((ISupportInitialize)webView).BeginInit();
		SuspendLayout();
		webView.AllowExternalDrop = true;
		webView.CreationProperties = null;
		webView.DefaultBackgroundColor = global::System.Drawing.Color.White;
		webView.Dock = DockStyle.Fill;
		webView.Location = new global::System.Drawing.Point(0, 0);
		webView.Name = "wv";
		webView.Size = new global::System.Drawing.Size(800, 450);
		webView.TabIndex = 0;
		webView.ZoomFactor = 1.0;
		webView.AllowExternalDrop = false;
		AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new global::System.Drawing.Size(800, 450);
		ControlBox = false;
		Controls.Add(webView);
		FormBorderStyle = FormBorderStyle.None;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "Browser";
		ShowIcon = false;
		ShowInTaskbar = false;
		Text = "Browser";
		FormClosed += HandleFormClosed;
		((ISupportInitialize)webView).EndInit();
		ResumeLayout(false);
	}

	/// <summary>
	/// DownloadHandler may set args.Cancel while it is constructed. Only downloads that are not
	/// cancelled are tracked, and each one removes itself under the lock when Finished fires.
	/// </summary>
	private void OnDownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs args)
	{
		DownloadHandler download = new DownloadHandler(args, downloads, this);
		if (!args.Cancel)
		{
			download.Finished += finished =>
			{
				lock (syncRoot)
				{
					activeDownloads.Remove(download);
				}
			};
			lock (syncRoot)
			{
				activeDownloads.Add(download);
			}
		}
	}

	/// <summary>
	/// Closes WebView2's built-in download dialog as soon as it opens.
	/// </summary>
	private void OnDefaultDownloadDialogOpenChanged(object sender, object args)
	{
		if (webView.CoreWebView2.IsDefaultDownloadDialogOpen)
		{
			webView.CoreWebView2.CloseDefaultDownloadDialog();
		}
	}

	/// <summary>
	/// Each subframe gets a FrameHandle with its own id. Its navigation events go through the same
	/// handlers as the main frame, with the frame passed along so bookkeeping can tell frames
	/// apart.
	/// </summary>
	private void RegisterFrame(CoreWebView2Frame frame)
	{
		lock (syncRoot)
		{
			FrameHandle item = new FrameHandle(frame);
			frames.Add(item);
			frame.Destroyed += OnFrameDestroyed;
			frame.NavigationStarting += OnFrameNavigationStarting;
			frame.NavigationCompleted += OnFrameNavigationCompleted;
			frame.ContentLoading += OnContentLoading;
		}
	}

	/// <summary>
	/// Ignores senders that are not frames.
	/// </summary>
	private void OnFrameDestroyed(object sender, object args)
	{
		CoreWebView2Frame coreWebView2Frame = sender as CoreWebView2Frame;
		if (coreWebView2Frame == null)
		{
			return;
		}
		UnregisterFrame(coreWebView2Frame);
	}

	/// <summary>
	/// Frames are matched by reference, so an unknown frame leaves the list unchanged.
	/// </summary>
	private void UnregisterFrame(CoreWebView2Frame frame)
	{
		lock (syncRoot)
		{
			FrameHandle handle = frames.Find(item => item.CoreWebView2Frame == frame);
			if (handle != null)
			{
				frames.Remove(handle);
			}
		}
	}

	/// <summary>
	/// Returns null for a frame that was never registered or is already destroyed.
	/// </summary>
	private FrameHandle FindFrame(CoreWebView2Frame frame)
	{
		lock (syncRoot)
		{
			return frames.Find(item => item.CoreWebView2Frame == frame);
		}
	}

	private void OnFrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args)
	{
		CoreWebView2Frame coreWebView2Frame = (CoreWebView2Frame)sender;
		HandleNavigationStarting(coreWebView2Frame, args);
	}

	private void OnFrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs args)
	{
		HandleNavigationCompleted(args);
	}

	/// <summary>
	/// Steps run in order: keep-alive (non-private only), environment, core creation, settings and
	/// events, profile and download folder, profile registration, clearing certificate decisions,
	/// virtual host mappings, bridge, spell-check. ThrowIfClosed after each await aborts with
	/// OperationCanceledException if the tab closed meanwhile.
	/// </summary>
	internal async Task<CoreWebView2> GetCoreWebView2Async()
	{
		if (!inPrivateMode)
		{
			await profileKeepAlive.EnsureInitializedAsync(webViewGlobals, profileName);
		}
		ThrowIfClosed();
		webViewEnvironment = await webViewGlobals.GetEnvironmentAsync(inPrivateMode);
		ThrowIfClosed();
		await webView.EnsureCoreWebView2Async(webViewEnvironment);
		ThrowIfClosed();
		CoreWebView2 coreWebView = webView.CoreWebView2;
		// Turns off web messages, browser accelerator keys, password saving, zoom control,
		// autofill, the status bar and WebView2's built-in error pages.
		coreWebView.Settings.IsWebMessageEnabled = false;
		coreWebView.Settings.AreBrowserAcceleratorKeysEnabled = false;
		coreWebView.Settings.IsPasswordAutosaveEnabled = false;
		coreWebView.Settings.IsZoomControlEnabled = false;
		coreWebView.Settings.IsGeneralAutofillEnabled = false;
		coreWebView.Settings.IsStatusBarEnabled = false;
		coreWebView.Settings.IsBuiltInErrorPageEnabled = false;
		coreWebView.Settings.UserAgent = tab.GetUserAgent();
		coreWebView.Settings.HiddenPdfToolbarItems = GetHiddenPdfToolbarItems();
		coreWebView.WindowCloseRequested += OnWindowCloseRequested;
		coreWebView.ProcessFailed += OnProcessFailed;
		profile = coreWebView.Profile;
		// Uses the configured download directory when it is non-null, otherwise a path expanded
		// from a resolved format with the user downloads variable.
		string downloadFolder = downloads.DownloadDirectory ?? environment.Expand(string.Format(StringResolver.GetString(-1889609858), WellKnownEnvironmentVariables.UserDownloads), null);
		// A failure to set the folder is swallowed, and WebView2 keeps its default folder.
		try
		{
			profile.DefaultDownloadFolderPath = downloadFolder;
		}
		catch
		{
		}
		await profileRegistry.RegisterProfileUsageAsync(profile, inPrivateMode);
		isProfileRegistered = true;
		// If the form was disposed during the registration await, the usage is released at once
		// and the next ThrowIfClosed then aborts.
		if (IsDisposed || Disposing)
		{
			UnregisterProfileUsage();
		}
		ThrowIfClosed();
		// Clears AlwaysAllow decisions kept from earlier, so OnServerCertificateErrorDetected is
		// consulted again for every host.
		await coreWebView.ClearServerCertificateErrorActionsAsync();
		ThrowIfClosed();
		// Maps two resolved virtual host names onto the installation directory and a subfolder of
		// it, with cross-origin access denied.
		coreWebView.SetVirtualHostNameToFolderMapping(StringResolver.GetString(-1889609911), environment.GetWellKnownVariable(WellKnownEnvironmentVariables.InstallationDirectory, null, null).ToString(), CoreWebView2HostResourceAccessKind.DenyCors);
		coreWebView.SetVirtualHostNameToFolderMapping(StringResolver.GetString(-1889609815), Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.InstallationDirectory, null, null).ToString(), StringResolver.GetString(-1889609847)), CoreWebView2HostResourceAccessKind.DenyCors);
		// The bridge needs the core, the tab and this form. ReleaseResources disposes it.
		bridge = new ProtectedBridge(coreWebView, tab, this);
		await bridge.InitializeWebViewAsync(coreWebView, webViewGlobals);
		ThrowIfClosed();
		await ApplySpellCheckSettingAsync(coreWebView);
		ThrowIfClosed();
		return coreWebView;
	}

	/// <summary>
	/// Checked after every await in GetCoreWebView2Async because the tab or form can close while
	/// WebView2 is still initialising.
	/// </summary>
	private void ThrowIfClosed()
	{
		if (tab.IsClosing() || IsDisposed || Disposing)
		{
			throw new OperationCanceledException("Tab " + tab.Id + " has unexpectedly been closed.");
		}
	}

	/// <summary>
	/// A missing SpellCheck section, or a null Enabled value, counts as enabled and injects
	/// nothing. Only an explicit false injects a script that runs at each document creation, before
	/// the page's own scripts.
	/// </summary>
	private Task ApplySpellCheckSettingAsync(CoreWebView2 coreWebView)
	{
		if (config.System.Browser.SpellCheck?.Enabled ?? true)
		{
			return Task.CompletedTask;
		}
		return coreWebView.AddFunctionToExecuteOnDocumentCreatedAsync("CKSpellCheck = function() { return true; }", null);
	}

	/// <summary>
	/// A page calling window.close closes the whole tab.
	/// </summary>
	private void OnWindowCloseRequested(object sender, object args)
	{
		tab.Close();
	}

	/// <summary>
	/// Must run after GetCoreWebView2Async, since it reads webView.CoreWebView2 directly. It ends
	/// by replaying the tab's current state into the view.
	/// </summary>
	internal void SubscribeWebViewEvents()
	{
		CoreWebView2 coreWebView = webView.CoreWebView2;
		// The filter limits WebResourceRequested to document requests, so per-resource traffic
		// does not reach the handler below.
		coreWebView.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.Document, CoreWebView2WebResourceRequestSourceKinds.Document);
		coreWebView.WebResourceRequested += delegate(object sender, CoreWebView2WebResourceRequestedEventArgs args)
		{
			EnsureAcceptLanguageHeader(args);
			// Document requests are checked against navigation restrictions, using
			// currentNavigation as left by the latest NavigationStarting.
			if (!browserHelper.IsInternalGarmeVanScheme(args.Request.Uri) && args.ResourceContext == CoreWebView2WebResourceContext.Document)
			{
				ApplyNavigationRestriction(args.Request.Uri);
			}
		};
		coreWebView.LaunchingExternalUriScheme += OnLaunchingExternalUriScheme;
		coreWebView.PermissionRequested += delegate(object sender, CoreWebView2PermissionRequestedEventArgs args)
		{
			// Media, geolocation, notifications, sensors and MIDI follow system config, and
			// autoplay follows the browser setting. Automatic downloads and local fonts are always
			// allowed; clipboard read, file access, window management and anything unknown are
			// always denied.
			BrowserPermissionsConfig permissions = config.System.Browser.Permissions;
			bool isEnabledByConfig;
			switch (args.PermissionKind)
			{
			case CoreWebView2PermissionKind.Microphone:
			case CoreWebView2PermissionKind.Camera:
				isEnabledByConfig = permissions.Media;
				break;
			case CoreWebView2PermissionKind.Geolocation:
				isEnabledByConfig = permissions.Geolocation;
				break;
			case CoreWebView2PermissionKind.Notifications:
				isEnabledByConfig = permissions.Notifications;
				break;
			case CoreWebView2PermissionKind.OtherSensors:
				isEnabledByConfig = permissions.Sensors;
				break;
			case CoreWebView2PermissionKind.ClipboardRead:
				isEnabledByConfig = false;
				break;
			case CoreWebView2PermissionKind.MultipleAutomaticDownloads:
				isEnabledByConfig = true;
				break;
			case CoreWebView2PermissionKind.FileReadWrite:
				isEnabledByConfig = false;
				break;
			case CoreWebView2PermissionKind.Autoplay:
				isEnabledByConfig = ((BrowserConfig)tab.Browser.Settings).AllowAutoPlay.GetValueOrDefault();
				break;
			case CoreWebView2PermissionKind.LocalFonts:
				isEnabledByConfig = true;
				break;
			case CoreWebView2PermissionKind.MidiSystemExclusiveMessages:
				isEnabledByConfig = permissions.MidiSysex;
				break;
			case CoreWebView2PermissionKind.WindowManagement:
				isEnabledByConfig = false;
				break;
			case CoreWebView2PermissionKind.UnknownPermission:
			default:
				isEnabledByConfig = false;
				break;
			}
			// SavesInProfile=false means the decision is not stored, so the next request is
			// evaluated again. Handled=true suppresses WebView2's own prompt.
			args.State = (isEnabledByConfig ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny);
			args.SavesInProfile = false;
			args.Handled = true;
			string permissionDescription = args.PermissionKind.ToString();
			string uri = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(args.Uri);
			if (isEnabledByConfig)
			{
				logger.Debug(StringResolver.GetString(-1889609651) + permissionDescription + "' permission for '" + uri + StringResolver.GetString(-1889609620));
			}
			else
			{
				logger.Info(StringResolver.GetString(-1889609651) + permissionDescription + "' permission for '" + uri + StringResolver.GetString(-1889609603));
			}
		};
		coreWebView.ServerCertificateErrorDetected += OnServerCertificateErrorDetected;
		coreWebView.DownloadStarting += OnDownloadStarting;
		coreWebView.FrameCreated += delegate(object sender, CoreWebView2FrameCreatedEventArgs args)
		{
			RegisterFrame(args.Frame);
		};
		coreWebView.DocumentTitleChanged += OnDocumentTitleChanged;
		coreWebView.SourceChanged += delegate
		{
			tab.Url = webView.CoreWebView2.Source;
		};
		coreWebView.NewWindowRequested += OnNewWindowRequested;
		coreWebView.HistoryChanged += delegate
		{
			UpdateHistoryState();
		};
		coreWebView.FaviconChanged += delegate
		{
			tab.FavIcon = webView.CoreWebView2.FaviconUri;
		};
		coreWebView.ContextMenuRequested += OnContextMenuRequested;
		coreWebView.IsDefaultDownloadDialogOpenChanged += OnDefaultDownloadDialogOpenChanged;
		coreWebView.BasicAuthenticationRequested += OnBasicAuthenticationRequested;
		devToolUnit.ToggleDevTools += OnToggleDevTools;
		SubscribeTabEvents();
		// Popup tabs are not navigated here, because their content arrives when the opener assigns
		// the core as NewWindow.
		if (!string.IsNullOrEmpty(tab.Url) && tab.PopupFeatures == null)
		{
			webView.CoreWebView2.Navigate(tab.Url);
		}
		// Replays the current tab state through the same handlers, since those tab events may have
		// fired before this subscription.
		OnTabIsVisibleChanged(tab, tab.IsVisible);
		OnTabIsMutedChanged(tab, tab.IsMuted);
		OnTabBoundsChanged(tab, tab.Bounds);
		OnTabZoomFactorChanged(tab, tab.ZoomFactor);
		OnTabBrowserChanged(tab, tab.Browser);
		OnTabUrlChanged(tab, tab.Url);
		tab.Title = webView.CoreWebView2.DocumentTitle;
	}

	/// <summary>
	/// Returns null for ids that were never started here or were already superseded or completed.
	/// </summary>
	private PendingNavigation GetPendingNavigation(ulong navigationId)
	{
		lock (syncRoot)
		{
			if (pendingNavigations.TryGetValue(navigationId, out var value))
			{
				return value;
			}
			return null;
		}
	}

	/// <summary>
	/// Adds the configured Accept-Language header only when the request does not already carry one.
	/// </summary>
	private void EnsureAcceptLanguageHeader(CoreWebView2WebResourceRequestedEventArgs args)
	{
		if (!args.Request.Headers.Contains("Accept-Language"))
		{
			args.Request.Headers.SetHeader("Accept-Language", browserHelper.AcceptLanguageHeaderValue);
		}
	}

	/// <summary>
	/// Handled=true stops WebView2 from opening its own window. No features means a tab. Features
	/// without size or position but with a toolbar mean a popup only when the menu bar is hidden.
	/// Any size or position, for example 400x300, means a popup.
	/// </summary>
	private async void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
	{
		args.Handled = true;
		CoreWebView2WindowFeatures windowFeatures = args.WindowFeatures;
		bool isPopup;
		if (windowFeatures == null)
		{
			isPopup = false;
		}
		else if (!windowFeatures.HasSize && !windowFeatures.HasPosition && windowFeatures.ShouldDisplayToolbar)
		{
			isPopup = !windowFeatures.ShouldDisplayMenuBar;
		}
		else
		{
			isPopup = true;
		}
		BrowserTabPopupRequest request = new BrowserTabPopupRequest();
		if (isPopup)
		{
			request.Disposition = PopupDisposition.NewWindow;
		}
		else
		{
			// Non-popups open in the foreground when the user initiated them, otherwise in the
			// background.
			request.Disposition = args.IsUserInitiated ? PopupDisposition.ForegroundTab : PopupDisposition.BackgroundTab;
		}
		// Size and position are copied only when present; unset values stay null.
		request.Features = new PopupFeatures
		{
			Toolbar = args.WindowFeatures.ShouldDisplayToolbar,
			Width = args.WindowFeatures.HasSize ? (int)args.WindowFeatures.Width : (int?)null,
			Height = args.WindowFeatures.HasSize ? (int)args.WindowFeatures.Height : (int?)null,
			X = args.WindowFeatures.HasPosition ? (int)args.WindowFeatures.Left : (int?)null,
			Y = args.WindowFeatures.HasPosition ? (int)args.WindowFeatures.Top : (int?)null
		};
		request.Name = args.Name;
		request.Url = args.Uri;
		// The deferral is held while the new tab's core is created, so assigning NewWindow lets
		// WebView2 load the popup into it. A blocked request, an existing tab or no new tab
		// returns without a NewWindow, and since Handled is set nothing opens.
		using (args.GetDeferral())
		{
			BrowserTabPopupRequestResult result = tab.RequestPopupWindow(request);
			if (result.Blocked || result.ExistingTab != null || result.NewTab == null)
			{
				return;
			}
			WebViewTab newTab = (WebViewTab)result.NewTab;
			try
			{
				args.NewWindow = await newTab.GetCoreWebView();
				newTab.Deactivate();
			}
			catch (TaskCanceledException)
			{
				logger.Verbose(StringResolver.GetString(-1889610161) + newTab.Id + StringResolver.GetString(-1889610154));
			}
			catch (Exception ex)
			{
				logger.Error(string.Format(StringResolver.GetString(-1889610110), ex));
			}
		}
	}

	/// <summary>
	/// Drops every pending entry of the frame, or of the main frame when frame is null. An
	/// unregistered frame also maps to null and so matches main-frame entries. ToArray takes a
	/// snapshot before the dictionary is modified.
	/// </summary>
	private void RemovePendingNavigations(CoreWebView2Frame frame)
	{
		lock (syncRoot)
		{
			FrameHandle internalFrame = ((frame == null) ? null : FindFrame(frame));
			foreach (PendingNavigation navigation in pendingNavigations.Values.Where(p => p.Frame == internalFrame).ToArray())
			{
				pendingNavigations.Remove(navigation.Id);
			}
		}
	}

	/// <summary>
	/// True when the same URL is already pending in the same frame.
	/// </summary>
	private bool IsPendingNavigation(CoreWebView2Frame frame, string url)
	{
		lock (syncRoot)
		{
			FrameHandle internalFrame = ((frame == null) ? null : FindFrame(frame));
			return pendingNavigations.Values.Any(p => p.Frame == internalFrame && p.Url == url);
		}
	}

	/// <summary>
	/// A repeated start for a URL already pending in this frame is not reported again. Older
	/// entries for the frame are then dropped, so at most one per frame stays pending. The new
	/// entry becomes currentNavigation, a main-frame start marks the tab as loading, and a
	/// restriction redirect cancels this navigation.
	/// </summary>
	private void HandleNavigationStarting(CoreWebView2Frame frame, CoreWebView2NavigationStartingEventArgs args)
	{
		lock (syncRoot)
		{
			if (!IsPendingNavigation(frame, args.Uri))
			{
				tab.ReportNavigating(args.Uri, frame == null, false, PendingNavigation.GetFrameId(FindFrame(frame)));
			}
			RemovePendingNavigations(frame);
			PendingNavigation navigation = new PendingNavigation
			{
				Id = args.NavigationId,
				Url = args.Uri,
				Frame = ((frame == null) ? null : FindFrame(frame))
			};
			pendingNavigations.Add(navigation.Id, navigation);
			currentNavigation = navigation;
			if (navigation.IsMainFrame)
			{
				tab.IsLoading = true;
			}
			if (ApplyNavigationRestriction(args.Uri))
			{
				args.Cancel = true;
			}
		}
	}

	/// <summary>
	/// Returns true when it redirected, which the caller turns into a cancel. A null target means
	/// the URL is allowed. For a subframe, the main document's source is passed as the ancestor
	/// URL, and the redirect sets window.location with a JSON-serialized string so quotes are
	/// escaped.
	/// </summary>
	private bool ApplyNavigationRestriction(string url)
	{
		if (browserHelper.IsInternalGarmeVanScheme(url))
		{
			return false;
		}
		string targetUrl = browserHelper.CheckNavigationRestriction(new NavigationRestrictionCheckSettings
		{
			Url = url,
			IsMainFrame = currentNavigation.IsMainFrame,
			FrameName = currentNavigation.FrameId,
			TopToTargetFrameUrls = (currentNavigation.IsMainFrame ? new string[0] : new string[1] { webView.CoreWebView2.Source }),
			AllowBlockNotifications = true
		}, true, tab);
		if (targetUrl == null)
		{
			return false;
		}
		if (currentNavigation.IsMainFrame)
		{
			webView.CoreWebView2.Navigate(targetUrl);
		}
		else
		{
			currentNavigation.Frame.CoreWebView2Frame.ExecuteScriptAsync("window.location = " + JsonConvert.SerializeObject(targetUrl));
		}
		return true;
	}

	/// <summary>
	/// Unknown ids, such as superseded navigations, are ignored. A completion needing
	/// authentication credentials is neither reported as navigated nor as failed. A failure is
	/// reported as navigated when ContentLoading said no error page was shown, because
	/// IsInErrorState starts true and only ContentLoading clears it.
	/// </summary>
	private void HandleNavigationCompleted(CoreWebView2NavigationCompletedEventArgs args)
	{
		lock (syncRoot)
		{
			PendingNavigation state = GetPendingNavigation(args.NavigationId);
			if (state == null)
			{
				return;
			}
			pendingNavigations.Remove(args.NavigationId);
			if (state.IsMainFrame)
			{
				tab.IsLoading = false;
			}
			if (args.WebErrorStatus != CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired)
			{
				if (args.IsSuccess || !state.IsInErrorState)
				{
					tab.ReportNavigated(state.Url, args.HttpStatusCode, state.IsMainFrame, false, state.FrameId);
				}
				else
				{
					// The continuation runs off the UI thread, so a redirect returned by the tab
					// is marshalled back with InvokeOnUi. Empty or missing redirect URLs leave the
					// error page in place.
					tab.ReportNavigationFailedAsync(state.Url, ChromiumErrorMapper.ToChromiumErrorCode(args.WebErrorStatus), args.WebErrorStatus.ToString(), state.IsMainFrame, state.FrameId).ContinueWith(task =>
					{
						if (string.IsNullOrEmpty(task.Result?.RedirectUrl))
						{
							return;
						}
						InvokeOnUi(() =>
						{
							if (state.IsMainFrame)
							{
								webView.CoreWebView2.Navigate(task.Result.RedirectUrl);
							}
							else
							{
								state.Frame.CoreWebView2Frame.ExecuteScriptAsync("window.location = " + JsonConvert.SerializeObject(task.Result.RedirectUrl));
							}
						});
					});
				}
			}
		}
	}

	/// <summary>
	/// Main-frame starts pass a null frame, then refresh the back and forward state.
	/// </summary>
	private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args)
	{
		HandleNavigationStarting(null, args);
		UpdateHistoryState();
	}

	private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs args)
	{
		HandleNavigationCompleted(args);
	}

	/// <summary>
	/// Records for the matching navigation whether the loaded content is an error page. It is wired
	/// for both the main frame and subframes.
	/// </summary>
	private void OnContentLoading(object sender, CoreWebView2ContentLoadingEventArgs args)
	{
		lock (syncRoot)
		{
			PendingNavigation navigation = GetPendingNavigation(args.NavigationId);
			if (navigation != null)
			{
				navigation.IsInErrorState = args.IsErrorPage;
			}
		}
	}

	/// <summary>
	/// May be raised off the UI thread, hence the marshal.
	/// </summary>
	private void UpdateHistoryState()
	{
		InvokeOnUi(UpdateNavigationState);
	}

	/// <summary>
	/// A hidden toolbar sets every flag bit (-1) so all items are hidden. Otherwise full-screen and
	/// more-settings are always hidden and the rest follow config; Print is also hidden when
	/// printing is disabled globally.
	/// </summary>
	private CoreWebView2PdfToolbarItems GetHiddenPdfToolbarItems()
	{
		if (!config.System.Browser.PdfViewer.Visibility.Toolbar)
		{
			return unchecked((CoreWebView2PdfToolbarItems)(-1));
		}
		CoreWebView2PdfToolbarItems hiddenItems = CoreWebView2PdfToolbarItems.None;
		hiddenItems |= CoreWebView2PdfToolbarItems.FullScreen;
		hiddenItems |= CoreWebView2PdfToolbarItems.MoreSettings;
		if (!config.Printing.Enabled || !config.System.Browser.PdfViewer.Visibility.Print)
		{
			hiddenItems |= CoreWebView2PdfToolbarItems.Print;
		}
		if (!config.System.Browser.PdfViewer.Visibility.Find)
		{
			hiddenItems |= CoreWebView2PdfToolbarItems.Search;
		}
		if (!config.System.Browser.PdfViewer.Visibility.Zoom)
		{
			hiddenItems |= CoreWebView2PdfToolbarItems.ZoomIn;
			hiddenItems |= CoreWebView2PdfToolbarItems.ZoomOut;
		}
		if (!config.System.Browser.PdfViewer.Visibility.Page)
		{
			hiddenItems |= CoreWebView2PdfToolbarItems.FitPage;
			hiddenItems |= CoreWebView2PdfToolbarItems.PageLayout;
			hiddenItems |= CoreWebView2PdfToolbarItems.PageSelector;
		}
		if (!config.System.Browser.PdfViewer.Visibility.Save)
		{
			hiddenItems |= CoreWebView2PdfToolbarItems.Save;
			hiddenItems |= CoreWebView2PdfToolbarItems.SaveAs;
		}
		return hiddenItems;
	}

	/// <summary>
	/// Logs at Debug when config allows external handlers and at Info when it does not, before the
	/// restriction check. The launch then proceeds only if config allows it and the restriction
	/// check returns no redirect target.
	/// </summary>
	private void OnLaunchingExternalUriScheme(object sender, CoreWebView2LaunchingExternalUriSchemeEventArgs args)
	{
		bool isOpenExternalEnabled = config.System.Browser.Permissions.OpenExternal;
		string uri = "'" + args.Uri + "' protocol handler";
		string initiatingUri = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(args.InitiatingOrigin);
		if (isOpenExternalEnabled)
		{
			logger.Debug(StringResolver.GetString(-1889609679) + uri + " opened for '" + initiatingUri + StringResolver.GetString(-1889609620));
		}
		else
		{
			logger.Info(StringResolver.GetString(-1889609679) + uri + " opened for '" + initiatingUri + StringResolver.GetString(-1889609603));
		}
		isOpenExternalEnabled = isOpenExternalEnabled && browserHelper.CheckNavigationRestriction(new NavigationRestrictionCheckSettings
		{
			AllowBlockNotifications = true,
			Url = args.Uri
		}, true, tab) == null;
		args.Cancel = !isOpenExternalEnabled;
	}

	/// <summary>
	/// A normal exit is logged verbosely only. Browser or render process exits are logged as errors
	/// and terminate the runtime; other kinds only warn. The exit code appears both signed and
	/// unsigned, so -1 shows as "-1 (4294967295)".
	/// </summary>
	private void OnProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs args)
	{
		string details = $"Process Kind: {args.ProcessFailedKind}; Reason: {args.Reason}; Exit Code: {args.ExitCode} ({(uint)args.ExitCode})\r\nFailure Report: {webViewEnvironment?.FailureReportFolderPath}.";
		if (args.Reason == CoreWebView2ProcessFailedReason.NormalExit)
		{
			logger.Verbose(StringResolver.GetString(-1889609483) + tab.Id + " has been unexpectedly closed in terms of process exit.\r\nDetails: '" + details + "'.");
			return;
		}
		switch (args.ProcessFailedKind)
		{
		case CoreWebView2ProcessFailedKind.BrowserProcessExited:
		case CoreWebView2ProcessFailedKind.RenderProcessExited:
			logger.Error("Main process of tab #" + tab.Id + " has exited unexpectedly.\r\nDetails: '" + details + "'.");
			runtime.Terminate();
			break;
		case CoreWebView2ProcessFailedKind.RenderProcessUnresponsive:
			logger.Warn("Renderer process of tab #" + tab.Id + " has exited unexpectedly.\r\nDetails: '" + details + "'.");
			break;
		default:
			logger.Warn(StringResolver.GetString(-1889609483) + tab.Id + " has exited unexpectedly.\r\nDetails: '" + details + "'.");
			break;
		}
	}

	/// <summary>
	/// Each call adds another full set of handlers. SubscribeWebViewEvents calls it once.
	/// </summary>
	internal void SubscribeTabEvents()
	{
		tab.BoundsChanged += OnTabBoundsChanged;
		tab.BrowserChanged += OnTabBrowserChanged;
		tab.ExecuteScriptRequest += OnTabExecuteScriptRequest;
		tab.GoBackRequest += OnTabGoBackRequest;
		tab.GoForwardRequest += delegate
		{
			InvokeOnUi(GoForward);
		};
		tab.IsVisibleChanged += OnTabIsVisibleChanged;
		tab.PrintRequest += delegate
		{
			InvokeOnUi(Print);
		};
		tab.ReloadRequest += OnTabReloadRequest;
		tab.StopRequest += OnTabStopRequest;
		tab.SearchRequest += OnTabSearchRequest;
		tab.StopSearchRequest += OnTabStopSearchRequest;
		tab.ZoomFactorChanged += OnTabZoomFactorChanged;
		tab.NavigateRequest += OnTabNavigateRequest;
		tab.IsMutedChanged += OnTabIsMutedChanged;
		tab.UrlChanged += OnTabUrlChanged;
	}

	/// <summary>
	/// Ignores the url argument and reads tab.Url, using an empty string when it is null.
	/// </summary>
	private void OnTabUrlChanged(ITab sender, string url)
	{
		devToolUnit.Description = tab.Url ?? string.Empty;
	}

	/// <summary>
	/// Marshalled because the core property must be set on the UI thread.
	/// </summary>
	private void OnTabIsMutedChanged(ITab sender, bool isMuted)
	{
		InvokeOnUi(() => webView.CoreWebView2.IsMuted = isMuted);
	}

	private void OnTabNavigateRequest(ITab sender, string url)
	{
		InvokeOnUi(() => webView.CoreWebView2?.Navigate(url));
	}

	private void OnTabZoomFactorChanged(ITab sender, float zoomFactor)
	{
		InvokeOnUi(() => webView.ZoomFactor = zoomFactor);
	}

	/// <summary>
	/// Only a clear-selection request has an effect; other stop actions are ignored.
	/// </summary>
	private void OnTabStopSearchRequest(ITab sender, StopSearchAction action)
	{
		if (action == StopSearchAction.ClearSelection)
		{
			BeginInvokeOnUi(StopSearch);
		}
	}

	/// <summary>
	/// Runs on the UI thread as a posted async action. The term is escaped and the script assembled
	/// from resolved fragments, with the direction choosing two of them. A result equal to the
	/// resolved marker counts as found, reported with unknown counts (-1); otherwise the search is
	/// reported as aborted with 0 matches.
	/// </summary>
	private void OnTabSearchRequest(ITab sender, string term, SearchDirection searchDirection)
	{
		BeginInvokeOnUi(async () =>
		{
			string escapedTerm = term.Replace(StringResolver.GetString(-1889599515), StringResolver.GetString(-1889611330));
			string script = StringResolver.GetString(-1889611337)
				+ (searchDirection == SearchDirection.New ? StringResolver.GetString(-1889611362) : StringResolver.GetString(-1889611382))
				+ StringResolver.GetString(-1889611375)
				+ escapedTerm
				+ StringResolver.GetString(-1889611297)
				+ (searchDirection == SearchDirection.Previous ? StringResolver.GetString(-1889611362) : StringResolver.GetString(-1889611382))
				+ StringResolver.GetString(-1889610200);
			string result = await webView.CoreWebView2?.ExecuteScriptAsync(script);
			bool found = result == StringResolver.GetString(-1889611362);
			sender.ReportSearchFinished(new SearchResult
			{
				Aborted = !found,
				Matches = found ? -1 : 0,
				ActiveMatchIndex = found ? -1 : 0
			});
		});
	}

	private void OnTabStopRequest(ITab sender)
	{
		InvokeOnUi(Stop);
	}

	private void OnTabReloadRequest(ITab sender)
	{
		InvokeOnUi(Reload);
	}

	/// <summary>
	/// Posted rather than invoked, so visibility changes are applied after the current UI message.
	/// </summary>
	private void OnTabIsVisibleChanged(ITab sender, bool isVisible)
	{
		BeginInvokeOnUi(() => Visible = isVisible);
	}

	private void OnTabGoBackRequest(ITab sender)
	{
		InvokeOnUi(delegate
		{
			webView.CoreWebView2?.GoBack();
		});
	}

	/// <summary>
	/// Hops to the thread pool, then synchronously onto the UI thread to start the script. The
	/// continuation reports a fault with its exception, or parses the returned JSON into a JToken
	/// under the request id.
	/// </summary>
	private void OnTabExecuteScriptRequest(ITab sender, int id, string script)
	{
		Task.Run(delegate
		{
			InvokeOnUi(delegate
			{
				webView.CoreWebView2.ExecuteScriptAsync(script).ContinueWith(task =>
				{
					if (task.Exception != null)
					{
						tab.ReportExecuteScriptResult(id, null, task.Exception);
						return;
					}
					tab.ReportExecuteScriptResult(id, (task.Result == null) ? null : JToken.Parse(task.Result), null);
				});
			});
		});
	}

	/// <summary>
	/// Runs synchronously on the UI thread and only once. Without a handle, or after disposal, it
	/// does nothing. It detaches from the owner window, disposes the bridge and the certificate
	/// store with failures logged, then closes the form, whose closed handler unregisters the
	/// profile.
	/// </summary>
	internal void ReleaseResources()
	{
		InvokeOnUi(delegate
		{
			if (!isReleased)
			{
				isReleased = true;
				if (window != null)
				{
					window.MovedOrResized -= OnWindowMovedOrResized;
					window = null;
				}
				try
				{
					bridge?.Dispose();
				}
				catch (Exception arg)
				{
					logger.Warn($"[{tab.Id}] Unexpectedly cannot dispose hosting bridge ({arg}).");
				}
				try
				{
					certificateErrorsStore.Dispose();
				}
				catch (Exception ex)
				{
					logger.Warn($"[{tab.Id}] Unexpectedly cannot detach from event source ({ex}).");
				}
				Close();
			}
		});
	}

	/// <summary>
	/// Attaches to the new browser's window at once, then again once the browser is ready, either
	/// immediately or when IsReadyChanged fires.
	/// </summary>
	private void OnTabBrowserChanged(ITab sender, IBrowser browser)
	{
		SetWindow(browser.Window);
		if (!browser.IsReady)
		{
			browser.IsReadyChanged += OnBrowserIsReadyChanged;
		}
		else
		{
			OnBrowserIsReadyChanged(browser, browser.IsReady);
		}
	}

	/// <summary>
	/// Unsubscribes itself so it runs once per browser, and posts the attach to the UI thread.
	/// </summary>
	private void OnBrowserIsReadyChanged(IBrowser browser, bool isReady)
	{
		browser.IsReadyChanged -= OnBrowserIsReadyChanged;
		BeginInvoke(new Action(AttachToBrowserWindow));
	}

	/// <summary>
	/// Uses the current browser's window client area as the origin for the new tab bounds.
	/// </summary>
	private void OnTabBoundsChanged(ITab sender, Rectangle bounds)
	{
		ApplyBounds(GetClientRectangle(tab.Browser.Window), bounds);
	}

	private void OpenDevTools()
	{
		webView.CoreWebView2?.OpenDevToolsWindow();
	}

	/// <summary>
	/// Both flags read as false while no core exists.
	/// </summary>
	private void UpdateNavigationState()
	{
		tab.CanGoBack = webView.CoreWebView2?.CanGoBack ?? false;
		tab.CanGoForward = webView.CoreWebView2?.CanGoForward ?? false;
	}

	/// <summary>
	/// Clears any selection left by the search script.
	/// </summary>
	private void StopSearch()
	{
		CoreWebView2 coreWebView = webView.CoreWebView2;
		if (coreWebView != null)
		{
			coreWebView.ExecuteScriptAsync("window.getSelection && getSelection().removeAllRanges()");
		}
	}

	private void Stop()
	{
		webView.CoreWebView2?.Stop();
	}

	private void Reload()
	{
		webView.CoreWebView2?.Reload();
	}

	private void Print()
	{
		webView.CoreWebView2.ExecuteScriptAsync("window.print()");
	}

	private void GoForward()
	{
		webView.CoreWebView2?.GoForward();
	}

	private void AttachToBrowserWindow()
	{
		SetWindow(tab.Browser.Window);
	}

	/// <summary>
	/// Gives each subframe an id from a static counter shared by all forms. Tab reports use the id
	/// as the frame id string.
	/// </summary>
	private sealed class FrameHandle
	{
		private static readonly GarmeVan.Common.IdLongValue NextId = new GarmeVan.Common.IdLongValue(0L);

		private readonly CoreWebView2Frame coreWebView2Frame;

		private readonly long id = NextId.Next;

		public FrameHandle(CoreWebView2Frame frame)
		{
			coreWebView2Frame = frame;
		}

		public CoreWebView2Frame CoreWebView2Frame
		{
			get
			{
				return coreWebView2Frame;
			}
		}

		public long Id
		{
			get
			{
				return id;
			}
		}
	}

	/// <summary>
	/// A null Frame marks the main frame. IsInErrorState stays true until ContentLoading reports a
	/// non-error page.
	/// </summary>
	private sealed class PendingNavigation
	{
		public ulong Id;

		public string Url;

		public FrameHandle Frame;

		public bool IsInErrorState = true;

		public bool IsMainFrame
		{
			get
			{
				return Frame == null;
			}
		}

		/// <summary>
		/// Subframes report their numeric id as a string; the main frame reports a resolved
		/// constant.
		/// </summary>
		public string FrameId
		{
			get
			{
				if (!IsMainFrame)
				{
					return Frame.Id.ToString();
				}
				return StringResolver.GetString(-1889609751);
			}
		}

		/// <summary>
		/// Same mapping as FrameId, for a handle that is not yet wrapped in a navigation.
		/// </summary>
		public static string GetFrameId(FrameHandle frame)
		{
			if (frame != null)
			{
				return frame.Id.ToString();
			}
			return StringResolver.GetString(-1889609751);
		}
	}

	/// <summary>
	/// IsFailed is true while less than 1000 ms have passed since LastUsed. A use 999 ms later
	/// counts as failed; one 1000 ms later does not.
	/// </summary>
	private sealed class AutomationEntry
	{
		public Automation Automation;

		public bool ReportedFailure;

		public DateTime LastUsed = DateTime.UtcNow;

		public bool IsFailed
		{
			get
			{
				return (DateTime.UtcNow - LastUsed).TotalMilliseconds < 1000d;
			}
		}
	}

	/// <summary>
	/// Has no lock of its own; only the basic-auth handler uses it. Updating an existing key only
	/// refreshes its timestamp and keeps the automation first stored.
	/// </summary>
	private sealed class AutomationCache
	{
		private readonly Dictionary<string, AutomationEntry> automations = new Dictionary<string, AutomationEntry>();

		public AutomationEntry GetAutomation(string key)
		{
			if (automations.TryGetValue(key, out var entry))
			{
				return entry;
			}
			return null;
		}

		public void AddOrUpdateAutomation(Automation automation, string key)
		{
			AutomationEntry entry = GetAutomation(key);
			if (entry != null)
			{
				entry.LastUsed = DateTime.UtcNow;
				return;
			}
			automations.Add(key, new AutomationEntry
			{
				Automation = automation
			});
		}
	}
}
