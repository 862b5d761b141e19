namespace Dralevio.Longinus.Client.Net.WebSockets
{
    public interface IMaintenanceScreenJobController
    {
        void Activate();

        void Deactivate();

        void UpdateStopConditionsOrDeactivate( bool runningJobSequenceFound, bool ignoreTimeDelaying );

        void JobSequenceDetected();

        void JobSequenceFailed();
    }
}
