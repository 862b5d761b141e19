/*
 * Generic EventArgs subclasses carry one to seven values of any types to event handlers. Each
 * constructor stores its arguments in public readonly fields in parameter order, so a handler
 * reads the payload directly without casting from object.
 */
using System;

namespace Dralevio.Common
{
	/// <summary>
	/// Carries a single value. The field cannot be reassigned after construction, but if T is a
	/// mutable reference type the object it points to can still be changed through it.
	/// </summary>
	public class EventArgs<T>: EventArgs
	{
		public readonly T Value;

		public EventArgs(T value)
		{
			Value = value;
		}
	}

	/// <summary>
	/// The multi-value variants number their fields from 1, unlike the single-value class whose
	/// field is just Value, so handlers switching between arities must use the other field names.
	/// </summary>
	public class EventArgs<T1, T2>: EventArgs
	{
		public readonly T1 Value1;

		public readonly T2 Value2;

		public EventArgs(T1 value1, T2 value2)
		{
			Value1 = value1;
			Value2 = value2;
		}
	}

	public class EventArgs<T1, T2, T3>: EventArgs
	{
		public readonly T1 Value1;

		public readonly T2 Value2;

		public readonly T3 Value3;

		public EventArgs(T1 value1, T2 value2, T3 value3)
		{
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
		}
	}

	public class EventArgs<T1, T2, T3, T4>: EventArgs
	{
		public readonly T1 Value1;

		public readonly T2 Value2;

		public readonly T3 Value3;

		public readonly T4 Value4;

		public EventArgs(T1 value1, T2 value2, T3 value3, T4 value4)
		{
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
			Value4 = value4;
		}
	}

	public class EventArgs<T1, T2, T3, T4, T5>: EventArgs
	{
		public readonly T1 Value1;

		public readonly T2 Value2;

		public readonly T3 Value3;

		public readonly T4 Value4;

		public readonly T5 Value5;

		public EventArgs(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
		{
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
			Value4 = value4;
			Value5 = value5;
		}
	}

	public class EventArgs<T1, T2, T3, T4, T5, T6>: EventArgs
	{
		public readonly T1 Value1;

		public readonly T2 Value2;

		public readonly T3 Value3;

		public readonly T4 Value4;

		public readonly T5 Value5;

		public readonly T6 Value6;

		public EventArgs(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
		{
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
			Value4 = value4;
			Value5 = value5;
			Value6 = value6;
		}
	}

	public class EventArgs<T1, T2, T3, T4, T5, T6, T7>: EventArgs
	{
		public readonly T1 Value1;

		public readonly T2 Value2;

		public readonly T3 Value3;

		public readonly T4 Value4;

		public readonly T5 Value5;

		public readonly T6 Value6;

		public readonly T7 Value7;

		public EventArgs(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7)
		{
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
			Value4 = value4;
			Value5 = value5;
			Value6 = value6;
			Value7 = value7;
		}
	}
}
