using Xunit;

// DirectoryManager wipes one shared temp root whenever it is created, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
