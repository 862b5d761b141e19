#region Using directives

using System.Runtime.Serialization;

#endregion

namespace Dralevio.Common.Serialization
{
    /// <summary>
    /// Factory used to create a .NET formatter based serializer.
    /// </summary>
    public class k_FormatterSerializerFactory<TFormatter> : ISerializerFactory where TFormatter : IFormatter, new()
    {
        #region Class Members (Attributes)

        public static readonly k_FormatterSerializerFactory<TFormatter> Instance = new k_FormatterSerializerFactory<TFormatter>();

        #endregion

        #region ISerializerFactory Members

        /// <summary>
        /// Creates a new instance of a k_FormatterBinarySerializer serializer class.
        /// </summary>
        /// <returns>The newly created serializer.</returns>
        public IBinarySerializer Create()
        {
            return new k_FormatterBinarySerializer(new TFormatter());
        }

        #endregion
    }
}
