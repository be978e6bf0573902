// WinForms under Mono draws text through libgdiplus, which is not safe to use from several threads
// at once: the test classes run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
