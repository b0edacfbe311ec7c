// Windows Forms under Mono (libgdiplus, fontconfig) is not safe to use from tests running side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
