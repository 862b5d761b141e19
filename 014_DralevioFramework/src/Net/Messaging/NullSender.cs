/*
 * An ISender that accepts messages and drops them: it always reports active, and each send
 * completes at once without reading its input.
 */
using System.Collections.Generic;

using System.Threading.Tasks;

namespace Dralevio.Framework.Net.Messaging
{
	public class NullSender<T> : ISender<T>
	{
		public NullSender()
		{
		}

		public bool IsActive => true;

		public Task SendAsync(IEnumerable<T> messages)
		{
			return Task.CompletedTask;
		}

		public Task SendAsync(T message)
		{
			return Task.CompletedTask;
		}
	}
}
