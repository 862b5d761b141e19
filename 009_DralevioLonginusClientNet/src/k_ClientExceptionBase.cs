namespace Dralevio.Longinus.Client.Net
{
    using System;

    using JetBrains.Annotations;

    public class k_ClientExceptionBase : SystemException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Message to attach.</param>
        public k_ClientExceptionBase([NotNull] string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Message to attach.</param>
        /// <param name="innerException">Inner exception to attach.</param>
        public k_ClientExceptionBase([NotNull] string message, [NotNull] Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
