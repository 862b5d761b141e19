/*
 * Maps each sending outcome to a fixed TimeSpan chosen at construction: success, general failure,
 * data-source processing failure, and server errors split by response status. Apart from the
 * ServerException status, the exception arguments are not inspected.
 */
namespace Dralevio.Framework.Net.DataSources
{
    using System;

    using Messaging;

    public class SendingPolicy : ISendingPolicy
    {
        private readonly TimeSpan onDataProcessingFailed;
        private readonly TimeSpan onFailure;
        private readonly TimeSpan onSuccess;
        private readonly TimeSpan onTargetNotFound;
        private readonly TimeSpan onTargetBusy;

        public SendingPolicy(
            TimeSpan onSuccess,
            TimeSpan onFailure,
            TimeSpan onDataProcessingFailed,
            TimeSpan onTargetNotFound,
            TimeSpan onTargetBusy)
        {
            this.onSuccess = onSuccess;
            this.onFailure = onFailure;
            this.onDataProcessingFailed = onDataProcessingFailed;
            this.onTargetNotFound = onTargetNotFound;
            this.onTargetBusy = onTargetBusy;
        }
        public TimeSpan DataSourceProcessingFailed(Exception ex)
        {
            return this.onDataProcessingFailed;
        }

        public TimeSpan SendingFailed(Exception ex)
        {
            return this.onFailure;
        }

        public TimeSpan SendingSucceed()
        {
            return this.onSuccess;
        }

        public TimeSpan OnServerError(ServerException ex, string target)
        {
            // Busy and NotFound get their own intervals; any other server status falls back to the
            // general failure interval, the same one a send failure returns.
            if (ex.Status == MessageResponseStatus.Busy)
            {
                return this.onTargetBusy;
            }

            if (ex.Status == MessageResponseStatus.NotFound)
            {
                return this.onTargetNotFound;
            }

            return this.onFailure;
        }
    }
}
