namespace Dralevio.Longinus.Client.Net
{
    using JetBrains.Annotations;

    public static class ClientJobExt
    {
        /// <summary>
        ///     Gets a value indicating whether this job is a user-intiatied job or an internal background job.
        /// </summary>
        /// <param name="job">The job to check.</param>
        /// <returns><c>true</c> if the job carries a job idx.</returns>
        /// <remarks>
        ///     Only user-initiated jobs are identified by an internal server-generated unique idx.
        /// </remarks>
        public static bool IsUserJob([NotNull] this IClientJob job) => !string.IsNullOrEmpty(job.JobIdx);
    }
}
