using Xunit;

// The tests share one process-wide board stand-in, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
