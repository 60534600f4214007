using System.Windows;

namespace SensorTester.Views;

/// <summary>
/// The main window: the scan system and editors on the left, the live data of the current mode
/// on the right.
/// </summary>
public partial class ShellView : Window
{
    public ShellView()
    {
        InitializeComponent();
    }
}
