using Xunit;

// The plug-in keeps its runtime, theme and host in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
