using System;
using System.Threading;
using JsonRPC;

namespace GarmeVan.Common.Progress
{
	[RPC("garmeVan.progressHandler")]
	public interface IProgressHandler : IRPCLifeTimeAwareInstance
    {
		/// <summary>
		/// Used to report some kind of progress.
		/// </summary>
		[RPC]
		event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// The total amount of entries which must be reported.
        /// To report progress, use <code>ReportProgress</code>.
        /// </summary>
        [RPC]
        int Total { get; }

		/// <summary>
		/// Holds the already reported work.
		/// To report progress, use <code>ReportProgress</code>
		/// </summary>
		[RPC]
        int Current { get; }


        /// <summary>
        /// Reports progress by using the <code>progressChanged</code> callback.
        /// </summary>
        /// <param name="current">The current amount of work which is already done.</param>
        /// <param name="total">The total amount of work to proceed.</param>
        /// <param name="extraInformation">Additional information which should be passed to the progress handler.</param>
        [RPC]
        void ReportProgress(int current, int total, object extraInformation = null);

		/// <summary>
		/// Used to receive a signal if our progress should be cancelled by the client.
		/// This can be useful to cancel operations by the client.
		/// </summary>
		[RPC]
		event ShouldCancelEventHandler ShouldCancel;

		/// <summary>
		/// Request an cancellation of the current proceed progress.
		/// </summary>
		[RPC]
		void Cancel();

		/// <summary>
		/// Μeta : SHOULD cancelation being executed ?
		/// </summary>
		[RPC]
		bool	MustCancel	{	get;	}

		CancellationToken CancellationToken{	get;	}
	}
}
