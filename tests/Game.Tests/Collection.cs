using Xunit;

// The engine stand-in is static, so the Player's tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
