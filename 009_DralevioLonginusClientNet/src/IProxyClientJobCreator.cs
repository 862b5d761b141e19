namespace Dralevio.Longinus.Client.Net
{
    using JetBrains.Annotations;

    /// <summary>
    /// Interface of proxy job creator.
    /// </summary>
    public interface IProxyClientJobCreator : IClientJobCreator
    {
        /// <summary>
        /// Adds the job creator.
        /// </summary>
        /// <param name="ak_JobCreator">The job creator.</param>
        void AddJobCreator([NotNull] IClientJobCreator ak_JobCreator);

        /// <summary>
        /// Removes the job creator.
        /// </summary>
        /// <param name="ak_JobCreator">The job creator.</param>
        /// <returns><c>true</c> success.</returns>
        bool RemoveJobCreator([NotNull] IClientJobCreator ak_JobCreator);
    }
}
