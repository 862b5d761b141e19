/*
 * Response result that carries one integer count, with a shared zero instance and a completed task
 * wrapping it so zero can be returned without building new objects.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace Dralevio.Framework.JsonRpc
{
	public class CountResponseResult : ResponseResult
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		int count;

		public CountResponseResult(int count)
		{
			Count = count;
		}

		public static readonly CountResponseResult ZeroCount = new CountResponseResult(0);

		/// <summary>
		/// Already completed, so awaiting it finishes synchronously.
		/// </summary>
		public static readonly Task<CountResponseResult> TaskZeroCount = Task.FromResult(ZeroCount);

		public int Count
		{
			get => count;
			set => count = value;
		}

		public override string ToString()
		{
			return string.Format(StringPool.GetString(1697692934), Count);
		}
	}
}
