namespace Dralevio.Longinus.Client.Net
{
    using System.Collections.Generic;
    using JetBrains.Annotations;

    /// <summary>
    /// Interface of job manager.
    /// </summary>
    public interface IClientJobManager
    {
        /// <summary>
        /// Gets all jobs.
        /// </summary>
        [NotNull] 
        IEnumerable<IClientJob> GetJobs();

        /// <summary>
        /// Gets the jobs based on the supplied job name.
        /// </summary>
        /// <param name="as_JobName">Name of the job.</param>
        [NotNull] 
        IClientJob[] GetJobs([NotNull] string as_JobName);

        /// <summary>
        /// Loads the jobs.
        /// </summary>
        void LoadJobs();

        /// <summary>
        /// Saves the jobs.
        /// </summary>
        void SaveJobs();

        /// <summary>
        /// Tries the add job if (and only if) the job idx of the given job has not already been used
        /// by this instance.
        /// </summary>
        /// <param name="ak_Job">Job to try to add</param>
        /// <returns><c>true</c> if job has been added, <c>false</c> if job idx is already in use.</returns>
        bool TryAddJob([NotNull] IClientJob ak_Job);

        /// <summary>
        /// Tries the get a job (if any) with the given job idx.
        /// </summary>
        /// <param name="as_JobIdx">Job idx</param>
        /// <param name="ak_Job">Gets the found job or <c>null</c>.</param>
        /// <returns><c>true</c> if (and only if) a job with the given job idx is known.</returns>
        bool TryGetJob([NotNull] string as_JobIdx, [CanBeNull] out IClientJob ak_Job);

        /// <summary>
        /// Tries the remove the given job from the internal data store.
        /// </summary>
        /// <param name="ak_Job">Job to remove</param>
        /// <returns><c>true</c> if (and only if) the job has been removed.</returns>
        bool TryRemoveJob([NotNull] IClientJob ak_Job);

        /// <summary>
        /// Tries the remove the job with the given job idx from the internal data store.
        /// </summary>
        /// <param name="as_JobIdx">Idx of this job to remove.</param>
        /// <returns><c>true</c> if (and only if) a job with the given job idx exists.</returns>
        bool TryRemoveJob([NotNull] string as_JobIdx);
    }
}
