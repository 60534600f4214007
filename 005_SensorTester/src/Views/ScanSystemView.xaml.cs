using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Adds and removes scan heads by serial number or from a network search.
/// </summary>
public partial class ScanSystemView : UserControl
{
    public ScanSystemView()
    {
        InitializeComponent();
    }
}
