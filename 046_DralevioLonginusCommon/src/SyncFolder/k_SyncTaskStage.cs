/*
 * Declares the sync task stage enum (implicit values 0 to 5) and the state enum (0 to 3). Both
 * carry data-contract names and [Serializable].
 */
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.SyncFolder
{
    [DataContract(Name = "SyncTaskStage")]
    [Serializable]
    public enum e_SyncTaskStage
    {
        /// <summary>
        /// With [EnumMember], the data-contract serializer writes member names, so renaming a
        /// member changes the serialized value.
        /// </summary>
        [EnumMember]
        PrepareTarget = 0,
        [EnumMember]
        AddToTorrent,
        [EnumMember]
        Downloading,
        [EnumMember]
        WaitForAppointment,
        [EnumMember]
        Synchronizing,
        [EnumMember]
        Synchronized,
    }

    [DataContract(Name = "SyncTaskState")]
    [Serializable]
    public enum e_SyncTaskState
    {
        [EnumMember]
        Running = 0,
        [EnumMember]
        Stopped,
        [EnumMember]
        Paused,
        [EnumMember]
        Preparing
    }
}
