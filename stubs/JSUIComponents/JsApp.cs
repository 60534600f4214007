// Stand-in for the maker's WPF component library (JSUIComponents), which may not be fetched:
// the application class that the programs' App.xaml derive from.
using System.Windows;

namespace JSUIComponents;

/// <summary>The programs' application; its bootstrapper is a resource of App.xaml.</summary>
public class JsApp : Application
{
}
