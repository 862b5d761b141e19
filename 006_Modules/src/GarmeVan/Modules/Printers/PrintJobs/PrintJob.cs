/*
 * Tracks one Windows spooler job from printer change notification data, and watches a printer's
 * queue on a background thread. PrintJob pauses a new job when the printer's limits are enabled,
 * holds it until it is confirmed, and raises Changed, Completed and Deleted as notification
 * batches change its fields. PrintQueueMonitor opens the printer and registers for job changes,
 * then waits on either the notification handle or a stop event. StartMonitoring creates the stop
 * event and thread; StopMonitoring signals the event, joins the thread, then disposes the event.
 * StopMonitoring returns at once if no thread was started.
 */
using System;
using System.Runtime.InteropServices;
using GarmeVan.Modules.Contracts.Printers;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace GarmeVan.Modules.Printers.PrintJobs
{
	public class PrintJob : JsonRPC.RPCLifeTimeAwareInstance, IPrintJob
	{
		private readonly Printers m_printers;

		/// <summary>
		/// True from construction when limits are disabled, otherwise only after ConfirmPrint; once
		/// true, UpdateStatus adds the Confirmed flag to every later status.
		/// </summary>
		internal bool IsConfirmed;

		/// <summary>
		/// Set only after CancelJob returns without throwing, so that UpdateStatus keeps adding
		/// Deleting to each status the spooler reports.
		/// </summary>
		private bool m_hasCanceled;

		private readonly int m_id;

		private PrintJobStatus m_status;

		private string m_name;

		private int m_numberOfPages;

		private int m_numberOfCopies;

		private int m_numberOfPagesPrinted;

		private int m_positionInPrintQueue;

		private readonly IPrinter m_printer;

		public int Id => m_id;

		public PrintJobStatus Status
		{
			get
			{
				return m_status;
			}
			private set
			{
				m_status = value;
			}
		}

		/// <summary>
		/// Each flag property requires all bits of its PrintJobStatus value to be set in Status.
		/// </summary>
		public bool HasSpooled => (Status & PrintJobStatus.Spooled) == PrintJobStatus.Spooled;

		public bool IsBlocked => (Status & PrintJobStatus.BlockedDeviceQueue) == PrintJobStatus.BlockedDeviceQueue;

		public bool IsDeleted => (Status & PrintJobStatus.Deleted) == PrintJobStatus.Deleted;

		public bool IsComplete => (Status & PrintJobStatus.Complete) == PrintJobStatus.Complete;

		public bool IsDeleting => (Status & PrintJobStatus.Deleting) == PrintJobStatus.Deleting;

		public bool IsInError => (Status & PrintJobStatus.Error) == PrintJobStatus.Error;

		public bool IsPaused => (Status & PrintJobStatus.Paused) == PrintJobStatus.Paused;

		public bool IsPrinted => (Status & PrintJobStatus.Printed) == PrintJobStatus.Printed;

		public bool IsPrinting => (Status & PrintJobStatus.Printing) == PrintJobStatus.Printing;

		public bool IsRestarted => (Status & PrintJobStatus.Restart) == PrintJobStatus.Restart;

		public bool IsRetained => (Status & PrintJobStatus.Retained) == PrintJobStatus.Retained;

		public bool IsSpooling => (Status & PrintJobStatus.Spooling) == PrintJobStatus.Spooling;

		public string Name
		{
			get
			{
				return m_name;
			}
			private set
			{
				m_name = value;
			}
		}

		public int NumberOfPages
		{
			get
			{
				return m_numberOfPages;
			}
			private set
			{
				m_numberOfPages = value;
			}
		}

		public int NumberOfCopies
		{
			get
			{
				return m_numberOfCopies;
			}
			private set
			{
				m_numberOfCopies = value;
			}
		}

		public int NumberOfPagesPrinted
		{
			get
			{
				return m_numberOfPagesPrinted;
			}
			private set
			{
				m_numberOfPagesPrinted = value;
			}
		}

		public int PositionInPrintQueue
		{
			get
			{
				return m_positionInPrintQueue;
			}
			private set
			{
				m_positionInPrintQueue = value;
			}
		}

		/// <summary>
		/// For example, 3 pages and 2 copies give 6. Copies stay 0 until a DEVMODE notification
		/// arrives, so the total is 0 until then.
		/// </summary>
		public int TotalNumberOfPages => NumberOfPages * NumberOfCopies;

		public IPrinter Printer => m_printer;

		public event JobChangedEventHandler Changed;

		public event JobDeletedEventHandler Deleted;

		public event JobCompletedEventHandler Completed;

		/// <summary>
		/// The job is paused before the initial notifications are applied. No handler can be
		/// subscribed yet, so events raised during construction reach nobody.
		/// </summary>
		public PrintJob(int jobId, Printers printers, IPrinter printer, PRINTER_NOTIFY_INFO_DATA[] notifyData)
		{
			m_id = jobId;
			m_printer = printer;
			m_printers = printers;
			IsConfirmed = !printer.Config.Limits.Enabled;
			if (!IsConfirmed)
			{
				Pause();
			}
			ProcessNotifications(notifyData);
		}

		/// <summary>
		/// Sets Confirmed directly instead of waiting for a status update. Changed is raised even
		/// if Resume failed, because Resume discards exceptions.
		/// </summary>
		public void ConfirmPrint()
		{
			Status |= PrintJobStatus.Confirmed;
			IsConfirmed = true;
			Resume();
			Changed?.Invoke(Printer, this);
		}

		public void Cancel()
		{
			try
			{
				// Deleting is set before the spooler call, so it stays set even if CancelJob
				// throws. m_hasCanceled stays false in that case, so the next status notification
				// replaces it.
				Status |= PrintJobStatus.Deleting;
				m_printers.servicePrinters.CancelJob(Printer.Name, Id);
				m_hasCanceled = true;
				Changed?.Invoke(Printer, this);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Pause, Restart and Resume pass the printer name and job id to the service and discard
		/// any exception, so callers get no sign of failure.
		/// </summary>
		public void Pause()
		{
			try
			{
				m_printers.servicePrinters.PauseJob(Printer.Name, Id);
			}
			catch
			{
			}
		}

		public void Restart()
		{
			try
			{
				m_printers.servicePrinters.RestartJob(Printer.Name, Id);
			}
			catch
			{
			}
		}

		public void Resume()
		{
			try
			{
				m_printers.servicePrinters.ResumeJob(Printer.Name, Id);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Snapshots are taken before any field changes so that the state after the batch can be
		/// compared with them. changed is true if any recognised field arrived, even one with an
		/// unchanged value.
		/// </summary>
		internal void ProcessNotifications(PRINTER_NOTIFY_INFO_DATA[] data)
		{
			bool hasSpooled = IsSpooling;
			bool isDeletedBefore = IsDeleted;
			bool isCompletedBefore = IsComplete || IsPrinted;
			bool changed = false;
			PRINTER_NOTIFY_INFO_DATA[] array = data;
			for (int i = 0; i < array.Length; i++)
			{
				PRINTER_NOTIFY_INFO_DATA item = array[i];
				// UpdateField is written first so that the short-circuit `||` never skips it once
				// changed is already true.
				changed = UpdateField(item) || changed;
			}
			if (!changed)
			{
				return;
			}
			// Complete and Printed both count as completion, so Completed fires only on the first
			// batch where either flag appears. Deleted likewise fires only on the transition to
			// deleted.
			bool completedNow = !isCompletedBefore && (IsComplete || IsPrinted);
			bool deletedNow = !isDeletedBefore && IsDeleted;
			// A job that was spooling before this batch and no longer is has finished spooling,
			// which is the point where it may be resumed automatically.
			if (hasSpooled && !IsSpooling)
			{
				ConfirmPrintJob();
			}
			// Changed is always raised before Completed and Deleted within one batch.
			Changed?.Invoke(Printer, this);
			if (completedNow)
			{
				Completed?.Invoke(Printer, this);
			}
			if (deletedNow)
			{
				Deleted?.Invoke(Printer, this);
			}
		}

		private void ConfirmPrintJob()
		{
			// Resumes automatically only when limits are on but do not require confirmation, and
			// not for a job that is being deleted or is deleted.
			if (Printer.Config.Limits.Enabled && !Printer.Config.Limits.MustConfirmJobs && !IsDeleting && !IsDeleted)
			{
				Resume();
			}
		}

		/// <summary>
		/// Returns true for the six job fields it maps and false for any other field, which then
		/// does not count as a change.
		/// </summary>
		private bool UpdateField(PRINTER_NOTIFY_INFO_DATA data)
		{
			switch ((JOB_NOTIFY_FIELD)data.Field)
			{
			case JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_TOTAL_PAGES:
				NumberOfPages = (int)data.NotifyData.adwData0;
				return true;
			case JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PAGES_PRINTED:
				NumberOfPagesPrinted = (int)data.NotifyData.adwData0;
				return true;
			case JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_DEVMODE:
				UpdateNumberOfCopies(data.NotifyData.Data.pBuf);
				return true;
			case JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_STATUS:
				UpdateStatus((JOB_STATUS)data.NotifyData.adwData0);
				return true;
			case JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_DOCUMENT:
				Name = Marshal.PtrToStringAuto(data.NotifyData.Data.pBuf);
				return true;
			case JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_POSITION:
				PositionInPrintQueue = (int)data.NotifyData.adwData0;
				return true;
			default:
				return false;
			}
		}

		private void UpdateNumberOfCopies(IntPtr pDevMode)
		{
			// A missing DEVMODE, or a dmCopies of 0 or less, counts as one copy.
			if (pDevMode == IntPtr.Zero)
			{
				NumberOfCopies = 1;
				return;
			}
			DEVMODE dEVMODE = Marshal.PtrToStructure<DEVMODE>(pDevMode);
			NumberOfCopies = ((dEVMODE.dmCopies > 0) ? dEVMODE.dmCopies : 1);
		}

		private void UpdateStatus(JOB_STATUS newStatus)
		{
			// The spooler's status value is cast to PrintJobStatus and then replaces Status, so
			// flags kept only locally must be added back here.
			PrintJobStatus printJobStatus = (PrintJobStatus)newStatus;
			// Spooled sticks once it is set. It is also added when a job that was Spooling reports
			// a status without Spooling, so Spooling followed by Printing gives Printing|Spooled.
			if ((Status & PrintJobStatus.Spooled) == PrintJobStatus.Spooled || ((Status & PrintJobStatus.Spooling) == PrintJobStatus.Spooling && !((printJobStatus & PrintJobStatus.Spooling) == PrintJobStatus.Spooling)))
			{
				printJobStatus |= PrintJobStatus.Spooled;
			}
			if (m_hasCanceled)
			{
				printJobStatus |= PrintJobStatus.Deleting;
			}
			if (IsConfirmed)
			{
				printJobStatus |= PrintJobStatus.Confirmed;
			}
			Status = printJobStatus;
		}

		public override string ToString()
		{
			// The seven values are passed to the resolved format string in this order.
			return string.Format(StringResolver.GetString(-1889631595), Id, Name, Status, NumberOfPages, NumberOfPagesPrinted, PositionInPrintQueue, NumberOfCopies);
		}
	}
}
namespace GarmeVan.Modules.Printers.PrintJobs
{
	public class PrintQueueMonitor : PrintQueueMonitorBase
	{
		public PrintQueueMonitor(Printers printers, IPrinter printer) : base(printers, printer)
		{
		}

		private System.Threading.ManualResetEvent m_stopEvent;

		private System.Threading.Thread m_monitorThread;

		/// <summary>
		/// Each call creates a new stop event and thread under SyncRoot.
		/// </summary>
		public override void StartMonitoring()
		{
			lock (SyncRoot)
			{
				m_stopEvent = new System.Threading.ManualResetEvent(initialState: false);
				m_monitorThread = new System.Threading.Thread(MonitorLoop)
				{
					Name = StringResolver.GetString(-1889631465)
				};
				m_monitorThread.Start();
			}
		}

		protected override void StopMonitoring()
		{
			System.Threading.Thread monitorThread;
			lock (SyncRoot)
			{
				if (m_monitorThread == null)
				{
					return;
				}
				m_stopEvent.Set();
				monitorThread = m_monitorThread;
			}
			// The join runs outside the lock, so SyncRoot is not held while the loop finishes. The
			// event is disposed only after the join, because the loop waits on it.
			monitorThread.Join();
			lock (SyncRoot)
			{
				m_monitorThread = null;
				m_stopEvent.Dispose();
			}
		}

		private void MonitorLoop()
		{
			Vanara.PInvoke.WinSpool.SafeHPRINTERCHANGENOTIFICATION hChange;
			Vanara.PInvoke.WinSpool.PRINTER_NOTIFY_OPTIONS pOptions;
			// If the printer cannot be opened, the thread ends at once and no notifications are
			// processed.
			if (!Vanara.PInvoke.WinSpool.OpenPrinter(base.SpoolerName, out var hPrinter))
			{
				return;
			}
			try
			{
				PrinterNotifyOptionsBuilder jobNotifyFields = CreateJobNotifyFields();
				CreatePrinterNotifyFields();
				pOptions = PrinterNotifyOptionsBuilder.CreatePrinterNotifyOptions(default(Vanara.PInvoke.WinSpool.PRINTER_NOTIFY_OPTIONS_FLAG), new PrinterNotifyOptionsBuilder[] { jobNotifyFields });
				hChange = Vanara.PInvoke.WinSpool.FindFirstPrinterChangeNotification(hPrinter, Vanara.PInvoke.WinSpool.PRINTER_CHANGE.PRINTER_CHANGE_JOB, default(Vanara.PInvoke.WinSpool.PRINTER_NOTIFY_CATEGORY), ref pOptions);
				using PrintQueueMonitorBase.NotificationWaitHandle waitHandle = new PrintQueueMonitorBase.NotificationWaitHandle(new Microsoft.Win32.SafeHandles.SafeWaitHandle(hChange.DangerousGetHandle(), ownsHandle: false));
				bool stopped = false;
				// WaitAny returns the lowest signalled index. A pending notification at index 0 is
				// therefore handled before the stop event at index 1.
				System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[2] { waitHandle, m_stopEvent };
				while (!stopped)
				{
					// Any result other than index 0 ends the loop.
					if (System.Threading.WaitHandle.WaitAny(waitHandles, int.MaxValue) == 0)
					{
						HandleNotifications(hChange, ref pOptions);
					}
					else
					{
						stopped = true;
					}
				}
				Vanara.PInvoke.WinSpool.FindClosePrinterChangeNotification(hChange);
			}
			finally
			{
				// The printer handle is disposed even when registration or waiting throws.
				hPrinter?.Dispose();
			}
		}
	}
}
