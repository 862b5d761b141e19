/*
 * Inverts the result of a single sub-action. It can be built directly from an initialized action,
 * or from a configuration through Initialize(IActionConfiguration, IWatchdog). That overload
 * creates the first configured sub-action through the watchdog, initializes it recursively and
 * then wraps it. The plain dictionary overload always throws.
 */
using Microsoft;

using System;
using System.Collections.Generic;
using System.Linq;


namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_NotAction : k_ActionBase
    {
        #region Construction

        public k_NotAction()
        {
        }

        public k_NotAction(IAction ak_Action )
        {
            Initialize( ak_Action );
        }

        #endregion // Construction

        #region Initialization

        /// <summary>
        /// The argument must already be initialized; an uninitialized action throws before
        /// SubActions is replaced.
        /// </summary>
        public void Initialize( IAction ak_Action )
        {
            //
            // Check arguments
            Microsoft.Requires.NotNull( ak_Action, "ak_Action" );
            if ( !ak_Action.IsInitialized )
            {
                throw new ArgumentException( "Action1 is not initialized.", "ak_Action" );
            }
            
            //
            // Setup sub actions
            SubActions = new List<IAction>( 1 );
            SubActions.Add( ak_Action );
            
            //
            // Set initialization status to done
            IsInitialized = true;
        }

        #endregion // Initialization

        #region Overrides from class k_ActionBase

        public override bool Execute()
        {
            bool lb_Result = true;
            if ( SubActions != null )
            {
                foreach ( IAction lk_SubAction in SubActions )
                {
                    // With one sub-action the result is its negation; with SubActions null the
                    // result is true.
                    lb_Result &= !lk_SubAction.Execute();
                }
            }
            return lb_Result;
        }

        /// <summary>
        /// This method is not supported, because you cannot initialize the <see cref="k_NotAction"/>
        /// with a dictionary.
        /// </summary>
        /// <param name="ak_Arguments"></param>
        /// <exception cref="NotSupportedException">
        /// The not action cannot be configured using the arguments dictionary.
        /// </exception>
        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            throw new NotSupportedException("Initialization of the NotAction using a dictionary is not supported.");
        }

        public override void Initialize(IActionConfiguration actionConfiguration, IWatchdog watchdog)
        {
            Microsoft.Requires.NotNull(actionConfiguration, "actionConfiguration");

            // Without sub-action configuration or a watchdog, only the base dictionary
            // initialization runs; the base. call avoids this class's throwing override.
            if (actionConfiguration.SubActions != null && watchdog != null)
            {
                // Only the first configured sub-action is used; an empty list makes First throw
                // InvalidOperationException.
                var subActionConfiguration = actionConfiguration.SubActions.First();
                var action = watchdog.CreateAction(subActionConfiguration.ActionId);
                // The sub-action must be initialized before wrapping, because Initialize(IAction)
                // rejects uninitialized actions.
                action.Initialize(subActionConfiguration, watchdog);
                this.Initialize(action);
            }
            else
            {
                base.Initialize(actionConfiguration.Arguments);
            }
        }

        #endregion // Overrides from class k_ActionBase
    } // class k_NotAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
