/*
 * Drives the on-screen keyboard: it vetoes synthesized key input that matches a configured
 * forbidden key combination, creates the keyboard UI once on first enable, and loads layout
 * definitions. The constructor hooks KeySynthesizer.CanSynthesize, so each batch of keys is first
 * checked against keyboardDriverBlocker.ForbiddenCombos, using both live modifier state and the
 * keys inside the batch. Layouts are tried in a fixed order: inline JSON from config, then a URL,
 * then a named file in the data folder, then the file named default. The first success is stored
 * in Layout, and OS layout switches are forwarded as keyboard language changes.
 */
using DryIoc;
using Newtonsoft.Json;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.VirtualKeyboard.Ui.Views;
using GarmeVan.VirtualKeyboard;
using static GarmeVan.VirtualKeyboard.VirtualKeyboardLayout;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using ScanCode=GarmeVan.Common.ScanCode;
using VirtualKeyCode = GarmeVan.Common.VirtualKey;
using ModifierUsageType = GarmeVan.Modules.Contracts.Input.ModifierUsageType;
using KeyboardDriverKeyBlockingCombination = GarmeVan.Modules.Contracts.Input.KeyboardDriverKeyBlockingCombination;

namespace GarmeVan.Modules.VirtualKeyboard
{
    public class VirtualKeyboard : VirtualKeyboardBase, GarmeVan.Modules.Contracts.VirtualKeyboard.IVirtualKeyboard, GarmeVan.VirtualKeyboard.IVirtualKeyboard
	{
		private readonly DryIoc.IContainer container;
		private bool initialized;
		private readonly GarmeVanConfig config;
		private readonly IKeyboardDriverKeyBlocker keyboardDriverBlocker;
		private readonly IKeyboardLayouts keyboardLayouts;
		private readonly IEnvironment environment;
		private readonly ILogger logger;
		private readonly IDialogs dialogs;
		private readonly IBrowserHelper browserHelper;

		public VirtualKeyboard(DryIoc.IContainer container, GarmeVanConfig config, IKeyboardDriverKeyBlocker keyboardDriverBlocker, IKeyboardLayouts keyboardLayouts, IEnvironment environment, ILogger logger, IDialogs dialogs, IBrowserHelper browserHelper) : base()
        {
			this.container = container;
			this.config = config;
			this.keyboardDriverBlocker = keyboardDriverBlocker;
			this.keyboardLayouts = keyboardLayouts;
			this.environment = environment;
			this.logger = logger;
			this.dialogs = dialogs;
			this.browserHelper = browserHelper;

			// From here on, OnKeySynthesizerCanSynthesize allows or vetoes every synthesis
			// request; this class never detaches the handler.
			KeySynthesizer.CanSynthesize += OnKeySynthesizerCanSynthesize;
			// The suggestion log handler resolves ILogger from the container at call time and does
			// nothing if none is registered.
			if (config.Debug.LogVirtualKeyboardSuggestions)
				KeyboardSuggestionLog += (message) =>
				{
					// verbose level so it doesn't get silently filtered if log level is set to verbose
					container.Resolve<ILogger>(IfUnresolved.ReturnDefault)?.Verbose(message, this.GetType().Name, CoreEntityLogTypes.UI_VIRTUALKEYBOARD, null);
				};

			// whenever the OS switches to a different layout we are notified
			keyboardLayouts.Changed += (_) => TriggerKeyboardLanguageChanged();
		}

		/// <summary>
		/// One client is shared by every URL layout download instead of one per call.
		/// </summary>
		private static readonly HttpClient httpClient = new HttpClient();

		/// <summary>
		/// The local functions below each answer one part of a combination check against
		/// args.KeySynthesisBlock.Inputs; Unicode inputs carry characters rather than keys, so
		/// every check ignores them.
		/// </summary>
		private void OnKeySynthesizerCanSynthesize(CanSynthesizeEventArgs args)
        {
			bool IsVirtualKeyBlocked(VirtualKeyCode blockedVirtualKey)
			{
				// A zero key means the combination names no virtual key, so nothing can match.
				if (blockedVirtualKey == 0)
					return false;

				var blockedScanCode = MapVirtualKey((uint)blockedVirtualKey, MAPVK.VK_TO_VSC) & 0xFF; // for our blacklist we have to use the plain scancode

				return args.KeySynthesisBlock.Inputs.Any(i =>
				{
					if ((i.ki.dwFlags & KEYEVENTF.KEYEVENTF_UNICODE) == KEYEVENTF.KEYEVENTF_UNICODE)
						return false;

					// Scan-code inputs are compared by scan code and all others by virtual key, so
					// the same blocked key is caught whichever form the synthesizer used.
					if ((i.ki.dwFlags & KEYEVENTF.KEYEVENTF_SCANCODE) == KEYEVENTF.KEYEVENTF_SCANCODE)
						return i.ki.wScan == (ushort)blockedScanCode;

					return i.ki.wVk == (byte)blockedVirtualKey;

				});
			}

			bool IsScanCodeBlocked(ScanCode blockedScanCode)
			{
				// Zero means the combination names no scan code.
				if ((short)blockedScanCode == 0)
					return false;

				// The scan code is turned into a virtual key for inputs sent by virtual key; only
				// the low byte is kept, the range of a virtual key code.
				var blockedVirtualKey = MapVirtualKey((uint)(short)blockedScanCode, MAPVK.VSC_TO_VK) & 0xFF;

				return args.KeySynthesisBlock.Inputs.Any(i =>
				{
					if ((i.ki.dwFlags & KEYEVENTF.KEYEVENTF_UNICODE) == KEYEVENTF.KEYEVENTF_UNICODE)
						return false;

					if ((i.ki.dwFlags & KEYEVENTF.KEYEVENTF_SCANCODE) == KEYEVENTF.KEYEVENTF_SCANCODE)
						return i.ki.wScan == (ushort)blockedScanCode;

					return i.ki.wVk == blockedVirtualKey;

				});
			}

			// Reports a modifier as in use when it is held down now or appears in the pending
			// batch. For example, Ctrl with Left sets leftVirtualKey and criticalCheck to
			// VK_LCONTROL; the right key stays 0, so rightScanCode is 0 and right-side matches are
			// skipped.
			bool IsModifierPressed(ModifierUsageType modifierBlockingType, VK both, VK left, VK right)
			{
				// nothing to check
				if (modifierBlockingType == 0)
					return false;

				VK criticalCheck = 0;
				VK leftVirtualKey = 0;
				VK rightVirtualKey = 0;

				switch (modifierBlockingType)
				{
					// Both watches the left and right keys in the batch and checks the live state
					// of the both key passed in.
					case ModifierUsageType.Both:
						leftVirtualKey = left;
						rightVirtualKey = right;
						criticalCheck = both;
						break;
					case ModifierUsageType.Left:
						leftVirtualKey = left;
						criticalCheck = left;
						break;
					case ModifierUsageType.Right:
						rightVirtualKey = right;
						criticalCheck = right;
						break;
				}

				// A zero virtual key yields scan code 0, which the greater-than-zero tests below
				// treat as no key.
				var leftScanCode = leftVirtualKey != 0 ? MapVirtualKey((uint)leftVirtualKey, MAPVK.VK_TO_VSC) & 0xFF : 0;
				var rightScanCode = rightVirtualKey != 0 ? MapVirtualKey((uint)rightVirtualKey, MAPVK.VK_TO_VSC) & 0xFF : 0;

				var actualState = User32Compatibility.GetKeyState((int)criticalCheck);
				// The high bit of GetKeyState is set while the key is down, so a held modifier
				// counts without looking at the batch.
				if ((actualState & 0x8000) != 0)
					return true;

				// then we want the key and have to check our destined stream
				return args.KeySynthesisBlock.Inputs.Any(i =>
				{
					// ignore unicode
					if ((i.ki.dwFlags & KEYEVENTF.KEYEVENTF_UNICODE) == KEYEVENTF.KEYEVENTF_UNICODE)
						return false;

					// check scancode
					if ((i.ki.dwFlags & KEYEVENTF.KEYEVENTF_SCANCODE) == KEYEVENTF.KEYEVENTF_SCANCODE)
					{
						var blacklistedScanCodeNotEmpty = leftScanCode > 0;
						if (blacklistedScanCodeNotEmpty && i.ki.wScan == leftScanCode)
							return true;
						blacklistedScanCodeNotEmpty = rightScanCode > 0;
						if (blacklistedScanCodeNotEmpty && i.ki.wScan == rightScanCode)
							return true;
					}
					else
					{
						if (leftVirtualKey != 0 && i.ki.wVk == (byte)leftVirtualKey)
							return true;

						if (rightVirtualKey != 0 && i.ki.wVk == (byte)rightVirtualKey)
							return true;
					}

					return false;
				});

			}

			// it is enough if one of the combos returns true, we use the same code for key up/down
			bool IsForbiddenCombination(KeyboardDriverKeyBlockingCombination blockedCombo)
			{
				// Each modifier is checked according to the combination's usage setting; 0 is
				// passed as the both key for Win.
				var altForbidded = IsModifierPressed(blockedCombo.Alt, VK.VK_MENU, VK.VK_LMENU, VK.VK_RMENU);
				var shiftForbidded = IsModifierPressed(blockedCombo.Shift, VK.VK_SHIFT, VK.VK_LSHIFT, VK.VK_RSHIFT);
				var ctrlForbidded = IsModifierPressed(blockedCombo.Ctrl, VK.VK_CONTROL, VK.VK_LCONTROL, VK.VK_RCONTROL);
				var winForbidded = IsModifierPressed(blockedCombo.Win, 0, VK.VK_LWIN, VK.VK_RWIN);
				var scanCodeForbidden = IsScanCodeBlocked(blockedCombo.ScanCode);
				var virtualKeyForbidden = IsVirtualKeyBlocked(blockedCombo.VirtualKeyCode);

				// combo class does hold most of the logic
				return blockedCombo.IsForbidden(altForbidded, winForbidded, ctrlForbidded, shiftForbidded, scanCodeForbidden || virtualKeyForbidden);
			}

            // Any stops at the first matching combination, and an empty list leaves synthesis
            // allowed.
            args.CanSynthesize = !keyboardDriverBlocker.ForbiddenCombos.Any(IsForbiddenCombination);
        }

		protected override void OnEnabled()
        {
            // This is recomputed on every enable, before base.OnEnabled runs, so the base class
            // sees the current setting.
            IsSystemTouchKeyboard = config.Ui.VirtualKeyboard.Layout == "system";

            base.OnEnabled();

			// The UI is created only once; the system touch keyboard needs no view of its own, and
			// in that case initialized stays false.
			if (initialized || IsSystemTouchKeyboard)
				return;
			
			initialized = true;

			if (config.Ui.VirtualKeyboard.UseHtmlKeyboard)
			{
				dialogs.CreateVirtualKeyboard();
			}
			else
            {
				// The view is built on the UI thread without waiting for it, and the parameter
				// rule hands it this instance instead of letting the container resolve another
				// VirtualKeyboard.
				Application.Current.Dispatcher.InvokeAsync(() => container.New<VirtualKeyboardView>(Made.Of((FactoryMethodSelector)null, Parameters.Of.Type<GarmeVan.Modules.VirtualKeyboard.VirtualKeyboard>((_) => this)), RegistrySharing.CloneButKeepCache));
			}
        }

		public VirtualKeyCode MapScanCodeToVirtualKey(ushort scanCode)
        {
			// The mapping follows the layout that keyboardLayouts reports as current, so results
			// change with OS layout switches; MapVirtualKeyEx returns 0 when there is no mapping.
			return (VirtualKeyCode)MapVirtualKeyEx((uint)scanCode, MAPVK.VSC_TO_VK, keyboardLayouts.Current.Handle);
        }

        public VirtualKeyboardLayout LoadVirtualKeyboardLayout(string layoutName)
        {			
			// The path comes from a format constant filled with the data-folder variable name and
			// the layout name, then expanded by the environment.
			var layoutFilePath = environment.Expand(string.Format(Constants.VirtualKeyboardLayoutFile, WellKnownEnvironmentVariables.DataFolder, layoutName));

			// A missing file returns null, which LoadConfiguredVirtualKeyboardLayout treats as a
			// cue to fall back; JSON errors are not caught here.
			if (!File.Exists(layoutFilePath))
				return null;

			using (var sr = new StringReader(File.ReadAllText(layoutFilePath)))
				return (VirtualKeyboardLayout)JsonRPC.JsonSerializerHelper.DefaultSerializer.Deserialize(sr, typeof(VirtualKeyboardLayout));
		}

        public Task<VirtualKeyboardLayout> LoadVirtualKeyboardLayoutAsync(string layoutName)
        {
			// This only moves the file read and parse onto the thread pool; results and exceptions
			// arrive through the task.
			return Task<VirtualKeyboardLayout>.Run(() => LoadVirtualKeyboardLayout(layoutName));
        }

        public VirtualKeyboardLayout LoadConfiguredVirtualKeyboardLayout()
        {
            var keyboardSettings = config.Ui.VirtualKeyboard;

			// check from available layout objects
			if (!string.IsNullOrEmpty(keyboardSettings.LayoutObject))
			{
				try
				{
					var tempLayout = LoadVirtualKeyboardLayoutFromJsonString(keyboardSettings.LayoutObject);
					// A null result, as from the JSON text null, falls through to the URL just as
					// an error does.
					if (tempLayout != null)
					{
						Layout = tempLayout;
						return tempLayout;
					}
				}
				catch (Exception e)
				{
					logger.Error($"Cannot load virtual keyboard layout config object: {e.Message}", null, CoreEntityLogTypes.UI_VIRTUALKEYBOARD);
				}
			}

			// then from available layout urls
			if (!string.IsNullOrEmpty(keyboardSettings.LayoutUrl))
			{
				try
				{
					// This blocks the calling thread for the download; network and parse failures
					// are caught below and fall through to the file layout.
					var tempLayout = LoadVirtualKeyboardLayoutFromUrl(keyboardSettings.LayoutUrl);
					if (tempLayout != null)
					{
						Layout = tempLayout;
						return tempLayout;
					}
				}
				catch (Exception e)
				{
					logger.Error($"Cannot load web filter list from configured endpoint '{keyboardSettings.LayoutUrl}': {e.Message}", null, CoreEntityLogTypes.UI_VIRTUALKEYBOARD);
				}
			}
			
			// last we try files/layouts			
			var layout = LoadVirtualKeyboardLayout(keyboardSettings.Layout);

			// if not available an default is used, but break if default is gone
			if (layout == null)
			{
				// The error is logged before falling back, so a bad configured name stays visible
				// even when default loads.
				logger.Error($"Cannot load virtual keyboard layout '{keyboardSettings.Layout}'", null, CoreEntityLogTypes.UI_VIRTUALKEYBOARD);

				// last try load default layout
				layout = LoadVirtualKeyboardLayout("default");
				if (layout == null)
				{
					logger.Error("Cannot load virtual keyboard layout 'default'", null, CoreEntityLogTypes.UI_VIRTUALKEYBOARD);
					// With neither file present, Layout keeps its previous value and the caller
					// gets null.
					return null;
				}
			}

			// Only a successful load replaces Layout.
			Layout = layout;
			return layout;
        }

		public VirtualKeyboardLayout LoadVirtualKeyboardLayoutFromJsonString(string json)
		{
			// A null json makes StringReader throw ArgumentNullException, while the text null
			// deserializes to a null layout.
			using (var sr = new StringReader(json))
				return (VirtualKeyboardLayout)JsonRPC.JsonSerializerHelper.DefaultSerializer.Deserialize(sr, typeof(VirtualKeyboardLayout));
		}

		public VirtualKeyboardLayout LoadVirtualKeyboardLayoutFromUrl(string url)
		{
			var contentUrl = browserHelper.ConvertPossibleContentSchemaUrl(url);
			// GetResult rethrows the original exception, such as HttpRequestException, rather than
			// wrapping it in an AggregateException.
			var json = httpClient.GetStringAsync(contentUrl).GetAwaiter().GetResult(); // blocking!
			return LoadVirtualKeyboardLayoutFromJsonString(json);
        }
	}
}
