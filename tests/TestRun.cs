using Xunit;

// The tests share the local SQLite library, loopback ports and the X display: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
