/*
 * Watches two named, machine-wide manual-reset events to react to a software update. Once the
 * service starts, a background loop waits for the update event, then reports the update, blocks
 * the keyboard through the driver and logs off active terminal sessions. While updating, it waits
 * for the shutdown event, reports the end and reboots Windows. Each transition is raised through
 * UpdateStateDetected. OnServiceStarting launches the loop with the shared cancellation source.
 * OnServiceStopping and Dispose cancel it, and the loop's continuation disposes and clears that
 * source under the same lock.
 */
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Vanara.PInvoke;

sealed class PendingUpdateMonitor : IServiceLifecycle, IDisposable
{
	/// <summary>
	/// Order matches WTS_CONNECTSTATE_CLASS, so the numeric value WTSEnumerateSessions writes into
	/// State maps to the right member, with WTSActive as 0.
	/// </summary>
	private enum SessionState
	{
		WTSActive,
		WTSConnected,
		WTSConnectQuery,
		WTSShadow,
		WTSDisconnected,
		WTSIdle,
		WTSListen,
		WTSReset,
		WTSDown,
		WTSInit
	}

	/// <summary>
	/// Laid out like WTS_SESSION_INFO so Marshal.PtrToStructure can read each entry of the
	/// enumerated array; its marshalled size is the stride between entries.
	/// </summary>
	private struct WtsSessionInfo
	{
		public int SessionID;

		[MarshalAs(UnmanagedType.LPStr)]
		public string pWinStationName;

		public SessionState State;
	}

	private readonly EventWaitHandle m_UpdateEvent;

	private readonly EventWaitHandle m_UpdateShutdownEvent;

	private readonly IGarmeVanServiceLogger m_Logger;

	private readonly IGarmeVanServiceKeyboardDriver m_KeyboardDriver;

	private readonly bool m_IsAnyUsernamePwdSet;

	/// <summary>
	/// Guards m_CancellationSource, which the loop's continuation disposes and sets to null.
	/// </summary>
	private readonly object m_Lock = new object();

	private CancellationTokenSource m_CancellationSource = new CancellationTokenSource();

	public event UpdateStateHandler UpdateStateDetected;

	/// <summary>
	/// Zero-timeout poll: true while the update event is signalled, and because it is manual-reset
	/// it stays true until something resets it.
	/// </summary>
	public bool IsUpdating => m_UpdateEvent.WaitOne(0);

	public PendingUpdateMonitor(IGarmeVanServiceLogger logger, IGarmeVanServiceKeyboardDriver keyboardDriver)
	{
		// Both handles use the same base string; CreateEventHandle makes the names differ through
		// the IsTurningOn or IsTurningOff prefix picked from initialState.
		m_UpdateEvent = CreateEventHandle(initialState: true, "Global\\GarmeVan.Service.IsPerformingUpdate");
		m_UpdateShutdownEvent = CreateEventHandle(initialState: false, "Global\\GarmeVan.Service.IsPerformingUpdate");
		m_Logger = logger;
		m_KeyboardDriver = keyboardDriver;
	}

	public void OnServiceStarting()
	{
		lock (m_Lock)
		{
			// The task is not awaited; the continuation runs however the loop ends, and clearing
			// the source lets later Stop or Dispose calls skip Cancel.
			MonitorForUpdateAsync(m_CancellationSource.Token).ContinueWith(delegate(Task task)
			{
				lock (m_Lock)
				{
					m_CancellationSource.Dispose();
					m_CancellationSource = null;
				}
			});
		}
	}

	public void OnServiceStopping()
	{
		lock (m_Lock)
		{
			m_CancellationSource?.Cancel();
		}
	}

	public void Dispose()
	{
		lock (m_Lock)
		{
			m_CancellationSource?.Cancel();
		}
		m_UpdateEvent.Dispose();
		m_UpdateShutdownEvent.Dispose();
	}

	private Task MonitorForUpdateAsync(CancellationToken cancellationToken)
	{
		return Task.Run(async delegate
		{
			try
			{
				// Example: with no update, it reports NoPendingUpdateDetected and waits; when the
				// update event is set, StartPendingUpdate runs. The loop then finds IsUpdating
				// true, waits for the shutdown event, reports the finish, reboots and breaks.
				while (!cancellationToken.IsCancellationRequested)
				{
					if (IsUpdating)
					{
						LogPendingUpdateStart();
						await WaitForPendingUpdateToFinishAsync(cancellationToken);
						EndPendingUpdate();
						break;
					}
					// A cancel that arrives after the IsUpdating check exits here without
					// reporting "no pending update".
					if (cancellationToken.IsCancellationRequested)
					{
						break;
					}
					LogNoPendingUpdateFound();
					await WaitForPendingUpdateAsync(cancellationToken);
					StartPendingUpdate();
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// Other failures only log the message and end monitoring; the loop is not
				// restarted.
				m_Logger.Error("Pending update monitoring failed: " + ex.Message, "Service", LogType.System);
			}
		}, cancellationToken);
	}

	private void LogPendingUpdateStart()
	{
		m_Logger.Info("Waiting for pending update to finish...", "Service", LogType.System);
		this.UpdateStateDetected?.Invoke(UpdateState.WaitingForPendingUpdateToFinish);
	}

	private void StartPendingUpdate()
	{
		m_Logger.Info("Pending update detected.", "Service", LogType.System);
		this.UpdateStateDetected?.Invoke(UpdateState.PendingUpdateDetected);
		// Listeners are told first, then the keyboard is blocked, then active sessions are logged
		// off.
		EnableKeyboardBlock();
		DisconnectClient();
	}

	private void LogNoPendingUpdateFound()
	{
		m_Logger.Info("No pending update found.", "Service", LogType.System);
		this.UpdateStateDetected?.Invoke(UpdateState.NoPendingUpdateDetected);
	}

	private void EndPendingUpdate()
	{
		this.UpdateStateDetected?.Invoke(UpdateState.PendingUpdateFinished);
		RestartSystem();
	}

	private void RestartSystem()
	{
		m_Logger.Info("Restarting System", "Service", LogType.System);
		// Reboots only when m_IsAnyUsernamePwdSet is false; otherwise only the log line above is
		// written.
		if (!m_IsAnyUsernamePwdSet)
		{
			using (Process currentProcess = Process.GetCurrentProcess())
			{
				// ExitWindowsEx needs SeShutdownPrivilege enabled in the process token; if
				// enabling fails, the reboot is skipped and an error is logged.
				if (ProcessUtils.EnablePrivilege("SeShutdownPrivilege", currentProcess))
				{
					User32.ExitWindowsEx(User32.ExitWindowsFlags.EWX_REBOOT | User32.ExitWindowsFlags.EWX_FORCEIFHUNG, SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
				}
				else
				{
					m_Logger.Error("Couldnt Enable ShutdownPrivileges for System Restart.", "Service", LogType.System);
				}
			}
		}
	}

	private void EnableKeyboardBlock()
	{
		// Any exception from the driver is swallowed, so DisconnectClient still runs after a
		// failed block.
		if (m_IsAnyUsernamePwdSet || !m_KeyboardDriver.IsGarmeVanDriverActive)
		{
			return;
		}
		try
		{
			m_KeyboardDriver.EnableFullKeyboardBlock();
		}
		catch
		{
		}
	}

	private async Task WaitForPendingUpdateAsync(CancellationToken cancellationToken)
	{
		// Task.Delay(-1, token) finishes only when the token is cancelled, so WhenAny returns on
		// cancel or on the event being set. The throw turns a cancel into
		// OperationCanceledException for the loop's catch.
		await Task.WhenAny(Task.Delay(-1, cancellationToken), m_UpdateEvent.ToTask()).ConfigureAwait(continueOnCapturedContext: false);
		cancellationToken.ThrowIfCancellationRequested();
	}

	private async Task WaitForPendingUpdateToFinishAsync(CancellationToken cancellationToken)
	{
		// Same pattern as WaitForPendingUpdateAsync, but waiting on the shutdown event.
		await Task.WhenAny(Task.Delay(-1, cancellationToken), m_UpdateShutdownEvent.ToTask()).ConfigureAwait(continueOnCapturedContext: false);
		cancellationToken.ThrowIfCancellationRequested();
	}

	private static string ConvertToBase64AndReplaceReservedChars(string text)
	{
		// Encodes the UTF-8 bytes as Base64 and replaces every '+', '/' and '=' with '_', so the
		// name segment contains none of those characters.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Replace('+', '_').Replace('/', '_').Replace('=', '_');
	}

	private static EventWaitHandle CreateEventHandle(bool initialState, string baseName)
	{
		string encodedBaseName = ConvertToBase64AndReplaceReservedChars(baseName);
		// Example: initialState true gives "Global\GarmeVan.Service.IsTurningOn.<encoded>", and
		// false gives "...IsTurningOff.<encoded>". The Global prefix puts the event in the
		// machine-wide namespace shared across sessions.
		string name = string.Format("Global\\GarmeVan.Service.{0}.{1}", (!initialState) ? "IsTurningOff" : "IsTurningOn", encodedBaseName);
		EventWaitHandle eventWaitHandle = null;
		while (eventWaitHandle == null)
		{
			try
			{
				// Always requests a non-signalled event; if the name already exists, the existing
				// event and its current state are opened. Failures are retried at once, without
				// delay, until construction succeeds.
				eventWaitHandle = new EventWaitHandle(initialState: false, EventResetMode.ManualReset, name, out var _);
			}
			catch
			{
			}
		}
		return eventWaitHandle;
	}

	/// <summary>
	/// Calls to this are dropped unless DEBUG is defined; it grants the Everyone SID full control
	/// of the handle.
	/// </summary>
	[Conditional("DEBUG")]
	private static void SetDebugOnlyCrossSessionAccess(EventWaitHandle waitHandle)
	{
		SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
		EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(sid, EventWaitHandleRights.FullControl, AccessControlType.Allow);
		EventWaitHandleSecurity eventWaitHandleSecurity = new EventWaitHandleSecurity();
		eventWaitHandleSecurity.AddAccessRule(rule);
		waitHandle.SetAccessControl(eventWaitHandleSecurity);
	}

	private void DisconnectClient()
	{
		if (m_IsAnyUsernamePwdSet)
		{
			return;
		}
		IntPtr ppSessionInfo = IntPtr.Zero;
		int pCount = 0;
		// Server handle zero means the local server, with Reserved 0 and Version 1; a zero return
		// means failure, and the method returns without freeing anything.
		bool sessionsEnumerated = WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref ppSessionInfo, ref pCount) != 0;
		int sessionInfoSize = Marshal.SizeOf(typeof(WtsSessionInfo));
		IntPtr ptr = ppSessionInfo;
		if (!sessionsEnumerated)
		{
			return;
		}
		// Logs off only WTSActive sessions and waits for each logoff to complete before reading
		// the next entry.
		for (int i = 0; i < pCount; i++)
		{
			WtsSessionInfo sessionInfo = (WtsSessionInfo)Marshal.PtrToStructure(ptr, typeof(WtsSessionInfo));
			if (sessionInfo.State == SessionState.WTSActive)
			{
				WTSLogoffSession(IntPtr.Zero, sessionInfo.SessionID, bWait: true);
			}
			ptr += sessionInfoSize;
		}
		// Releases the buffer that WTSEnumerateSessions allocated, after all entries have been
		// read.
		WTSFreeMemory(ppSessionInfo);
	}

	[DllImport("wtsapi32.dll", SetLastError = true)]
	private static extern bool WTSLogoffSession(IntPtr hServer, int SessionId, bool bWait);

	[DllImport("wtsapi32.dll", SetLastError = true)]
	private static extern int WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version, ref IntPtr ppSessionInfo, ref int pCount);

	[DllImport("wtsapi32.dll")]
	private static extern void WTSFreeMemory(IntPtr pMemory);
}
