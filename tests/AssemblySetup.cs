using Xunit;

// The engine stand-in is one process-wide engine, as the real one is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
