/*
 * Extension helpers for tasks and exceptions. They unwrap single-child AggregateExceptions, render
 * an InnerException chain as text, and race a task against Task.Delay to add a timeout. One helper
 * turns a WaitHandle signal into a task.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
	public static class TaskExtensions
	{
		public static Exception GetFlatException(this Task that)
		{
			// A task that has not faulted has a null Exception, which passes through and gives
			// null.
			return that.Exception.GetFlatException();
		}

		/// <summary>
		/// Recurses while each AggregateException has exactly one inner exception:
		/// Aggregate(Aggregate(IOException)) gives the IOException. With several inner exceptions,
		/// the aggregate is returned unchanged.
		/// </summary>
		public static Exception GetFlatException(this Exception exception)
		{
			AggregateException ex = exception as AggregateException;
			if (null != ex)
			{
				if (ex.InnerExceptions.Count == 1)
				{
					return TaskExtensions.GetFlatException(ex.InnerExceptions.First<Exception>());
				}
			}
			return exception;
		}

		public static string GetFlatExceptionText(this Exception exception)
		{
			Exception ex = exception;
			StringBuilder stringBuilder = new StringBuilder();
			// Follows InnerException only, so an AggregateException adds its first inner exception
			// and no others; null input gives an empty string.
			while (null != ex)
			{
				stringBuilder.AppendLine(ex.Message + au.ly(-1790887202) + ex.StackTrace);
				ex = ex.InnerException;
				if (null != ex)
				{
					stringBuilder.AppendLine(au.ly(-1790891123));
				}
			}
			return stringBuilder.ToString();
		}

		public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
		{
			using (CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource())
			{
				if (await Task.WhenAny(new Task[]
				{
					task,
					Task.Delay(timeout, timeoutCancellationTokenSource.Token)
				}).ConfigureAwait(false) == task)
				{
					// Cancelling the delay frees its timer; awaiting the finished task rethrows
					// its exception or yields its result.
					timeoutCancellationTokenSource.Cancel();
					await task.ConfigureAwait(false);
				}
				else
				{
					// The timed-out task is not cancelled and keeps running unobserved.
					throw new TimeoutException(au.ly(-1790891414));
				}
			}
		}

		public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
		{
			TResult result;
			using (CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource())
			{
				if (await Task.WhenAny(new Task[]
				{
					task,
					Task.Delay(timeout, timeoutCancellationTokenSource.Token)
				}).ConfigureAwait(false) != task)
				{
					throw new TimeoutException(au.ly(-1790891414));
				}
				timeoutCancellationTokenSource.Cancel();
				result = await task.ConfigureAwait(false);
			}
			return result;
		}

		public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout, TResult timeoutResult)
		{
			TResult result;
			using (CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource())
			{
				if (await Task.WhenAny(new Task[]
				{
					task,
					Task.Delay(timeout, timeoutCancellationTokenSource.Token)
				}).ConfigureAwait(false) == task)
				{
					timeoutCancellationTokenSource.Cancel();
					result = await task.ConfigureAwait(false);
				}
				else
				{
					// The timeout value is returned instead of throwing, while the task keeps
					// running.
					result = timeoutResult;
				}
			}
			return result;
		}

		public static Task ToTask(this WaitHandle handle)
		{
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			RegisteredWaitHandle shared = null;
			RegisteredWaitHandle registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(handle, delegate(object state, bool _)
			{
				// The callback can run before RegisterWaitForSingleObject returns, so it spins
				// until the registering thread publishes the handle, then unregisters it; the
				// CompareExchange with null/null is an atomic read.
				tcs.SetResult(null);
				RegisteredWaitHandle registered;
				do
				{
					registered = Interlocked.CompareExchange<RegisteredWaitHandle>(ref shared, null, null);
				}
				while (null == registered);
				registered.Unregister(null);
			}, null, -1, true);
			Interlocked.CompareExchange<RegisteredWaitHandle>(ref shared, registeredWaitHandle, null);
			return tcs.Task;
		}
	}
}
