using Xunit;

// The tests share the settings file, the Signatures folder and the registry, as the program does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
