using Xunit;

// AppCfg is a process-wide singleton and some jobs read the working directory: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
