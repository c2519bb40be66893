using Xunit;

// The engine stand-in is one static world (objects, time, PlayerPrefs): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
