/*
 * Exception for a failed send that records the target's name along with the message and an
 * optional inner exception.
 */
namespace Dralevio.Framework.Net.DataSources
{
    using System;

    public class SendingFailedException : DataSourceException
    {
        public SendingFailedException(string targetName, string message) : base(message)
        {
            this.TargetName = targetName;
        }

        public SendingFailedException(string targetName, string message, Exception inner) : base(message, inner)
        {
            this.TargetName = targetName;
        }

        public string TargetName { get; }
    }
}
