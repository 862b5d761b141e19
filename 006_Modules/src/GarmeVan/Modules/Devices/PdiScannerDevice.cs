/*
 * Drives a document scanner through the native PdiScanWrap library and exposes it as a device with
 * events. Start-up allocates a scanning handle, installs the native callbacks, connects, sets the
 * jam-length tag, enables the feeder and loads an imprint image. Most native calls are marshalled
 * onto one dispatcher thread by the public methods re-invoking themselves there. Barcode data
 * arriving for a page is raised through BarcodeScanned and collected. When the page is ejected,
 * the collected results are folded into one validity flag and raised through ScanCompleted. The
 * handler's reply then picks the eject direction and the imprints. Native error codes are expanded
 * into text and raised as Error or ScanError.
 */
namespace GarmeVan.Modules.Devices
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using JsonRPC;
	using GarmeVan.Modules.Contracts.Devices;
	using GarmeVan.Modules.Contracts.Logger;
	using GarmeVan.Modules.Devices.Native;
	using Vanara.PInvoke;

	/// <summary>
	/// Provides an interface to peripheral devices services.
	/// </summary>
	[Device("pdiScanner")]
	[RPCIncludeEnumInJavaScriptProxy(typeof(pd_eject_directions))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(pd_imprint_directions))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(pd_imprinter_text_orientations))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(pd_imprinter_horizontal_offset_bases))]
	public class PdiScannerDevice : DeviceAsyncBase<PdiScannerConfig>, IPdiScanner, IRPCMethodCallSynchronizationContextProvider
	{
		/// <summary>
		/// Dispatcher thread that most native calls are funnelled through via CheckAccess/Invoke,
		/// so the scanning handle is used from a single thread.
		/// </summary>
		private readonly System.Windows.Threading.Dispatcher dispatcher;
		/// <summary>
		/// Separate named context exposed through SynchronizationContext for callers of the RPC
		/// methods; it is distinct from the dispatcher used for native calls.
		/// </summary>
		private readonly NamedDispatcher backgroundContext;
		/// <summary>
		/// Native image loaded from ImprintImageFilePath; zero means no image is loaded and image
		/// imprints are skipped.
		/// </summary>
		private nint imprintImageHandle;
		private string imprintImageFilePath;
		/// <summary>
		/// The four callback delegates are kept in fields so they stay reachable as long as this
		/// device is, while native code holds pointers to them.
		/// </summary>
		private PdiScanWrap.PageEjectCallback pageEjectCallback;
		private PdiScanWrap.PageEndCallback pageEndCallback;
		private PdiScanWrap.PageProcessedDataCallback pageProcessedDataCallback;
		private PdiScanWrap.ScanningErrorCallback scanningErrorCallback;
		/// <summary>
		/// Native scanning handle; zero means not allocated, and EjectAsync returns false in that
		/// state.
		/// </summary>
		private nint scanningHandle;
		/// <summary>
		/// Results received for the page currently being scanned; filled by
		/// PageProcessedDataCallback and emptied in PageEjectCallback.
		/// </summary>
		private readonly List<ScanResultEventArgs> currentPageScans = new List<ScanResultEventArgs>();
		private readonly ILogger log;

		/// <summary>
		/// Fired when a barcode scan finished
		/// </summary>
		public event BarCodeScannedEventHandler BarcodeScanned;

		/// <summary>
		/// Fired when any kind of error happened
		/// </summary>
		public event ErrorEventHandler Error;

		/// <summary>
		/// Fired when a scan error happened
		/// </summary>
		public event ErrorEventHandler ScanError;

		/// <summary>
		/// Fired when scanning has finished
		/// </summary>
		public event ScanCompletedEventHandler ScanCompleted;

		/// <summary>
		/// Exposes the background context, not the dispatcher, as the context for RPC method calls.
		/// </summary>
		public SynchronizationContext SynchronizationContext => this.backgroundContext.SynchronizationContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdiScannerDevice"/> class.
		/// </summary>
		/// <param name="registrationData">The <see cref="DeviceRegistrationData"/></param>
		/// <param name="container">An IOC container</param>
		public PdiScannerDevice(DeviceRegistrationData registrationData, DryIoc.IContainer container)
			: base(registrationData, container)
		{
			// Resolves the logger from the same container handed to the base class.
			this.log = DryIoc.Resolver.Resolve<ILogger>(container);
			this.backgroundContext = new NamedDispatcher(nameof(PdiScannerDevice));
			this.dispatcher = DispatcherFactory.CreateDispatcher(nameof(PdiScannerDevice), true);
		}

		public string ImprintImageFilePath
		{
			get { return this.imprintImageFilePath; }
			// Setting the path reloads the image immediately, releasing any previously loaded
			// image first.
			set
			{
				this.imprintImageFilePath = value;
				this.UpdateImprintContent(this.imprintImageFilePath);
			}
		}

		/// <summary>
		/// Gets or Sets the Response Timeout
		/// </summary>
		public int ResponseTimeoutInMilliseconds { get; set; }
		
		/// <summary>
		/// Determines if any kind of scanning error had happened
		/// </summary>
		public bool HadScanningError { get; private set; }

		/// <summary>
		/// Disposes the <see cref="PdiScannerDevice"/>
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (this.scanningHandle != IntPtr.Zero)
			{
				PdiScanWrap.PdDeallocateScanningHandle(this.scanningHandle);
			}
			this.scanningHandle = IntPtr.Zero;
			this.backgroundContext?.Dispose();
		}

		/// <summary>
		/// Opens and configures the PdiScanner connection
		/// </summary>
		protected override Task OnStart()
		{
			// OnStart assigns the backing field rather than the property, so no load is attempted
			// before a scanning handle exists; ReinitPdiscanner loads the image once the feeder is
			// enabled.
			this.ResponseTimeoutInMilliseconds = this.DeviceConfig.ResponseTimeoutInMilliseconds;
			this.imprintImageFilePath = this.DeviceConfig.ImprintImageFilePath;

			// Setup runs on a thread-pool thread, which then hops onto the dispatcher; an
			// exception thrown there faults the returned task.
			return Task.Run(this.SetupConnection);
		}

		/// <summary>
		/// Closes the PdiScanner connection
		/// </summary>
		protected override Task OnStop()
		{
			// Invoke blocks until the handles are released on the dispatcher thread, so the
			// completed task is only returned afterwards.
			this.dispatcher.Invoke(this.Shutdown);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Allocates a temporary handle, resets the scanner through it and deallocates it again;
		/// used only on the slow reconnect path.
		/// </summary>
		private void ConnectToDevice()
		{
			this.InitializeScannerHandle(false);
			PdiScanWrap.PdResetScanner(this.scanningHandle, string.Empty, 1);
			if (this.scanningHandle != IntPtr.Zero)
			{
				PdiScanWrap.PdDeallocateScanningHandle(this.scanningHandle);
			}
		}


		/// <summary>
		/// Tries to reconnect to the device
		/// </summary>
		/// <param name="fast">if true does a fast reconnection and only resets parameters</param>
		/// <returns>true on success</returns>
		public bool ReconnectAsync(bool fast = false)
		{
			// Despite the name this is synchronous: off the dispatcher thread it blocks in Invoke
			// and returns the inner result.
			if (!this.dispatcher.CheckAccess())
			{
				return this.dispatcher.Invoke(() => this.ReconnectAsync(fast));
			}

			this.log.Info(fast ? "ReconnectAsync fast" : "ReconnectAsync");
			// Releases the image and scanning handles before a fresh handle is built.
			this.Shutdown();

			if (!fast)
			{
				this.ConnectToDevice();
			}

			// Allows up to 10 connect attempts one second apart, compared with 2 during start-up.
			return this.ReinitPdiscanner(10);
		}

		/// <summary>
		/// Ejects the document to the front
		/// </summary>
		/// <returns>true on success</returns>
		public bool EjectFrontAsync(bool force = false)
		{
			return this.EjectAsync(force ? pd_eject_directions.PD_EJECT_DIRECTION_FORCE_FRONT : pd_eject_directions.PD_EJECT_DIRECTION_FRONT);
		}

		/// <summary>
		/// Ejects the document to the back
		/// </summary>
		/// <returns>true on success</returns>
		public bool EjectBackAsync(bool force = false)
		{
			return this.EjectAsync(force ? pd_eject_directions.PD_EJECT_DIRECTION_FORCE_BACK : pd_eject_directions.PD_EJECT_DIRECTION_BACK);
		}

		/// <summary>
		/// Ejects a document
		/// </summary>
		/// <param name="direction">The eject direction</param>
		/// <returns>true on success</returns>
		public bool EjectAsync(pd_eject_directions direction)
		{
			if (!this.dispatcher.CheckAccess())
			{
				return this.dispatcher.Invoke(() => this.EjectAsync(direction));
			}

			// No handle yet (before start or after shutdown) means nothing to eject.
			if (this.scanningHandle == IntPtr.Zero)
			{
				return false;
			}

			this.log.Info(string.Format("PdiScannerDevice EjectAsync {0}", direction));

			// The direction enum is passed as its integer value; a call-sequence error is retried
			// once after one second.
			return this.RetryAction(() => PdiScanWrap.PdEjectDocument(this.scanningHandle, (int) direction));
		}

		/// <summary>
		/// Enables the feeder
		/// </summary>
		/// <returns>true on success</returns>
		public bool EnableFeederAsync()
		{
			if (!this.dispatcher.CheckAccess())
			{
				return this.dispatcher.Invoke(this.EnableFeederAsync);
			}

			return this.RetryAction(this.EnableFeeder);
		}

		/// <summary>
		/// Disables the feeder
		/// </summary>
		/// <returns>true on success</returns>
		public bool DisableFeederAsync()
		{
			if (!this.dispatcher.CheckAccess())
			{
				return this.dispatcher.Invoke(this.DisableFeederAsync);
			}

			return this.RetryAction(() => PdiScanWrap.PdDisableFeeder(this.scanningHandle));
		}

		#region Private Methods

		/// <summary>
		/// Calls action up to maxCount times; only PDISCAN_ERR_FUNCTION_CALL_SEQUENCE is retried,
		/// any other error stops at once. With the defaults, a call-sequence error, a one-second
		/// sleep and then success returns true; two call-sequence errors sleep after each and
		/// return false. Any final error is raised through Error with caption.
		/// </summary>
		private bool RetryAction(Func<pdiscan_errors> action, int maxCount = 2, int waitTimeMs = 1000, string caption = "Generic Error")
		{
			var error = pdiscan_errors.PDISCAN_ERR_NONE;
			for (var i = 0; i < maxCount; i++)
			{
				error = action();
				if (error == pdiscan_errors.PDISCAN_ERR_NONE)
				{
					return true;
				}

				if (error != pdiscan_errors.PDISCAN_ERR_FUNCTION_CALL_SEQUENCE)
				{
					break;
				}

				Thread.Sleep(waitTimeMs);
			}

			// With maxCount 0 the loop never runs, error stays NONE and this returns true without
			// calling action.
			if (error != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(error, caption);
				return false;
			}

			return true;
		}

		private void OnBarCodeScanned(ScanResultEventArgs scanResult)
		{
			this.BarcodeScanned?.Invoke(scanResult);
			// Blocks the native callback until a handler signals the result's wait handle or
			// ResponseTimeoutInMilliseconds elapses, giving consumers time to respond before
			// scanning continues.
			scanResult.waitHandle.WaitOne(this.ResponseTimeoutInMilliseconds);
		}

		private void FireError(string message, string caption)
		{
			this.log.Error($"{caption}\n{message}");
			this.Error?.Invoke(message, caption);
		}

		private void FireScanError(string message, string caption)
		{
			this.log.Error($"{caption}\n{message}");
			this.ScanError?.Invoke(message, caption);
		}

		/// <summary>
		/// Used for native scanning-error callbacks: the native texts plus extraMessage are raised
		/// through ScanError rather than Error.
		/// </summary>
		private void DisplayErrorWithLogging(pdiscan_errors eError, string extraMessage, string caption)
		{
			// Three 256-byte unmanaged buffers receive the native short description, long
			// description and extra info as ANSI strings; they are freed in both branches.
			nint shortDescription = Marshal.AllocHGlobal(256);
			nint longDescription = Marshal.AllocHGlobal(256);
			nint extraInfo = Marshal.AllocHGlobal(256);
			if (eError != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				PdiScanWrap.PdGetErrorShortDescription(this.scanningHandle, eError, shortDescription);
				PdiScanWrap.PdGetErrorLongDescription(this.scanningHandle, eError, longDescription);
				PdiScanWrap.PdGetErrorExtraInfo(this.scanningHandle, extraInfo);

				this.FireScanError($"{(int) eError} - {Marshal.PtrToStringAnsi(shortDescription)} - {Marshal.PtrToStringAnsi(longDescription)} - {Marshal.PtrToStringAnsi(extraInfo)} - {extraMessage}", caption);
			}

			Marshal.FreeHGlobal(shortDescription);
			Marshal.FreeHGlobal(longDescription);
			Marshal.FreeHGlobal(extraInfo);
		}

		/// <summary>
		/// Same lookup as the overload above, but raises Error and has no extra message; for NONE
		/// nothing is raised.
		/// </summary>
		private void DisplayErrorWithLogging(pdiscan_errors eError, string caption)
		{
			nint shortDescription = Marshal.AllocHGlobal(256);
			nint longDescription = Marshal.AllocHGlobal(256);
			nint extraInfo = Marshal.AllocHGlobal(256);

			if (eError != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				PdiScanWrap.PdGetErrorShortDescription(this.scanningHandle, eError, shortDescription);
				PdiScanWrap.PdGetErrorLongDescription(this.scanningHandle, eError, longDescription);
				PdiScanWrap.PdGetErrorExtraInfo(this.scanningHandle, extraInfo);
				this.FireError($"{(int) eError} - {Marshal.PtrToStringAnsi(shortDescription)} - {Marshal.PtrToStringAnsi(longDescription)} - {Marshal.PtrToStringAnsi(extraInfo)}", caption);
			}

			Marshal.FreeHGlobal(shortDescription);
			Marshal.FreeHGlobal(longDescription);
			Marshal.FreeHGlobal(extraInfo);
		}

		/// <summary>
		/// Order matters: allocate handle, install callbacks, connect, set tags, enable feeder,
		/// then load the imprint image. The first failing step returns false and leaves
		/// HadScanningError unchanged; only full success clears it.
		/// </summary>
		private bool ReinitPdiscanner(int maxAttempts)
		{
			this.log.Info("PdiScannerDevice ReinitPdiscanner started");
			if (!this.InitializeScannerHandle(false))
			{
				return false;
			}
			this.log.Info("PdiScannerDevice ReinitPdiscanner set callbacks");
			if (!this.SetupCallbacks())
			{
				return false;
			}
			this.log.Info("PdiScannerDevice ReinitPdiscanner enable feeder");
			if (!this.ConnectToPdiScanner(maxAttempts))
			{
				return false;
			}
			this.log.Info("PdiScannerDevice ReinitPdiscanner eject document");
			this.SetTags();
			if (!this.EnableFeederAsync())
			{
				return false;
			}
			this.UpdateImprintContent(this.imprintImageFilePath);

			// connection established
			this.log.Info("PdiScannerDevice ReinitPdiscanner finished");
			this.HadScanningError = false;
			return true;
		}

		private void SetTags()
		{
			if (!this.dispatcher.CheckAccess())
			{
				this.dispatcher.Invoke(this.SetTags);
				return;
			}

			// Sets the jam-length tag to 255 on the current handle.
			PdiScanWrap.PdSetTagLong(this.scanningHandle, (int) pdiscan_tags.PDISCAN_TAG_JAMLENGTH, 255);
		}

		/// <summary>
		/// Installs page-end, page-eject, scanning-error and processed-data callbacks in that
		/// order. The first failure is reported and returns false without installing the rest.
		/// </summary>
		private bool SetupCallbacks()
		{
			this.pageEndCallback = this.PageEndCallback;
			pdiscan_errors rc = PdiScanWrap.PdInstallCallback(this.scanningHandle, pd_callback_types.PD_CALLBACK_TYPE_PAGE_END, this.pageEndCallback, IntPtr.Zero);
			if (rc != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(rc, "SetupCallbacks");
				return false;
			}

			this.pageEjectCallback = this.PageEjectCallback;
			rc = PdiScanWrap.PdInstallCallback(this.scanningHandle, pd_callback_types.PD_CALLBACK_TYPE_PAGE_EJECT, this.pageEjectCallback, IntPtr.Zero);
			if (rc != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(rc, "SetupCallbacks");
				return false;
			}

			this.scanningErrorCallback = this.OnScanningError;
			rc = PdiScanWrap.PdInstallCallback(this.scanningHandle, pd_callback_types.PD_CALLBACK_TYPE_SCANNING_ERROR, this.scanningErrorCallback, IntPtr.Zero);
			if (rc != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(rc, "SetupCallbacks");
				return false;
			}

			this.pageProcessedDataCallback = this.PageProcessedDataCallback;
			rc = PdiScanWrap.PdInstallCallback(this.scanningHandle, pd_callback_types.PD_CALLBACK_TYPE_PROCESSED_DATA, this.pageProcessedDataCallback, IntPtr.Zero);
			if (rc != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(rc, "SetupCallbacks");
				return false;
			}

			GC.KeepAlive(this.pageEndCallback);
			GC.KeepAlive(this.pageEjectCallback);
			GC.KeepAlive(this.scanningErrorCallback);
			GC.KeepAlive(this.pageProcessedDataCallback);

			return true;
		}

		/// <summary>
		/// On success the handle is stored in scanningHandle; on failure Error is raised with the
		/// status and the capability string. With disposeAndRetry the scanner is reset, the handle
		/// freed and allocation repeated once with false, so it recurses at most one level.
		/// </summary>
		private bool InitializeScannerHandle(bool disposeAndRetry)
		{
			pdiscan_errors initStatus = PdiScanWrap.PdAllocateScanningHandle(out this.scanningHandle, out var pCapability);

			if (initStatus != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.FireError($"PdAllocateScanningHandle({initStatus}, {Marshal.PtrToStringAnsi(pCapability)})", "InitializeScannerHandle");
				return false;
			}
			GC.KeepAlive(this.scanningHandle);

			if (!disposeAndRetry)
			{
				return true;
			}

			// attempt to clean up to make the scanner
			// usable again
			PdiScanWrap.PdResetScanner(this.scanningHandle, string.Empty, 1);
			PdiScanWrap.PdDeallocateScanningHandle(this.scanningHandle);
			return this.InitializeScannerHandle(false);
		}

		/// <summary>
		/// Tries up to maxAttempts connects, sleeping one second after each failure; maxAttempts 2
		/// means at most two calls and about two seconds. With 0 attempts the status stays NONE, so
		/// nothing is reported but false is still returned.
		/// </summary>
		private bool ConnectToPdiScanner(int maxAttempts)
		{
			pdiscan_errors connectStatus = pdiscan_errors.PDISCAN_ERR_NONE;
			for (int i = 0; i < maxAttempts; i++)
			{
				connectStatus = PdiScanWrap.PdConnectToScanner(this.scanningHandle, string.Empty, 1);
				if (connectStatus == pdiscan_errors.PDISCAN_ERR_NONE)
				{
					return true;
				}
				Thread.Sleep(1000);
			}

			this.DisplayErrorWithLogging(connectStatus, "PD_ConnectToScanner");
			return false;
		}

		/// <summary>
		/// Runs for each processed data block; the data pointer is read as an ANSI string of
		/// exactly dataLength characters.
		/// </summary>
		private void PageProcessedDataCallback(int context, pd_page_types pageType, pd_process_types processType, int firstValue, int secondValue, int dataLength, nint data, pd_buffer_types bufferType, nint userData)
		{
			this.log.Info("PdiScannerDevice New ScanResult");

			ScanResultEventArgs scanResult = new ScanResultEventArgs(Marshal.PtrToStringAnsi(data, dataLength));
			this.currentPageScans.Add(scanResult);

			// Raised only after the result is stored, so it counts toward the page's validity even
			// if the handler times out.
			this.OnBarCodeScanned(scanResult);
		}

		private void PageEndCallback(int context, nint firstPointer, nint secondPointer, ref int value, nint userData)
		{
		}

		/// <summary>
		/// Direction is a ref parameter: the value assigned here is what the native library
		/// receives back as the eject direction.
		/// </summary>
		private void PageEjectCallback(int context, ref pd_eject_directions direction, nint userData)
		{
			this.log.Info("PdiScannerDevice New PageEjectCallback");

			// Validity starts from whether any results were collected and is ANDed with each
			// IsValid. For example, results valid, invalid, valid give false. Each result is
			// disposed and the list cleared so the next page starts empty.
			bool documentValid = CollectionChecks.HasItems(this.currentPageScans);
			foreach (ScanResultEventArgs result in this.currentPageScans)
			{
				documentValid &= result.IsValid;
				result.Dispose();
			}

			this.currentPageScans.Clear();
			var scanCompleted = new ScanCompletedEventArgs(documentValid);

			try
			{
				this.ScanCompleted?.Invoke(scanCompleted);
				
				// If no handler confirms within the timeout, the document is sent to the back and
				// no imprints are applied.
				if (!scanCompleted.WaitForEject(this.ResponseTimeoutInMilliseconds))
				{
					direction = pd_eject_directions.PD_EJECT_DIRECTION_BACK;
				}
				else
				{
					direction = scanCompleted.PreferredEjectDirection;

					// Entries with text use a text imprint; all others reuse the loaded imprint
					// image with their own placement.
					foreach (var imprintEntry in scanCompleted.ImprintEntries)
					{
						//When entry is text send text
						if (imprintEntry.Text != null)
						{
							this.UpdateImprintContentText(imprintEntry);
						}
						else
						{
							this.UpdateImprintContent(imprintEntry);
						}
					}
				}
			}
			finally
			{
				// The event args are disposed even when a handler or an imprint call throws.
				scanCompleted.Dispose();
			}
		}

		private void UpdateImprintContent(ImprintEntry entry)
		{
			if (!this.dispatcher.CheckAccess())
			{
				this.dispatcher.Invoke(() => { this.UpdateImprintContent(entry); });
				return;
			}
			// Without a loaded image there is nothing to imprint, so image entries are silently
			// skipped.
			if (this.imprintImageHandle == IntPtr.Zero)
			{
				return;
			}

			// Placement comes from the entry; text orientation is left at its default for image
			// imprints.
			var imprintSetup = new PD_IMPRINT_SETUP {
				eBase = entry.Base,
				eDirection = entry.Direction,
				iOffset = entry.Offset
			};
			pdiscan_errors rc = PdiScanWrap.PdImprintDocument(this.scanningHandle, pd_imprint_types.PD_IMPRINT_TYPE_DIB, this.imprintImageHandle, ref imprintSetup);
			if (rc != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(rc, "PD_IMPRINT_TYPE_DIB");
			}
		}

		private void UpdateImprintContentText(ImprintEntry entry)
		{
			if (!this.dispatcher.CheckAccess())
			{
				this.dispatcher.Invoke(() => { this.UpdateImprintContentText(entry); });
				return;
			}
			// Unlike the image path, no handle check happens here; the entry text is passed
			// directly to the native call.
			var imprintSetup = new PD_IMPRINT_SETUP {
				eBase = entry.Base,
				eDirection = entry.Direction,
				iOffset = entry.Offset,
				eTextOrientation = entry.TextOrientation
			};
			pdiscan_errors rc = PdiScanWrap.PdImprintDocument(this.scanningHandle, pd_imprint_types.PD_IMPRINT_TYPE_TEXT, entry.Text, ref imprintSetup);
			if (rc != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(rc, "PD_IMPRINT_TYPE_TEXT");
			}
		}

		private void OnScanningError(pdiscan_errors error, string message, nint userData)
		{
			// Marks the error so callers can see it through HadScanningError until the next
			// successful ReinitPdiscanner.
			this.HadScanningError = true;
			this.DisplayErrorWithLogging(error, message, "PdiScanner Callback");
		}

		private void UpdateImprintContent(string filePath)
		{
			// A null or empty path is ignored before any thread switch and keeps the current
			// image.
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}

			if (!this.dispatcher.CheckAccess())
			{
				this.dispatcher.Invoke(() => this.UpdateImprintContent(filePath));
				return;
			}
			if (this.imprintImageHandle != IntPtr.Zero)
			{
				PdiScanWrap.PdReleaseImageHandle(this.imprintImageHandle);
			}
			// After the old image is released, no load is attempted without a scanning handle.
			if (this.scanningHandle == IntPtr.Zero)
			{
				return;
			}
			// Relative paths are resolved against the executing assembly's folder, so
			// "imprint.bmp" becomes that folder plus "imprint.bmp".
			if (!System.IO.Path.IsPathRooted(filePath))
			{
				filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), filePath);
			}
			pdiscan_errors loadResult = PdiScanWrap.PdLoadImageFromDisk(filePath, out this.imprintImageHandle);
			if (loadResult != pdiscan_errors.PDISCAN_ERR_NONE)
			{
				this.DisplayErrorWithLogging(loadResult, "PdLoadImageFromDisk");
			}
		}

		private void SetupConnection()
		{
			this.dispatcher.Invoke(() => {
				// Start-up gives the connect step only two attempts; a failure surfaces as an
				// exception from OnStart's task.
				if (!this.ReinitPdiscanner(2))
				{
					throw new Exception("Unable to setup PdiScanner");
				}
			});
		}

		/// <summary>
		/// Releases the imprint image and scanning handle and zeroes both fields, so later calls
		/// see an unconnected device.
		/// </summary>
		private void Shutdown()
		{
			if (this.imprintImageHandle != IntPtr.Zero)
			{
				PdiScanWrap.PdReleaseImageHandle(this.imprintImageHandle);
			}
			this.imprintImageHandle = IntPtr.Zero;

			if (this.scanningHandle != IntPtr.Zero)
			{
				PdiScanWrap.PdDeallocateScanningHandle(this.scanningHandle);
			}
			this.scanningHandle = IntPtr.Zero;
		}

		/// <summary>
		/// Returns the raw native status so RetryAction can decide whether to retry.
		/// </summary>
		private pdiscan_errors EnableFeeder() => PdiScanWrap.PdEnableFeeder(this.scanningHandle);

		#endregion
	}
}
