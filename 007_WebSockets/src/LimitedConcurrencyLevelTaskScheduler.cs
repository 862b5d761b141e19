using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Runs queued tasks on the thread pool with at most the given number at a time; reports the queued count.
/// </summary>
internal sealed class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
{
	private readonly LinkedList<Task> tasks = new LinkedList<Task>();
	private readonly int maxDegreeOfParallelism;
	private int running;

	public LimitedConcurrencyLevelTaskScheduler(string name, int maxDegreeOfParallelism)
	{
		if (maxDegreeOfParallelism < 1)
			throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));

		this.Name = name;
		this.maxDegreeOfParallelism = maxDegreeOfParallelism;
	}

	public event Action<int> TaskCountChanged;

	public string Name { get; }

	public override int MaximumConcurrencyLevel => this.maxDegreeOfParallelism;

	protected override void QueueTask(Task task)
	{
		int count;
		bool start = false;
		lock (this.tasks)
		{
			this.tasks.AddLast(task);
			count = this.tasks.Count;
			if (this.running < this.maxDegreeOfParallelism)
			{
				this.running++;
				start = true;
			}
		}

		this.TaskCountChanged?.Invoke(count);
		if (start)
			ThreadPool.UnsafeQueueUserWorkItem(_ => this.RunQueued(), null);
	}

	private void RunQueued()
	{
		while (true)
		{
			Task next;
			int count;
			lock (this.tasks)
			{
				if (this.tasks.Count == 0)
				{
					this.running--;
					return;
				}

				next = this.tasks.First.Value;
				this.tasks.RemoveFirst();
				count = this.tasks.Count;
			}

			this.TaskCountChanged?.Invoke(count);
			this.TryExecuteTask(next);
		}
	}

	protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
	{
		if (taskWasPreviouslyQueued && !this.TryDequeue(task))
			return false;

		return this.TryExecuteTask(task);
	}

	protected override bool TryDequeue(Task task)
	{
		lock (this.tasks)
			return this.tasks.Remove(task);
	}

	protected override IEnumerable<Task> GetScheduledTasks()
	{
		lock (this.tasks)
			return this.tasks.ToArray();
	}
}
