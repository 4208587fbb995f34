using Xunit;

// The tests build Windows Forms controls, which libgdiplus under Mono does not take from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
