/*
 * Turns values into byte arrays and back in two ways. A fixed set of primitive, string, date,
 * time-span, Guid and primitive-array types go through per-type converters kept in two static
 * tables, and every other type goes through an object-graph formatter behind two abstract stream
 * methods. Serialize(Type, Object) and Deserialize(Type, Byte[]) look the type up in the matching
 * table and fall back to the graph path on a miss. Because the raw bytes carry no type marker, the
 * same Type must be passed on both sides. k_FormatterBinarySerializer supplies the graph path with
 * an IFormatter and installs one shared binder that resolves types and assemblies while ignoring
 * version numbers.
 */
#region Using directives

using Dralevio.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

#endregion

namespace Dralevio.Common.Serialization
{
    /// <summary>
    /// Basic serializer class providing common definitions used in remoting and file system attributes.
    /// </summary>
    public abstract class k_BinarySerializerBase : IBinarySerializer
    {
        #region Type Conversion Methods

        /// <summary>
        /// Keyed by exact Type, so a subclass, an enum or a nullable of a listed type misses and
        /// takes the graph path. The table is filled once in the static constructor and is
        /// protected so derived classes can reach it.
        /// </summary>
        protected static readonly Dictionary<Type, Func<Byte[], Object>> mk_ToTypes = new Dictionary<Type, Func<Byte[], Object>>(32);
        /// <summary>
        /// Mirror of mk_ToTypes: each type registered here has its reverse converter there, so a
        /// table round trip returns the same type.
        /// </summary>
        protected static readonly Dictionary<Type, Func<Object, Byte[]>> mk_FromTypes = new Dictionary<Type, Func<Object, Byte[]>>(32);

        /// <summary>
        /// Registers the same 28 types in both tables. Dictionary.Add throws on a duplicate key, so
        /// each type may appear only once per table.
        /// </summary>
        static k_BinarySerializerBase()
        {
            mk_ToTypes.Add(typeof(Boolean), ToBoolean);
            mk_ToTypes.Add(typeof(Byte), ToByte);
            mk_ToTypes.Add(typeof(Char), ToChar);
            mk_ToTypes.Add(typeof(Int16), ToInt16);
            mk_ToTypes.Add(typeof(Int32), ToInt32);
            mk_ToTypes.Add(typeof(Int64), ToInt64);
            mk_ToTypes.Add(typeof(String), ToString);
            mk_ToTypes.Add(typeof(DateTime), ToDateTime);
            mk_ToTypes.Add(typeof(TimeSpan), ToTimeSpan);
            mk_ToTypes.Add(typeof(Single), ToSingle);
            mk_ToTypes.Add(typeof(Double), ToDouble);
            mk_ToTypes.Add(typeof(SByte), ToSByte);
            mk_ToTypes.Add(typeof(UInt16), ToUInt16);
            mk_ToTypes.Add(typeof(UInt32), ToUInt32);
            mk_ToTypes.Add(typeof(UInt64), ToUInt64);
            mk_ToTypes.Add(typeof(Guid), ToGuid);
            mk_ToTypes.Add(typeof(Boolean[]), ToBooleanArray);
            mk_ToTypes.Add(typeof(Byte[]), ToByteArray);
            mk_ToTypes.Add(typeof(Char[]), ToCharArray);
            mk_ToTypes.Add(typeof(Int16[]), ToInt16Array);
            mk_ToTypes.Add(typeof(Int32[]), ToInt32Array);
            mk_ToTypes.Add(typeof(Int64[]), ToInt64Array);
            mk_ToTypes.Add(typeof(Single[]), ToSingleArray);
            mk_ToTypes.Add(typeof(Double[]), ToDoubleArray);
            mk_ToTypes.Add(typeof(SByte[]), ToSByteArray);
            mk_ToTypes.Add(typeof(UInt16[]), ToUInt16Array);
            mk_ToTypes.Add(typeof(UInt32[]), ToUInt32Array);
            mk_ToTypes.Add(typeof(UInt64[]), ToUInt64Array);

            mk_FromTypes.Add(typeof(Boolean), FromBoolean);
            mk_FromTypes.Add(typeof(Byte), FromByte);
            mk_FromTypes.Add(typeof(Char), FromChar);
            mk_FromTypes.Add(typeof(Int16), FromInt16);
            mk_FromTypes.Add(typeof(Int32), FromInt32);
            mk_FromTypes.Add(typeof(Int64), FromInt64);
            mk_FromTypes.Add(typeof(String), FromString);
            mk_FromTypes.Add(typeof(DateTime), FromDateTime);
            mk_FromTypes.Add(typeof(TimeSpan), FromTimeSpan);
            mk_FromTypes.Add(typeof(Single), FromSingle);
            mk_FromTypes.Add(typeof(Double), FromDouble);
            mk_FromTypes.Add(typeof(SByte), FromSByte);
            mk_FromTypes.Add(typeof(UInt16), FromUInt16);
            mk_FromTypes.Add(typeof(UInt32), FromUInt32);
            mk_FromTypes.Add(typeof(UInt64), FromUInt64);
            mk_FromTypes.Add(typeof(Guid), FromGuid);
            mk_FromTypes.Add(typeof(Boolean[]), FromBooleanArray);
            mk_FromTypes.Add(typeof(Byte[]), FromByteArray);
            mk_FromTypes.Add(typeof(Char[]), FromCharArray);
            mk_FromTypes.Add(typeof(Int16[]), FromInt16Array);
            mk_FromTypes.Add(typeof(Int32[]), FromInt32Array);
            mk_FromTypes.Add(typeof(Int64[]), FromInt64Array);
            mk_FromTypes.Add(typeof(Single[]), FromSingleArray);
            mk_FromTypes.Add(typeof(Double[]), FromDoubleArray);
            mk_FromTypes.Add(typeof(SByte[]), FromSByteArray);
            mk_FromTypes.Add(typeof(UInt16[]), FromUInt16Array);
            mk_FromTypes.Add(typeof(UInt32[]), FromUInt32Array);
            mk_FromTypes.Add(typeof(UInt64[]), FromUInt64Array);
        }

        /// <summary>
        /// Scalar readers decode from offset 0 with BitConverter, which uses the machine's byte
        /// order, so bytes written on a machine of the other order read back differently. Extra
        /// trailing bytes are ignored, and too few bytes throw.
        /// </summary>
        private static Object ToBoolean(Byte[] ak_Data)
        {
            return BitConverter.ToBoolean(ak_Data, 0);
        }

        private static Object ToByte(Byte[] ak_Data)
        {
            // Only the first byte is read, and an empty array throws IndexOutOfRangeException.
            return ak_Data[0];
        }

        private static Object ToSByte(Byte[] ak_Data)
        {
            // The cast keeps the bit pattern, so 0xFF reads as -1.
            return (SByte)ak_Data[0];
        }

        private static Object ToChar(Byte[] ak_Data)
        {
            return BitConverter.ToChar(ak_Data, 0);
        }

        private static Object ToInt16(Byte[] ak_Data)
        {
            return BitConverter.ToInt16(ak_Data, 0);
        }

        private static Object ToUInt16(Byte[] ak_Data)
        {
            return BitConverter.ToUInt16(ak_Data, 0);
        }

        private static Object ToInt32(Byte[] ak_Data)
        {
            return BitConverter.ToInt32(ak_Data, 0);
        }

        private static Object ToUInt32(Byte[] ak_Data)
        {
            return BitConverter.ToUInt32(ak_Data, 0);
        }

        private static Object ToInt64(Byte[] ak_Data)
        {
            return BitConverter.ToInt64(ak_Data, 0);
        }

        private static Object ToUInt64(Byte[] ak_Data)
        {
            return BitConverter.ToUInt64(ak_Data, 0);
        }

        private static Object ToSingle(Byte[] ak_Data)
        {
            return BitConverter.ToSingle(ak_Data, 0);
        }

        private static Object ToDouble(Byte[] ak_Data)
        {
            return BitConverter.ToDouble(ak_Data, 0);
        }

        private static Object ToString(Byte[] ak_Data)
        {
            // Decodes the whole array as UTF-8, the encoding that FromString writes.
            return Encoding.UTF8.GetString(ak_Data);
        }

        private static Object ToDateTime(Byte[] ak_Data)
        {
            // Only ticks are stored, so the result has DateTimeKind.Unspecified whatever the Kind
            // of the value that was written.
            return new DateTime(BitConverter.ToInt64(ak_Data, 0));
        }

        private static Object ToTimeSpan(Byte[] ak_Data)
        {
            return new TimeSpan(BitConverter.ToInt64(ak_Data, 0));
        }

        private static Object ToGuid(Byte[] ak_Data)
        {
            // The Guid constructor needs exactly 16 bytes, the length that ToByteArray produces.
            return new Guid(ak_Data);
        }

        private static Object ToBooleanArray(Byte[] ak_Data)
        {
            // A k_BitSet built from the bytes is enumerated into Boolean values; FromBooleanArray
            // packs them with the same class.
            return new List<Boolean>(new k_BitSet(ak_Data)).ToArray();
        }

        private static Object ToByteArray(Byte[] ak_Data)
        {
            // Returns the input array itself, not a copy, so changes to the result show in the
            // caller's buffer.
            return ak_Data;
        }

        private static Object ToSByteArray(Byte[] ak_Data)
        {
            SByte[] lk_Result = new SByte[ak_Data.Length];
            // Buffer.BlockCopy copies raw bytes, so each byte is reinterpreted as an SByte with no
            // range check.
            Buffer.BlockCopy(ak_Data, 0, lk_Result, 0, ak_Data.Length);
            return lk_Result;
        }

        private static Object ToCharArray(Byte[] ak_Data)
        {
            // The element count is the byte count shifted right by log2 of the element size (1 for
            // 2-byte, 2 for 4-byte and 3 for 8-byte types), and element i starts at byte i shifted
            // by the same amount. Bytes that do not fill a whole element are dropped: 5 bytes give
            // two Chars, from bytes 0-1 and 2-3, and byte 4 is ignored.
            Char[] lk_Result = new Char[ak_Data.Length >> 1];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToChar(ak_Data, i << 1);
            }

            return lk_Result;
        }
        private static Object ToInt16Array(Byte[] ak_Data)
        {
            Int16[] lk_Result = new Int16[ak_Data.Length >> 1];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToInt16(ak_Data, i << 1);
            }

            return lk_Result;
        }

        private static Object ToUInt16Array(Byte[] ak_Data)
        {
            UInt16[] lk_Result = new UInt16[ak_Data.Length >> 1];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToUInt16(ak_Data, i << 1);
            }

            return lk_Result;
        }

        private static Object ToInt32Array(Byte[] ak_Data)
        {
            // For example, 10 bytes give 10 >> 2 = 2 Int32 values, read from offsets 0 and 4, and
            // the last 2 bytes are ignored.
            Int32[] lk_Result = new Int32[ak_Data.Length >> 2];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToInt32(ak_Data, i << 2);
            }

            return lk_Result;
        }

        private static Object ToUInt32Array(Byte[] ak_Data)
        {
            UInt32[] lk_Result = new UInt32[ak_Data.Length >> 2];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToUInt32(ak_Data, i << 2);
            }

            return lk_Result;
        }

        private static Object ToInt64Array(Byte[] ak_Data)
        {
            Int64[] lk_Result = new Int64[ak_Data.Length >> 3];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToInt64(ak_Data, i << 3);
            }

            return lk_Result;
        }

        private static Object ToUInt64Array(Byte[] ak_Data)
        {
            UInt64[] lk_Result = new UInt64[ak_Data.Length >> 3];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToUInt64(ak_Data, i << 3);
            }

            return lk_Result;
        }

        private static Object ToSingleArray(Byte[] ak_Data)
        {
            Single[] lk_Result = new Single[ak_Data.Length >> 2];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToSingle(ak_Data, i << 2);
            }

            return lk_Result;
        }

        private static Object ToDoubleArray(Byte[] ak_Data)
        {
            // 8 bytes per Double are read from offset i << 3, the layout that FromDoubleArray
            // writes.
            Double[] lk_Result = new Double[ak_Data.Length >> 3];
            for (Int32 i = 0; i != lk_Result.Length; i++)
            {
                lk_Result[i] = BitConverter.ToDouble(ak_Data, i << 3);
            }

            return lk_Result;
        }

        private static Byte[] FromBoolean(Object ak_Value)
        {
            // Writers reverse the readers above and also use the machine's byte order. Each cast
            // unboxes, so the value must be exactly that type; for example, a boxed Int32
            // registered as Int64 throws InvalidCastException.
            return BitConverter.GetBytes((Boolean)ak_Value);
        }

        private static Byte[] FromByte(Object ak_Value)
        {
            return new Byte[] { (Byte)ak_Value };
        }

        private static Byte[] FromSByte(Object ak_Value)
        {
            // Casting through SByte to Byte keeps the bit pattern, so -1 is written as 0xFF.
            return new Byte[] { (Byte)(SByte)ak_Value };
        }

        private static Byte[] FromChar(Object ak_Value)
        {
            return BitConverter.GetBytes((Char)ak_Value);
        }

        private static Byte[] FromInt16(Object ak_Value)
        {
            return BitConverter.GetBytes((Int16)ak_Value);
        }

        private static Byte[] FromUInt16(Object ak_Value)
        {
            return BitConverter.GetBytes((UInt16)ak_Value);
        }

        private static Byte[] FromInt32(Object ak_Value)
        {
            return BitConverter.GetBytes((Int32)ak_Value);
        }

        private static Byte[] FromUInt32(Object ak_Value)
        {
            return BitConverter.GetBytes((UInt32)ak_Value);
        }

        private static Byte[] FromInt64(Object ak_Value)
        {
            return BitConverter.GetBytes((Int64)ak_Value);
        }

        private static Byte[] FromUInt64(Object ak_Value)
        {
            return BitConverter.GetBytes((UInt64)ak_Value);
        }

        private static Byte[] FromSingle(Object ak_Value)
        {
            return BitConverter.GetBytes((Single)ak_Value);
        }

        private static Byte[] FromDouble(Object ak_Value)
        {
            return BitConverter.GetBytes((Double)ak_Value);
        }

        private static Byte[] FromString(Object ak_Value)
        {
            // Writes UTF-8 with no length prefix or terminator, so the string must fill the whole
            // buffer when it is read back.
            return Encoding.UTF8.GetBytes((String)ak_Value);
        }

        private static Byte[] FromDateTime(Object ak_Value)
        {
            // Stores Ticks only; the Kind is not written.
            return BitConverter.GetBytes(((DateTime)ak_Value).Ticks);
        }

        private static Byte[] FromTimeSpan(Object ak_Value)
        {
            return BitConverter.GetBytes(((TimeSpan)ak_Value).Ticks);
        }

        private static Byte[] FromGuid(Object ak_Value)
        {
            return ((Guid)ak_Value).ToByteArray();
        }

        private static Byte[] FromBooleanArray(Object ak_Value)
        {
            return new k_BitSet((Boolean[])ak_Value).ToArray();
        }

        private static Byte[] FromByteArray(Object ak_Value)
        {
            // Returns the same array instance, so later changes to it alter the serialized bytes.
            return (Byte[])ak_Value;
        }

        private static Byte[] FromSByteArray(Object ak_Value)
        {
            SByte[] lk_Value = (SByte[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length];
            // A raw byte copy; the lengths match because both element types are one byte wide.
            Buffer.BlockCopy(lk_Value, 0, lk_Result, 0, lk_Result.Length);
            return lk_Result;
        }

        private static Byte[] FromCharArray(Object ak_Value)
        {
            Char[] lk_Value = (Char[])ak_Value;
            // The output holds 2 bytes per element, and each element's bytes from
            // BitConverter.GetBytes are copied to offset i << 1, so 3 Chars give 6 bytes.
            Byte[] lk_Result = new Byte[lk_Value.Length << 1];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 1, 2);
            }

            return lk_Result;
        }

        private static Byte[] FromInt16Array(Object ak_Value)
        {
            Int16[] lk_Value = (Int16[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 1];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 1, 2);
            }

            return lk_Result;
        }

        private static Byte[] FromUInt16Array(Object ak_Value)
        {
            UInt16[] lk_Value = (UInt16[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 1];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 1, 2);
            }

            return lk_Result;
        }

        private static Byte[] FromInt32Array(Object ak_Value)
        {
            Int32[] lk_Value = (Int32[])ak_Value;
            // 4 bytes per element at offset i << 2, so 3 Int32 values give 12 bytes at offsets 0,
            // 4 and 8.
            Byte[] lk_Result = new Byte[lk_Value.Length << 2];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 2, 4);
            }

            return lk_Result;
        }

        private static Byte[] FromUInt32Array(Object ak_Value)
        {
            UInt32[] lk_Value = (UInt32[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 2];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 2, 4);
            }

            return lk_Result;
        }

        private static Byte[] FromInt64Array(Object ak_Value)
        {
            Int64[] lk_Value = (Int64[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 3];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 3, 8);
            }

            return lk_Result;
        }

        private static Byte[] FromUInt64Array(Object ak_Value)
        {
            UInt64[] lk_Value = (UInt64[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 3];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 3, 8);
            }

            return lk_Result;
        }

        private static Byte[] FromSingleArray(Object ak_Value)
        {
            Single[] lk_Value = (Single[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 2];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 2, 4);
            }

            return lk_Result;
        }

        private static Byte[] FromDoubleArray(Object ak_Value)
        {
            Double[] lk_Value = (Double[])ak_Value;
            Byte[] lk_Result = new Byte[lk_Value.Length << 3];
            for (Int32 i = 0; i != lk_Value.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(lk_Value[i]), 0, lk_Result, i << 3, 8);
            }

            return lk_Result;
        }

        #endregion

        #region IBinarySerializer Members

        /// <summary>
        /// Serializes graph into a byte array
        /// </summary>
        public Byte[] Serialize(Object ak_Value)
        {
            using (MemoryStream lk_Stream = new MemoryStream())
            {
                // The abstract stream method writes the graph, then ToArray copies the written
                // bytes out before the stream is disposed.
                Serialize(lk_Stream, ak_Value);
                return lk_Stream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes graph from a byte array
        /// </summary>
        public Object Deserialize(Byte[] ak_Data)
        {
            // The stream wraps the given array, and reading starts at position 0.
            using (MemoryStream lk_Stream = new MemoryStream(ak_Data))
            {
                return Deserialize(lk_Stream);
            }
        }

        /// <summary>
        /// Serializes basic (non-object-graph) values I.E. collections and dates and GUIDs
        /// </summary>
        public Byte[] Serialize(Type ak_Type, Object ak_Value)
        {
            // Exact-type lookup; on a hit the converter is used and the formatter is never
            // touched.
            if (mk_FromTypes.TryGetValue(ak_Type, out Func<Object, Byte[]> lk_Serializer))
            {
                return lk_Serializer(ak_Value);
            }

            // Types without a converter are written as an object graph by the derived class, and
            // ak_Type plays no further part.
            return Serialize(ak_Value);
        }

        /// <summary>
        /// Deserializes basic (non-object-graph) values I.E. collections and dates and GUIDs
        /// </summary>
        public Object Deserialize(Type ak_Type, Byte[] ak_Data)
        {
            // Must be given the same Type as Serialize(Type, Object). Reading graph bytes with a
            // table type, or table bytes as a graph, gives a wrong value or an exception.
            if (mk_ToTypes.TryGetValue(ak_Type, out Func<Byte[], Object> lk_Serializer))
            {
                return lk_Serializer(ak_Data);
            }
            // Graph path: the formatter's stream carries its own type information.
            return Deserialize(ak_Data);
        }

        #endregion

        #region Class Members (Abstract)

        /// <summary>
        /// Serializes the specified object graph using the specified stream.
        /// </summary>
        /// <param name="ak_Stream">The stream used to serialize the object graph to.</param>
        /// <param name="ak_Graph">The object graph to serialize.</param>
        /// <exception cref="SerializationException">If serialization fails.</exception>
        protected abstract void Serialize(Stream ak_Stream, Object ak_Graph);

        /// <summary>
        /// Deserializes a object graph using the specified stream.
        /// </summary>
        /// <param name="ak_Stream">The stream used to deserialize the object graph from.</param>
        /// <returns>The object graph.</returns>
        /// <exception cref="SerializationException">If deserialization fails.</exception>
        protected abstract Object Deserialize(Stream ak_Stream);

        #endregion
    }

    /// <summary>
    /// Serializer that uses the standard .NET BinaryFormatter for serializing objects.
    /// </summary>
    public class k_FormatterBinarySerializer : k_BinarySerializerBase
    {
        #region Class Members (Class Declarations)

        /// <summary>
        /// Binder that resolves the program's own types regardless of their assembly version.
        /// </summary>
        protected class k_IgnoreVersionBinder : SerializationBinder
        {
            /// <summary>
            /// AssemblyResolve handler hooked by IgnoreVersionBinder. Returning null leaves the
            /// request unresolved for other handlers or for the default failure.
            /// </summary>
            internal static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs ak_Args)
            {
                String ls_StrongName = ak_Args.Name;
                System.Reflection.AssemblyName lk_AssemblyName = new System.Reflection.AssemblyName(ak_Args.Name);
                // Names ending in .resources whose culture name does not end in "neutral" are
                // declined with null.
                if (lk_AssemblyName.Name.EndsWith(".resources") && !lk_AssemblyName.CultureInfo.Name.EndsWith("neutral"))
                {
                    return null;
                }

                Int32 li_Index = ls_StrongName.IndexOf(", Version", StringComparison.OrdinalIgnoreCase);
                if (li_Index == -1)
                {
                    return null;
                }

                ls_StrongName = ls_StrongName.Substring(0, li_Index);
                return System.Reflection.Assembly.Load(ls_StrongName);
            }

            /// <summary>
            /// Names that do not start with "System" are retried by simple name, then own-prefixed
            /// types are searched in the loaded own-prefixed assemblies. Anything still unresolved,
            /// and every name starting with "System", goes to the full name with throwOnError true,
            /// so a failure throws instead of returning null.
            /// </summary>
            public override Type BindToType(string as_AssemblyName, string as_TypeName)
            {
                // The test is ordinal and case-sensitive, so any assembly whose name starts with
                // "System" keeps its exact versioned name.
                if (!as_AssemblyName.StartsWith("System", StringComparison.Ordinal))
                {
                    Int32 li_Index = as_AssemblyName.IndexOf(',');
                    if (li_Index != -1)
                    {
                        String ls_AssemblyNameOnly = as_AssemblyName.Substring(0, li_Index);
                        // Dropping the version, culture and key lets the runtime load whatever
                        // version is present, and false makes a miss return null so the search
                        // continues.
                        Type lk_Type = Type.GetType(as_TypeName + ", " + ls_AssemblyNameOnly, false);
                        if (lk_Type != null)
                        {
                            return lk_Type;
                        }
                        if (IsOwnName(as_TypeName))
                        {
                            // Scans each assembly already loaded in the domain whose full name
                            // passes IsOwnName. The first one that defines the type wins, in the
                            // order GetAssemblies returns them.
                            foreach (System.Reflection.Assembly lk_Assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => IsOwnName(assembly.FullName)))
                            {
                                lk_Type = lk_Assembly.GetType(as_TypeName);
                                if (lk_Type != null)
                                {
                                    return lk_Type;
                                }
                            }
                        }
                    }
                }
                return Type.GetType(as_TypeName + ", " + as_AssemblyName, true);
            }

            internal static bool IsOwnName(String name)
            {
                // A case-insensitive prefix test against the two fixed prefixes, applied both to
                // type names and to assembly full names.
                return name.StartsWith("Dralevio", StringComparison.OrdinalIgnoreCase) || name.StartsWith("GarmeVan", StringComparison.OrdinalIgnoreCase);
            }
        }
        #endregion

        #region Class Members (Attributes)

        /// <summary>
        /// One binder for the whole process, shared by every serializer instance.
        /// </summary>
        private static k_IgnoreVersionBinder mk_IgnoreVersionBinder;

        /// <summary>
        /// Instance of the formatter used in this serializer.
        /// </summary>
        private IFormatter mk_Formatter;

        #endregion

        #region Class Members (Properties)

        /// <summary>
        /// Binder to ignore garmevan assembly versions for deserialization.
        /// </summary>
        protected k_IgnoreVersionBinder IgnoreVersionBinder
        {
            get
            {
                // Created lazily on first access, and the AssemblyResolve handler is added at the
                // same moment so that it is attached together with the binder's creation.
                if (mk_IgnoreVersionBinder == null)
                {
                    mk_IgnoreVersionBinder = new k_IgnoreVersionBinder();
                    AppDomain.CurrentDomain.AssemblyResolve += k_IgnoreVersionBinder.CurrentDomain_AssemblyResolve;
                }
                return mk_IgnoreVersionBinder;
            }
        }

        #endregion

        #region Class Members (Methods)

        /// <summary>
        /// Create a new instance of the k_FormatterBinarySerializer class.
        /// </summary>
        public k_FormatterBinarySerializer(IFormatter ak_Formatter)
        {
            mk_Formatter = ak_Formatter;
            // Replaces any Binder already set on the given formatter with the shared
            // version-ignoring one, and the first construction also hooks AssemblyResolve.
            mk_Formatter.Binder = IgnoreVersionBinder;
        }

        /// <summary>
        /// Create a new instance of the k_FormatterBinarySerializer class.
        /// </summary>
        public k_FormatterBinarySerializer() : this(new BinaryFormatter())
        { }

        /// <summary>
        /// Serializes the specified object graph using the specified stream.
        /// </summary>
        /// <param name="ak_Stream">The stream used to serialize the object graph to.</param>
        /// <param name="ak_Graph">The object graph to serialize.</param>
        /// <exception cref="SerializationException">If serialization fails.</exception>
        protected override void Serialize(Stream ak_Stream, Object ak_Graph)
        {
            // Writes at the stream's current position; the base class supplies a fresh
            // MemoryStream.
            mk_Formatter.Serialize(ak_Stream, ak_Graph);
        }

        /// <summary>
        /// Deserializes a object graph using the specified stream.
        /// </summary>
        /// <param name="ak_Stream">The stream used to deserialize the object graph from.</param>
        /// <returns>The object graph.</returns>
        /// <exception cref="SerializationException">If deserialization fails.</exception>
        protected override object Deserialize(Stream ak_Stream)
        {
            // Types named in the stream are resolved through k_IgnoreVersionBinder.
            return mk_Formatter.Deserialize(ak_Stream);
        }
        #endregion
    }
}
