// Tests run one class at a time: several of them hold ports, timers and the thread pool.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
