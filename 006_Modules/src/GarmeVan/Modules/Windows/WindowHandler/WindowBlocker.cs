/*
 * Enforces WindowBlockRule by closing matching windows. Depending on the rule, it sends WM_CLOSE,
 * sends WM_COMMAND with a configured id, or kills the owning process, retrying up to a limit and
 * waiting after each attempt for the window to be destroyed or become unusable. A successful close
 * may raise Blocked for a dialog and logs a warning; if every attempt fails, it logs and may kill
 * the process. Rules can allow windows outright, allow them while the user is active, or give a
 * grace period first. UserIdle from the activity tracker triggers a recheck of all windows.
 */
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Text;
using System.Threading.Tasks;
using JsonRPC;
using Vanara.PInvoke;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Windows.WindowHandler
{
    public class WindowBlocker : WindowHandlerBase<WindowBlockRule>, IWindowBlocker
    {
        #region Fields

        private readonly IActivityTracker activityTracker;
        private readonly ILogger logger;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Casting -1 to the flags enum sets every trigger bit, and Interval is then cleared, so
        /// all triggers except Interval are enabled.
        /// </summary>
        public WindowBlocker(IWindows windows, ILogger logger, IActivityTracker activityTracker) : base(windows,
            (WindowHandlerTrigger)(-1) & ~WindowHandlerTrigger.Interval,
            recheckInterval: TimeSpan.FromMilliseconds(500))
        {
            this.logger = logger;
            this.activityTracker = activityTracker;
            this.activityTracker.UserIdle += UserActivityTracker_UserIdle;
        }

        /// <summary>
        /// Default number of close attempts, used when a rule sets zero.
        /// </summary>
        private uint maxNumberOfCloseTries = 3;

        public uint MaxNumberOfCloseTries
        {
            get => maxNumberOfCloseTries;
            set => maxNumberOfCloseTries = value;
        }

        /// <summary>
        /// Raised after a successful close when the rule allows the block dialog. It passes the
        /// title, the class and the window handle as a 64-bit number.
        /// </summary>
        public event WindowBlockedEventHandler Blocked;

        #endregion Constructors

        #region Protected Methods

        protected override async Task HandleAsync(IWindow window, WindowBlockRule rule)
        {
            if (rule.BlockConfig.WindowHandlingMode == WindowHandlingMode.Allow)
            {
                return;
            }

            //We cancel all window enforceing operation when user is still active
            if (rule.BlockConfig.WindowHandlingMode == WindowHandlingMode.AllowExceptWhenScreensaverIsRunning)
            {
                if (this.activityTracker.IsUserActive)
                {
                    return;
                }
            }

            // Hooked to Destroyed before the usability check, so a destruction during any later
            // wait completes the task. TrySetResult ignores repeated events.
            var windowClosedTcs = new TaskCompletionSource<bool>();
            var windowClosedTask = windowClosedTcs.Task;
            window.Destroyed += sender => windowClosedTcs.TrySetResult(true);

            if (!IsWindowUsable(window)) return;

            // Captured before any close attempt, so the report shows the values the window had
            // when it was matched.
            var windowTitle = window.Title;
            var windowClass = window.Class;
            var windowInfo = GetWindowInfo(window);
            var recheckTimeInMilliseconds = rule.RecheckTimeInMilliseconds;
            // A recheck time of zero or less falls back to one second between an attempt and its
            // check.
            var recheckTime = TimeSpan.FromMilliseconds(recheckTimeInMilliseconds > 0
                ? recheckTimeInMilliseconds
                : 1000);

            if (rule.BlockConfig.GracePeriodInSeconds > 0)
            {
                // If the window is destroyed within the grace period, or stops being usable, the
                // method returns without closing or reporting.
                if (await windowClosedTask.TimeoutAfter(TimeSpan.FromSeconds(rule.BlockConfig.GracePeriodInSeconds), false)
                    .ConfigureAwait(false)
                    || !IsWindowUsable(window))
                {
                    return;
                }
            }

            // A rule with MaxNumberOfCloseTries 0 uses the handler's value, 3 by default, so three
            // attempts are made, each followed by a wait of recheckTime.
            var numberOfTries = rule.MaxNumberOfCloseTries > 0
                ? rule.MaxNumberOfCloseTries
                : MaxNumberOfCloseTries;
            for (var tries = 0; tries < numberOfTries; tries++)
            {
                var blockType = rule.BlockConfig.WindowCloseMethod;
                var result = IntPtr.Zero;
                switch (blockType)
                {
                    case WindowCloseMethod.TerminateProcess:
                        KillWindowProcess(window, windowInfo);
                        break;

                    case WindowCloseMethod.WindowMessageClose:
                        // Waits at most 200 ms and aborts for a hung target. The result is not
                        // examined; success is judged only by the wait that follows.
                        User32.SendMessageTimeout(window.Hwnd, (uint)User32.WindowMessage.WM_CLOSE, IntPtr.Zero, IntPtr.Zero,
                            User32.SMTO.SMTO_BLOCK | User32.SMTO.SMTO_ABORTIFHUNG | User32.SMTO.SMTO_ERRORONEXIT, 200, ref result);
                        break;

                    case WindowCloseMethod.WindowMessageCommand:
                        User32.SendMessageTimeout(window.Hwnd,
                            (uint)User32.WindowMessage.WM_COMMAND, new IntPtr(rule.BlockConfig.CommandId),
                            IntPtr.Zero,
                            User32.SMTO.SMTO_BLOCK | User32.SMTO.SMTO_ABORTIFHUNG | User32.SMTO.SMTO_ERRORONEXIT, 200, ref result);
                        break;

                    default:
                        // An unknown close method throws and ends handling of this window.
                        throw new NotImplementedException();
                }

                // Success means the window was destroyed within recheckTime or stopped being
                // usable. Only then is the block reported, unless DoNotReport is set.
                if (await windowClosedTask.TimeoutAfter(recheckTime, false).ConfigureAwait(false) ||
                    !IsWindowUsable(window))
                {
                    if (!rule.BlockConfig.DoNotReport)
                    {
                        SendUserNotification(window, rule, windowInfo, windowTitle, windowClass, !rule.BlockConfig.DoNotShowBlockDialog);
                    }
                    return;
                }
            }

            // Reached only after every attempt left the window usable.
            // TerminateProcessWhenClosingFails adds a final kill, even when the close method was
            // already TerminateProcess.
            logger.Warn($"Unable to close forbidden window with rule: {rule}; Window info: {windowInfo}", null, LogType.Normal);
            if (rule.BlockConfig.TerminateProcessWhenClosingFails)
                KillWindowProcess(window, windowInfo);
        }

        /// <summary>
        /// Logs one warning whose format depends on the close method; the command variant also
        /// includes the command id.
        /// </summary>
        private void SendUserNotification(IWindow window, WindowBlockRule rule, string info, string windowTitle, string windowClass, bool showDialog)
        {
            if (showDialog)
            {
                this.Blocked?.Invoke(windowTitle, windowClass, window.Hwnd.DangerousGetHandle().ToInt64());
            }

            switch (rule.BlockConfig.WindowCloseMethod)
            {
                case WindowCloseMethod.TerminateProcess:
                    logger.Warn(string.Format(StringResolver.GetString(-1889649013), rule, info), null, LogType.Normal);
                    break;

                case WindowCloseMethod.WindowMessageCommand:
                    logger.Warn(string.Format(StringResolver.GetString(-1889648944), rule.BlockConfig.CommandId, rule, info), null, LogType.Normal);
                    break;

                default:
                    logger.Warn(string.Format(StringResolver.GetString(-1889648786), rule, info), null, LogType.Normal);
                    break;
            }
        }

        /// <summary>
        /// Kills the window's main process, skipping a null process. Any exception from reading or
        /// killing it is logged as an error instead of propagating.
        /// </summary>
        private void KillWindowProcess(IWindow window, string windowInfo)
        {
            try
            {
                var mainProcess = window.MainProcess;
                if (mainProcess == null) return;
                logger.Warn("Terminating process: " + windowInfo, null, LogType.Normal);
                mainProcess.Kill();
            }
            catch
            {
                logger.Error("Unable to kill process: " + windowInfo, null, LogType.Normal);
            }
        }

        /// <summary>
        /// Builds a description for logs that always starts with the handle in hex, e.g.
        /// HWND=0x1A2B. Module path, application name, title and class are added only when present,
        /// and the command line only for one resolved window class.
        /// </summary>
        private static string GetWindowInfo(IWindow window)
        {
            var windowInfo = new StringBuilder();

            var application = window.Application;
            var windowTitle = window.Title;
            var windowClass = window.Class;
            var windowModulePath = window.ModulePath;
            windowInfo.Append($"HWND=0x{window.Hwnd.DangerousGetHandle().ToInt64():X}");

            if (!string.IsNullOrEmpty(windowModulePath))
            {
                windowInfo.Append("; OWINFO.MODULE=" + windowModulePath + ";");
            }

            if (application != null)
            {
                windowInfo.Append("; Application: " + application.Name + ";");
            }

            if (!string.IsNullOrEmpty(windowTitle))
            {
                windowInfo.Append("; OWINFO.TITLE=" + windowTitle + ";");
            }

            if (!string.IsNullOrEmpty(windowClass))
            {
                windowInfo.Append("; OWINFO.CLASS=" + windowClass + ";");
            }
            if (windowClass == StringResolver.GetString(-1889649565))
            {
                var commandLine = window.CommandLine;
                if (!string.IsNullOrEmpty(commandLine))
                {
                    windowInfo.Append("; OWINFO.CMDLINE=" + commandLine + ";");
                }
            }

            return windowInfo.ToString();
        }

        /// <summary>
        /// Rechecks all windows on idle, so AllowExceptWhenScreensaverIsRunning rules skipped while
        /// the user was active are enforced.
        /// </summary>
        private void UserActivityTracker_UserIdle(int secondsPassed)
        {
            AsyncCheckAllWindows();
        }

        #endregion Protected Methods
    }
}
