/*
 * LINQ-style extensions: two obsolete conversions that avoid copying when the source already has
 * the wanted shape, and Batch, which splits a sequence into fixed-size arrays lazily as it is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dralevio.Common.Linq
{
	public static class IEnumerableExt
	{
#pragma warning disable 801

        [Obsolete("AsList is deprecated, please use ToList instead.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IList<T> AsList<T>( this IEnumerable<T> data )
		{
			// An existing IList is returned as the same instance, so changes through the result
			// affect the source.
			var lk_DataAsList = data as IList<T>;
			if( lk_DataAsList == null )
				lk_DataAsList = new List<T>(data);

			return lk_DataAsList;
		}

        [Obsolete("AsArray is deprecated, please use ToArray instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
		public static T[] AsArray<T>( this IEnumerable<T> data )
		{
			var lk_DataAsArray = data as T[];
			if( lk_DataAsArray != null )
				return lk_DataAsArray;

			var lk_DataAsCollection = data as ICollection<T>;
			if( lk_DataAsCollection != null ) {
				lk_DataAsArray = new T[lk_DataAsCollection.Count];
				lk_DataAsCollection.CopyTo(lk_DataAsArray, 0);
				return lk_DataAsArray;
			}

			// A general sequence is enumerated twice: once to count its items and once to fill the
			// array.
			int li_Count = data.Count();
			lk_DataAsArray = new T[li_Count];
			int li_Index = 0;
			foreach( T lk_Item in data )
				lk_DataAsArray[li_Index++] = lk_Item;

			return lk_DataAsArray;
        }

#pragma warning restore 801

        /// <summary>
        /// This is an iterator, so the argument checks run only when enumeration starts. Each chunk
        /// is a new array. For example, 7 items with size 3 yield arrays of 3, 3 and 1 items.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>( this IEnumerable<T> source, int size )
		{
			if( source == null )
				throw new ArgumentNullException("source", "argument is null");
			if( size < 1 )
				throw new ArgumentOutOfRangeException("size");

			var lk_Chunk = new T[size];
			int li_CurrentIndex = 0;
			foreach( T lk_Item in source )
			{
				lk_Chunk[li_CurrentIndex++] = lk_Item;
				if( li_CurrentIndex == size ){
					yield return lk_Chunk;
					lk_Chunk = new T[size];
					li_CurrentIndex = 0;
				}
			}

			if( li_CurrentIndex > 0 ){
				// The last partial chunk is trimmed to its real item count.
				Array.Resize(ref lk_Chunk, li_CurrentIndex);
				yield return lk_Chunk;
			}
		}
	}
}
