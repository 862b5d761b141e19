using System;

namespace GarmeVan.Modules.Contracts.Printers
{
    // Describes the print job status.
    [Flags]
    public enum PrintJobStatus
    {
        None = 0,
        Paused = 0x00000001,                                // The print job is paused.
        Error = 0x00000002,                                 // An error is associated with the print job.
        Deleting = 0x00000004,                              // Removing the print job.
        Spooling = 0x00000008,                              // Spooling the print job.
        Printing = 0x00000010,                              // Printing the print job.
        Offline = 0x00000020,                               // The printer is offline.
        PaperOut = 0x00000040,                              // The printer is out of paper.
        Printed = 0x00000080,                               // The print job is finished.
        Deleted = 0x00000100,                               // The print job is deleted.
        BlockedDeviceQueue = 0x00000200,                    // The printer queue is blocked.
        UserIntervention = 0x00000400,                      // The printer has an error that requires the user to fix.
        Restart = 0x00000800,                               // The print job was deleted and is being restarted.
        Complete = 0x00001000,                              // The print job is completely printed. It is only available for print jobs sent to remote printers, so it will probably never happen with the System.Printing classes.
        Retained = 0x00002000,                              // The print job is retained in the print queue after printing and may be resubmitted.
        RenderingLocally = 0x00004000,                      // After the print job is spooled, the job will be printed while it continues to render on the client.
        Spooled = 0x00008000,                               // The print job has been spooled.
        Confirmed = 0x00010000, // Print confirmed
    }
}
