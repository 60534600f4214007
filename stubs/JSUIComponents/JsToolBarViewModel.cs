// Stand-in for the maker's WPF component library (JSUIComponents): the programs' tool bar, which
// names the running program and its version.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using CyreTo.Tooling;

namespace JSUIComponents;

/// <summary>The tool bar at the top of a program's window.</summary>
public class JsToolBarViewModel : PropertyChangedBase
{
    /// <summary>The program's name and version.</summary>
    public string ProgramName => $"{Assembly.GetEntryAssembly()?.GetName().Name} v{AssemblyVersionHelper.Version}";
}

/// <summary>The tool bar's view.</summary>
public class JsToolBarView : UserControl
{
    public JsToolBarView()
    {
        Content = new ToolBar { Items = { new TextBlock { Name = nameof(JsToolBarViewModel.ProgramName), Margin = new Thickness(4) } } };
    }
}
