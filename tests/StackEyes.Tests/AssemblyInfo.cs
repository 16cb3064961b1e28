using Xunit;

// The engine stand-in and the framework stand-in keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
