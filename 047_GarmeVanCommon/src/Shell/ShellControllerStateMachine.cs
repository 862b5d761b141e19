/*
 * Moves a shell controller between three settled states (none, Explorer, custom) on top of an
 * async state machine. The public start, remove and restart methods all call SwitchState with a
 * target state and an optional callback. The OnSwitchState override does the work: it sets a
 * transitional state, awaits the matching controller call, and then, in a finally block, reads the
 * real state back from the controller. Log entries raised by the controller are forwarded through
 * this class's LogGenerated event, so one subscription receives both.
 */
namespace GarmeVan.Common.Shell
{
    using Common.Shell.CustomShell;
    using Contracts.Logger;
    using System;
    using System.Threading.Tasks;
    using Vanara.PInvoke;

    #region Usings


    #endregion


    #region Class ShellControllerStateMachine
    /// <summary>
    ///     Defines the <see cref="ShellControllerStateMachine" />
    /// </summary>
    public class ShellControllerStateMachine : AsyncStateMachine<ShellStates>, IShellControllerStateMachine, ILogGenerator
    {
        #region Fields

        /// <summary>
        ///     Defines the shellController
        /// </summary>
        private readonly ShellController shellController;

        /// <summary>
        ///     Defines the logGenerated
        /// </summary>
        private LogGeneratedEventHandler logGenerated;


        #endregion


        #region Constructors
        /// <summary>
        ///     Initializes a new instance of the <see cref="ShellControllerStateMachine" /> class.
        /// </summary>
        /// <param name="customShellCreator">The customShellCreator<see cref="Func{ICustomShellWindow}" /></param>
        public ShellControllerStateMachine(Func<ICustomShellWindow> customShellCreator) : base(ShellStates.None)
        {
            // The controller is created and owned here, and its log events are relayed through
            // Log. Log reads the handler field at call time, so subscribers who attach to this
            // class later still receive the controller's entries.
            this.shellController = new ShellController(customShellCreator);
            this.shellController.LogGenerated += (entry) => Log(entry);

            // The starting state comes from what the controller reports, not from the None given
            // to the base. A machine built while a shell is already running therefore starts in
            // that shell's state.
            UpdateStateFromShell();
        }

        #endregion


        #region Properties

        /// <summary>
        ///     Gets the ShellWindowHandle
        /// </summary>
        public HWND ShellWindowHandle => this.shellController.ShellWindowHandle;

        /// <summary>
        ///     Gets the CustomShellWindow
        /// </summary>
        public ICustomShellWindow CustomShellWindow => this.shellController.CustomShellWindow;

        #endregion


        #region Functions

        /// <summary>
        ///     The UpdateStateFromShell
        /// </summary>
        private void UpdateStateFromShell()
        {
            // The custom shell is checked first, so if the controller reports both shells,
            // CustomShell wins. Every other situation maps to None, which also clears any
            // transitional state left by OnSwitchState.
            if (shellController.IsCustomShell)
            {
                State = ShellStates.CustomShell;
                return;
            }
            if (shellController.IsExplorerShell)
            {
                State = ShellStates.ExplorerShell;
                return;
            }

            State = ShellStates.None;
        }

        /// <summary>
        ///     The OnSwitchState
        /// </summary>
        /// <param name="to">The to<see cref="ShellStates" /></param>
        /// <param name="data">The data<see cref="object" /></param>
        /// <returns>The <see cref="Task" /></returns>
        protected override async Task OnSwitchState(ShellStates to, object data)
        {
            bool stateIsAlreadyReached = false;
            try
            {
                // A target equal to the current state only skips the debug entry. The switch below
                // still runs, so the controller's start or exit call is made again.
                if (to == State)
                {
                    stateIsAlreadyReached = true;
                }
                else
                {
                    Log(LogEntry.Debug($"{nameof(OnSwitchState)}: change to state {to}", nameof(ShellControllerStateMachine)));
                }
                switch (to)
                {
                    case ShellStates.ExplorerShell:
                        {
                            // Readers of State see the transitional value while the await is
                            // pending. With ConfigureAwait(false), the rest of the method may
                            // continue on a different thread.
                            State = ShellStates.StartingExplorer;
                            await shellController.StartExplorerShell().ConfigureAwait(false);
                        }
                        break;

                    case ShellStates.CustomShell:
                        {
                            State = ShellStates.StartingCustom;
                            await shellController.StartCustomShell().ConfigureAwait(false);
                        }
                        break;

                    case ShellStates.None:
                        {
                            State = ShellStates.Stopping;
                            await shellController.ExitShell().ConfigureAwait(false);
                        }
                        break;
                }
            }
            finally
            {
                // This runs even when the controller call throws, so State never stays at
                // StartingExplorer, StartingCustom or Stopping; the exception still propagates
                // afterwards. The callback passed as data sits after this block, so it runs only
                // after a switch that did not throw. Data that is not an Action is ignored.
                UpdateStateFromShell();
                this.Log(LogEntry.Verbose($"{nameof(OnSwitchState)} finished to state: {State}", nameof(ShellControllerStateMachine)));
            }

            (data as Action)?.Invoke();
        }

        /// <summary>
        ///     The StartExplorerShell
        /// </summary>
        /// <param name="actionWhenStateIsReached">The actionWhenStateIsReached<see cref="Action" /></param>
        /// <returns>The <see cref="Task" /></returns>
        public Task StartExplorerShell(Action actionWhenStateIsReached = null)
        {
            // The caller's action travels as the state machine's data object. OnSwitchState
            // invokes it after the final state has been read back.
            return SwitchState(ShellStates.ExplorerShell, actionWhenStateIsReached);
        }

        /// <summary>
        ///     The StartCustomShell
        /// </summary>
        /// <param name="actionWhenStateIsReached">The actionWhenStateIsReached<see cref="Action" /></param>
        /// <returns>The <see cref="Task" /></returns>
        public Task StartCustomShell(Action actionWhenStateIsReached = null)
        {
            return SwitchState(ShellStates.CustomShell, actionWhenStateIsReached);
        }

        /// <summary>
        ///     The RemoveShell
        /// </summary>
        /// <param name="actionWhenStateIsReached">The actionWhenStateIsReached<see cref="Action" /></param>
        /// <returns>The <see cref="Task" /></returns>
        public Task RemoveShell(Action actionWhenStateIsReached = null)
        {
            // None makes OnSwitchState exit the current shell, with Stopping as the transitional
            // state.
            return SwitchState(ShellStates.None, actionWhenStateIsReached);
        }

        /// <summary>
        ///     The RestartExplorerShell
        /// </summary>
        /// <param name="actionWhenStateIsReached">The actionWhenStateIsReached<see cref="Action" /></param>
        /// <returns>The <see cref="Task" /></returns>
        public async Task RestartExplorerShell(Action actionWhenStateIsReached = null)
        {
            // These are two separate switches. The removal gets no callback, and only the Explorer
            // start receives the caller's action. If the removal throws, Explorer is not started.
            await RemoveShell().ConfigureAwait(false);
            await StartExplorerShell(actionWhenStateIsReached).ConfigureAwait(false);
        }

        /// <summary>
        ///     Defines the <see cref="LogGenerated" />
        /// </summary>
        public event LogGeneratedEventHandler LogGenerated
        {
            // Subscribes without a lock. The combined delegate is published only if the field
            // still holds the list it was built from; otherwise the loop retries with the newer
            // value, so concurrent adds are not lost.
            add
            {
                LogGeneratedEventHandler previous;
                LogGeneratedEventHandler current = logGenerated;
                do
                {
                    previous = current;
                    LogGeneratedEventHandler between = (LogGeneratedEventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref logGenerated, between, previous);
                }
                while (current != previous);
            }

            // Uses the same retry loop with Delegate.Remove. Removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                LogGeneratedEventHandler previous;
                LogGeneratedEventHandler current = logGenerated;
                do
                {
                    previous = current;
                    LogGeneratedEventHandler between = (LogGeneratedEventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref logGenerated, between, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        ///     The Log
        /// </summary>
        /// <param name="logEntry">The logEntry<see cref="LogEntry" /></param>
        protected void Log(LogEntry logEntry)
        {
            // The field is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            var handler = this.logGenerated;
            if (handler == null)
            {
                return;
            }

            handler(logEntry);
        }

        #endregion
    }
    #endregion
}
