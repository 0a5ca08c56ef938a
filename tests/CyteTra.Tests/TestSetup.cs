using Xunit;

// The add-in keeps its state in statics (PluginStatus, Setting, AppRevit), as the host runs one copy of it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
