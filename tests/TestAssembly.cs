using Xunit;

// WinForms and GDI+ under Mono are not safe to use from several threads at once: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
