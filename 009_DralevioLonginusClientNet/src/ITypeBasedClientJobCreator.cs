namespace Dralevio.Longinus.Client.Net
{
    using System;

    /// <summary>
    /// Interface of creator to produce <see cref="IClientJob" /> based on <see cref="Type" /> instances.
    /// </summary>
    public interface ITypeBasedClientJobCreator : IClientJobCreator
    {
        /// <summary>
        /// Adds the job type.
        /// </summary>
        /// <param name="as_Name">Name of the job.</param>
        /// <param name="ak_Type">The type.</param>
        /// <returns><c>true</c> success.</returns>
        bool AddJobType(string as_Name, Type ak_Type);

        /// <summary>
        /// Removes the job type.
        /// </summary>
        /// <param name="as_Name">Name of the job.</param>
        /// <returns><c>true</c> success.</returns>
        bool RemoveJobType(string as_Name);
    }
}
