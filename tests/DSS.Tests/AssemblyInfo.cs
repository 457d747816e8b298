using Xunit;

// The library keeps one started instance (FileOperation.Instance), so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
