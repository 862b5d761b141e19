namespace Dralevio.Longinus.Client.Net
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using JetBrains.Annotations;
    using Dralevio.Longinus.Common;

    /// <summary>
    /// Interface of client-local execution jobs.
    /// </summary>
    public interface IClientJob
    {
        event EventHandler StateChangedEvent;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        string ErrorMessage { get; }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        int ErrorCode { get; }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        ushort Progress { get; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        e_JobResult Result { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        e_JobExecutionState State { get; }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <value>
        /// The arguments.
        /// </value>
        [NotNull]
        IDictionary<string, string> Arguments { get; set; }

        /// <summary>
        /// Gets a value indicating whether screen maintenance state is requested, independent of the usual
        /// screen desktop state machine.
        /// </summary>
        bool IsMaintenanceScreenRequired { get; }

        /// <summary>
        /// Gets the connection to return job result.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        [CanBeNull]
        IClientCommandSender Connection { get; set; }

        /// <summary>
        /// Gets the job identifier.
        /// </summary>
        /// <value>
        /// The job identifier.
        /// </value>
        string JobIdx { get; set; }

        /// <summary>
        /// Commands the asynchronous.
        /// </summary>
        /// <param name="suspender">The suspender.</param>
        /// <param name="ae_Command">The ae command.</param>
        /// <returns><c>true</c> success.</returns>
        Task<bool> Command(ISuspendNextJob suspender, e_JobCommands ae_Command);

        /// <summary>
        /// Gets the sender address.
        /// </summary>
        /// <value>
        /// The sender address.
        /// </value>
        string SenderAddress { get; set; }
    }
}
