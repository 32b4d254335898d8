using Xunit;

// the tests share Rhino's active document and the plug-in's custom settings
[assembly: CollectionBehavior(DisableTestParallelization = true)]
