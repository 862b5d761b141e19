using System;


namespace GarmeVan.Modules.Contracts.Printers
{
    [Flags]
    public enum PrintQueueStatus
    {
        None = 0,
        Paused = 0x00000001,                        // Paused. The print queue is not printing documents.
        Error = 0x00000002,                         // An error is associated with the printer. Additional information may be associated with later status flags.
        PendingDeletion = 0x00000004,               // The printer is being deleted.
        PaperJam = 0x00000008,                      // The printer is jammed.
        PaperOut = 0x00000010,                      // The printer is out of paper.
        ManualFeed = 0x00000020,                    // The printer may be set to accept pages until paper is loaded before printing.
        PaperProblem = 0x00000040,                  // The printer clips pages when cutting pages.
        Offline = 0x00000080,                       // The printer is offline.
        IOActive = 0x00000100,                      // The printer is communicating with the computer.
        Busy = 0x00000200,                          // The printer is busy processing a task.
        Printing = 0x00000400,                      // The printer is printing.
        OutputBinFull = 0x00000800,                 // The output bin is full.
        NotAvailable = 0x00001000,                  // The printer cannot print at the moment.
        Waiting = 0x00002000,                       // The printer is waiting to print.
        Processing = 0x00004000,                    // The printer is processing a print job.
        Initializing = 0x00008000,                  // The printer is initializing.
        WarmingUp = 0x00010000,                     // The printer is warming up.
        TonerLow = 0x00020000,                      // The printer is low on toner.
        NoToner = 0x00040000,                       // The printer is out of toner.
        PagePunt = 0x00080000,                      // The printer cannot print the current page.
        UserIntervention = 0x00100000,              // The printer needs the user to correct an error.
        OutOfMemory = 0x00200000,                   // The printer ran out of memory.
        DoorOpen = 0x00400000,                      // The printer door is open.
        ServerUnknown = 0x00800000,                 // The printer is in an unknown state by the server.
        PowerSave = 0x01000000,                     // In a power save mode.
    }
}
