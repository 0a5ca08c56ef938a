using System.Runtime.CompilerServices;
using System.Windows;

// The default styles of this assembly's own controls (Forms/WaterMarkTextBox) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The tests reach the add-in's internal state (PluginStatus, D5Plugin) as its own classes do.
[assembly: InternalsVisibleTo("CyteTra.Tests")]
