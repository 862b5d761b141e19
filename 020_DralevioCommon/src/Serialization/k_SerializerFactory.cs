#region Using directives


#endregion

namespace Dralevio.Common.Serialization
{
    /// <summary>
    /// Generic factroy for creating a serializer of the specified type.
    /// </summary>
    public class k_SerializerFactory<TSerializer> : ISerializerFactory where TSerializer : IBinarySerializer, new()
    {
        #region Class Members (Attributes)

        public static readonly k_SerializerFactory<TSerializer> Instance = new k_SerializerFactory<TSerializer>();

        #endregion

        #region ISerializerFactory Members

        /// <summary>
        /// Creates a new instance of a TSerializer serializer class.
        /// </summary>
        /// <returns>The newly created serializer.</returns>
        public IBinarySerializer Create()
        {
            return new TSerializer();
        }

        #endregion
    }
}
