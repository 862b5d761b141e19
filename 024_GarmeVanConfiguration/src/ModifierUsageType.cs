namespace GarmeVan.Configuration
{
    /// <summary>
    /// Defines whether a modifier key should be considered as left or right or both (any).
    /// </summary>
    public enum ModifierUsageType
    {
        /// <summary>
        /// Both left and right keys should be considered.
        /// </summary>
        Both,

        /// <summary>
        /// Only the left key should be considered.
        /// </summary>
        Left,

        /// <summary>
        /// None of the keys should be considered.
        /// </summary>
        None,

        /// <summary>
        /// Only the right key should be considered.
        /// </summary>
        Right
    }
}
