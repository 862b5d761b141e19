/*
 * Runs queued work one item at a time in enqueue order. Each Enqueue chains onto CurrentTask under
 * a lock, so an item starts only after the previous item's run and result forwarding finish.
 * Callers get a separate task that mirrors the action's outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRPC
{
	public class SingleOrderedTaskProcessor : ITaskProcessor
	{
		public Task CurrentTask { get; private set; } = Task.CompletedTask;
		private readonly string name;
		private readonly object syncRoot = new object();

		public SingleOrderedTaskProcessor(string name)
		{
			this.name = name;
		}

		public override string ToString() => name;

		public Task Enqueue(Action action, CancellationToken ct = default)
		{
			return Enqueue(() =>
			{
				action();
				return true;
			}, ct);
		}

		public Task<T> Enqueue<T>(Func<T> action, CancellationToken ct = default)
		{
			var tcs = new TaskCompletionSource<T>();

			lock (syncRoot)
			{
				// The outer continuation ignores the previous task's outcome, so a failed item
				// does not stall the queue. Unwrap makes CurrentTask wait for the whole inner
				// chain.
				CurrentTask = CurrentTask.ContinueWith(_ => Task.Run(action, ct)
						.ContinueWith(t =>
						{
							if (t.IsFaulted)
							{
								tcs.SetException(t.Exception.InnerExceptions);
							}
							else if (t.IsCanceled)
							{
								tcs.SetCanceled();
							}
							else
							{
								tcs.SetResult(t.Result);
							}
						}, TaskScheduler.Default),
					TaskScheduler.Default)
				.Unwrap();
			}

			return tcs.Task;
		}
	}
}
