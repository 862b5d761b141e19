namespace Dralevio.Longinus.Client.Net
{
    using JetBrains.Annotations;

    /// <summary>
    /// Interface of creator to produce <see cref="IClientJob" /> instances..
    /// </summary>
    public interface IClientJobCreator
    {
        /// <summary>Get the jobs supported by this creator.</summary>
        [NotNull] string[] SupportedJobs { get; }

        /// <summary>
        /// Creates the job with the supplied name.
        /// </summary>
        /// <param name="as_Name">Name of the job.</param>
        /// <returns>Instance of <see cref="IClientJob" />.</returns>
        [CanBeNull] IClientJob Create([NotNull] string as_Name);

        /// <summary>
        /// Determines whether the supplied job name is supported by this creator.
        /// </summary>
        /// <param name="as_Name">Name of the job.</param>
        /// <returns><c>true</c>, if the job name is supported, otherwise <c>false</c>.</returns>
        bool IsSupported([NotNull] string as_Name);
    }
}
