namespace Dralevio.Longinus.Client.Net
{
    using System;
    using JetBrains.Annotations;
    using Dralevio.Longinus.Common;

    public interface IPersistentClientJob : IClientJob
    {
        /// <summary>
        /// all deserialization is done - we have attached all events and commanding possibilities -> bind me anywhere!
        /// </summary>
        /// <param name="ae_OldState">State of the ae old.</param>
        /// <param name="auc_OldProgress">The auc old progress.</param>
        void AfterLoad(e_JobExecutionState ae_OldState, ushort auc_OldProgress);

        /// <summary>
        /// Gets a value indicating whether this [started after load].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [started after load]; otherwise, <c>false</c>.
        /// </value>
        bool IsStartedAfterLoad { get; }

        /// <summary>
        /// Occurs when [save state event].
        /// </summary>
        [CanBeNull]
        event EventHandler SaveStateEvent;
    }
}
