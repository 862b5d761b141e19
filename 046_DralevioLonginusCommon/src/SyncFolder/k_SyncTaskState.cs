/*
 * Serializable sync progress record: stage, combined progress, error code and text, and two UTC
 * timestamps, held as public fields. The copy constructor copies all six fields. HasError and
 * IsSynchronized derive from LastError and Stage and are not data members, so they are recomputed
 * from the fields after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.SyncFolder
{
    /// <summary>
    /// Describe the sync task state. This is the main feedback the caller gets when monitoring the sync progress.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SyncTaskState")]
    public class k_SyncTaskState
    {
        #region Constructor

        public k_SyncTaskState()
        {
        }

        /// <summary>
        /// Field-by-field copy. A field added to the class must also be added here, or copies will
        /// lose it.
        /// </summary>
        public k_SyncTaskState(k_SyncTaskState ak_State)
        {
            if (null == ak_State)
                throw new ArgumentNullException("ak_State");
            CreationTimeUtc = ak_State.CreationTimeUtc;
            Stage = ak_State.Stage;
            CombinedProgress = ak_State.CombinedProgress;
            LastError = ak_State.LastError;
            LastErrorText = ak_State.LastErrorText;
            LastStepChangeTimeUtc = ak_State.LastStepChangeTimeUtc;
        }

        #endregion Constructor

        #region Data

        [DataMember]
        public DateTime  CreationTimeUtc;
        [DataMember]
        public e_SyncTaskStage Stage;
        [DataMember]
        public ushort CombinedProgress;
        [DataMember]
        public DateTime LastStepChangeTimeUtc;
        [DataMember]
        public string LastErrorText;
        [DataMember]
        public e_SyncErrors LastError;

        #endregion Data

        #region Calculated Properties

        /// <summary>
        /// True for any LastError other than None, regardless of Stage. A task can therefore be
        /// synchronized and report an error at the same time.
        /// </summary>
        public bool HasError
        {
            get
            {
                return e_SyncErrors.None!=LastError;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return Stage == e_SyncTaskStage.Synchronized;
            }
        }

        #endregion Calculated Properties
    }
}
