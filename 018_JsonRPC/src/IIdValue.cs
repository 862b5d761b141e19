namespace JsonRPC
{
    /// <summary>
    /// Represents an ID Generator.
    /// </summary>
    public interface IIdValue<out T>
    {
        /// <summary>
        /// Returns the next unique ID.
        /// </summary>
        T Next { get; }
    }
}
