using System.Windows;

// The default styles of the controls (HorizontalListBox, FolderBrowserDialog) are in themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
