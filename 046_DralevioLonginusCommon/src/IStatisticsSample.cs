/*
 * Declares a settable, timestamped sample: a UTC time paired with a value of type T.
 */
using System;

namespace Dralevio.Longinus.Common
{
	public interface IStatisticsSample<T>
	{
		DateTime UtcTimeStamp { get; set; }
		T Value { get; set; }
	}
}
