namespace Dralevio.Longinus.Client.Net
{
    using System;
    using JetBrains.Annotations;

    public interface ISuspendNextJob
    {
        /// <summary>
        /// Suspends the next job.
        /// </summary>
        /// <param name="suspendInterval">The suspend interval.</param>
        void Suspend(TimeSpan suspendInterval);
    }

    public class NonFunctionalSuspender: ISuspendNextJob
    {
        /// <summary>
        /// Provides default functionality, as there is no reason to replace this with a more specific implementation
        /// by now (on Windows-based systems).
        /// </summary>
        [NotNull]
        public static ISuspendNextJob Default = new NonFunctionalSuspender();

        public void Suspend(TimeSpan suspendInterval)
        {
        }
    }
}
