// Tests run one class at a time: several of them hold pipes, timers and the thread pool under Mono.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
