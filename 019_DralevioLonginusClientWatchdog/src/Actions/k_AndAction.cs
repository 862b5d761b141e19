/*
 * Combines two already-initialized actions so that Execute returns true only if both return true.
 * The pair is set through the two-action constructor or Initialize(IAction, IAction); the
 * dictionary overload always throws, because the sub-actions cannot be described by plain
 * arguments.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_AndAction : k_ActionBase
    {
        #region Construction
        
        public k_AndAction()
        {
        }
        
        /// <summary>
        /// Validates and stores the pair at once, so the instance is ready for use after
        /// construction.
        /// </summary>
        public k_AndAction( IAction ak_Action1, IAction ak_Action2 )
        {
            Initialize( ak_Action1, ak_Action2 );
        }
        
        #endregion // Construction

        #region Initialization
        
        /// <summary>
        /// All four checks run before any state changes, so a rejected call leaves the earlier
        /// sub-actions and IsInitialized untouched.
        /// </summary>
        public void Initialize( IAction ak_Action1, IAction ak_Action2 )
        {
            //
            // Check arguments
            if ( ak_Action1 == null )
            {
                throw new ArgumentNullException( "ak_Action1" );
            }
            if ( !ak_Action1.IsInitialized )
            {
                throw new ArgumentException( "Action1 is not initialized.", "ak_Action1" );
            }
            if ( ak_Action2 == null )
            {
                throw new ArgumentNullException( "ak_Action2" );
            }
            if ( !ak_Action2.IsInitialized )
            {
                throw new ArgumentException( "Action2 is not initialized.", "ak_Action2" );
            }

            //
            // Setup sub actions
            List<IAction> lk_SubActions = new List<IAction>( 2 );
            lk_SubActions.Add( ak_Action1 );
            lk_SubActions.Add( ak_Action2 );
            // The list is built completely before it is assigned, so SubActions is never seen
            // holding only one action.
            SubActions = lk_SubActions;

            //
            // Set initialization status to done
            IsInitialized = true;
        }

        #endregion // Initialization

        #region Overrides from class k_ActionBase

        /// <summary>
        /// With no sub-actions set, the starting value true is returned unchanged.
        /// </summary>
        public override bool Execute()
        {
            bool lb_Result = true;
            if ( SubActions != null )
            {
                foreach ( IAction lk_SubAction in SubActions )
                {
                    // &= does not short-circuit, so the second action still runs after the first
                    // returns false and its side effects always happen.
                    lb_Result &= lk_SubAction.Execute();
                }
            }
            return lb_Result;
        }
        
        #endregion // Overrides from class k_ActionBase

        /// <summary>
        /// This method is not supported, because you cannot initialize the <see cref="k_AndAction"/>
        /// with a dictionary.
        /// </summary>
        /// <param name="ak_Arguments"></param>
        /// <exception cref="NotSupportedException">
        /// Binary actions cannot be configured using the arguments dictionary.
        /// </exception>
        public override void Initialize( IDictionary<string, string> ak_Arguments )
        {
            throw new NotSupportedException( "Initialization of the AndAction using a dictionary is not supported." );
        }
    } // class k_AndAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
