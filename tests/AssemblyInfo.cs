// The engine stand-in's state is shared by the whole run, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
