namespace Dralevio.Longinus.Client.Net
{
    using System;
    using JetBrains.Annotations;

    public interface IClientConnectionContext
    {
        /// <summary>
        /// Removes the context.
        /// </summary>
        /// <param name="ak_RelatedType">Type of the related.</param>
        /// <returns><c>true</c> if context has been removed</returns>
        bool RemoveContext([NotNull] Type ak_RelatedType);

        /// <summary>
        /// Tries to add a context for a given type.
        /// </summary>
        /// <param name="ak_RelatedType">Type of the related.</param>
        /// <param name="ak_Object">Instance of context type.</param>
        /// <returns><c>true</c> if context has been sucessfully added.</returns>
        bool TryAddContext([NotNull] Type ak_RelatedType, [NotNull] object ak_Object);

        /// <summary>
        /// Tries the get a context based on a given type.
        /// </summary>
        /// <param name="ak_RelatedType">Type of the related.</param>
        /// <param name="ak_Object">Gets the context value.</param>
        /// <returns><c>true</c> if context value exists, otherwise <c>false</c></returns>
        bool TryGetContext([NotNull] Type ak_RelatedType, out object ak_Object);
    }
}
