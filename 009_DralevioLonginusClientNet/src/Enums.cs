namespace Dralevio.Longinus.Client.Net
{
    /// <summary>Indictor, what registration happens on the local machine.</summary>
    public enum e_RegistrationChange
    {
        /// <summary>Registration on server is done.</summary>
        Registered = 0,

        /// <summary>The registration has been changed.</summary>
        RegistrationChanged = 1,

        RegistrationTimedOut = 2,

        RegistrationFailed = 3,

        RegistrationRemoved = 4
    }

    /// <summary>Command to control a job.</summary>
    public enum e_JobCommands
    {
        /// <summary>Start job.</summary>
        Run = 1,

        /// <summary>Pause job.</summary>
        Pause = 2,

        /// <summary>Abort job.</summary>
        Abort = 3,

        /// <summary>Handle job.</summary>
        Handle = 4
    }
}
