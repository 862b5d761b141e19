/*
 * Drives a maintenance screen from job-sequence events. JobSequenceDetected switches it on and
 * stamps the time of the last run. Periodic calls to UpdateStopConditionsOrDeactivate switch it
 * off once no sequence has run for the off delay. JobSequenceFailed switches it off at once and
 * blocks the delayed check. The two flags are shared state: _isNotStopped marks a screen switched
 * on by a detected sequence, and _isFailed suppresses automatic handling until a detection,
 * Activate or Deactivate clears it.
 */
using System;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    public class MaintenanceScreenJobController : IMaintenanceScreenJobController
    {
        private ILogger _log;
        private readonly IMaintenanceScreenManager _maintenanceScreenManager;
        /// <summary>
        /// Set by JobSequenceFailed; while it is true, UpdateStopConditionsOrDeactivate returns
        /// without doing anything.
        /// </summary>
        private bool _isFailed;
        /// <summary>
        /// True only between an automatic activation in JobSequenceDetected and the matching
        /// automatic deactivation; the explicit Activate and Deactivate methods leave it as it is.
        /// </summary>
        private bool _isNotStopped;

        private DateTime _lastRunningTime;
        /// <summary>
        /// Two minutes when the shorter constructor is used.
        /// </summary>
        private TimeSpan _offDelay;

        public MaintenanceScreenJobController( IMaintenanceScreenManager maintenanceScreenManager, ILogger log )
                : this( maintenanceScreenManager, log, TimeSpan.FromMinutes( 2 ) )
        {
        }

        public MaintenanceScreenJobController( IMaintenanceScreenManager maintenanceScreenManager, ILogger log, TimeSpan offDelay )
        {
            Requires.NotNull( maintenanceScreenManager, "maintenanceScreenManager" );

            _log = log;
            _maintenanceScreenManager = maintenanceScreenManager;
            _offDelay = offDelay;
        }

        public void Activate()
        {
            ResetFailure();
            _maintenanceScreenManager.Activate();

            _log.Info( "Activate" );
        }

        public void Deactivate()
        {
            ResetFailure();
            _maintenanceScreenManager.Deactivate();

            _log.Info( "Deactivate" );
        }

        public void UpdateStopConditionsOrDeactivate( bool runningJobSequenceFound, bool ignoreTimeDelaying )
        {
            _log.Trace( "runningJobSequenceFound: {0}, isFailed: {1}, not stopped: {2}", runningJobSequenceFound, _isFailed, _isNotStopped );

            if ( _isFailed )
            {
                return;
            }

            if ( !_isNotStopped )
            {
                return;
            }

            if ( runningJobSequenceFound )
            {
                UpdateLastRunningTime();
            }
            else if ( ignoreTimeDelaying || _lastRunningTime + _offDelay < DateTime.UtcNow )
            {
                // Reached when no sequence is running and either the caller skips the delay or the
                // delay has passed. With the default two minutes and a last run at 10:00:00, a
                // call at 10:01:30 keeps the screen on and one at 10:02:01 switches it off.
                _isNotStopped = false;
                _maintenanceScreenManager.Deactivate();
                _log.Info( "Deactivate because delayed timeout reached" );
            }
        }

        public void JobSequenceDetected()
        {
            _log.Trace( "not stopped: {0}", _isNotStopped );

            _isFailed = false;

            if ( !_isNotStopped )
            {
                _isNotStopped = true;
                _maintenanceScreenManager.Activate();
                _log.Info( "Activate because job sequence detected" );
            }

            // Stamped on every detection, not just the first, so each detected sequence restarts
            // the off delay.
            UpdateLastRunningTime();
        }

        public void JobSequenceFailed()
        {
            _isFailed = true;
            _isNotStopped = false;
            _maintenanceScreenManager.Deactivate();
            _log.Info( "Deactivate because job sequence failure detected" );
        }

        private void ResetFailure()
        {
            _isFailed = false;
        }

        private void UpdateLastRunningTime()
        {
            _lastRunningTime = DateTime.UtcNow;
        }
    }
}
