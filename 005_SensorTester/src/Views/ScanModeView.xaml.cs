using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Picks the scan mode and shows the scan settings.
/// </summary>
public partial class ScanModeView : UserControl
{
    public ScanModeView()
    {
        InitializeComponent();
    }
}
