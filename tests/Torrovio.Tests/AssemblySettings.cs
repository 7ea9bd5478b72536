using Xunit;

// Windows Forms under Mono and the X display calls of the loader tests share one Xlib connection state,
// which is not safe from two threads: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
