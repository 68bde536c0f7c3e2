using Xunit;

// The tests share static state: the session, the current ARM and the parser instance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
