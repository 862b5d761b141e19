/*
 * Collects non-null objects into an ordered list and hands them out as an object array, with a
 * description string carried alongside for the caller.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft;

namespace Dralevio.Framework.JsonRpc
{
	public class ArrayDataCollector : IDataCollector
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string description;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		List<object> items = new List<object>();

		public ArrayDataCollector(string description, params object[] items)
		{
			// Each item goes through AddDataElement, so a null element throws before the
			// description is set.
			foreach (var item in items)
			{
				AddDataElement(item);
			}
			SetDescription(description);
		}

		public string Description => description;

		private void SetDescription(string value)
		{
			description = value;
		}

		public void AddDataElement(object item)
		{
			Requires.NotNull(item, StringPool.GetString(1697692941));
			items.Add(item);
		}

		public object GetData()
		{
			// Returns a fresh array on each call, so later additions don't change an array already
			// handed out.
			return items.ToArray();
		}
	}
}
