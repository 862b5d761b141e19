using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;

namespace GarmeVan.Common.Service
{/// <summary>
 /// The array extension class.
 /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal static class ArrayExtensions
    {
        /// <summary>
        /// Retrieves the first array element or, if none is available, the default value for the <typeparamref name="T"/> type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr">The arr.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        internal static T FirstOrDefault<T>(this T[] arr)
        {
            return arr == null
                ? throw new ArgumentNullException()
                : (arr.Length != 0
                    ? arr[0]
                    : default(T));
        }

        /// <summary>
        /// Applies equals to the two specified bytes sequences
        /// </summary>
        /// <param name="seq1">The first sequence.</param>
        /// <param name="seq2">The second sequence.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        internal static bool EqualsSequence(this byte[] seq1, byte[] seq2)
        {
            if (seq1 == null || seq2 == null)
            {
                throw new ArgumentNullException();
            }

            if (seq1 == seq2)
            {
                return true;
            }
            if (seq1.Length != seq2.Length)
            {
                return false;
            }
            for (int i = 0; i < seq1.Length; ++i)
            {
                if (seq1[i] != seq2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
