using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// The resolution and scan period of data mode.
/// </summary>
public partial class ScanDataSettingsView : UserControl
{
    public ScanDataSettingsView()
    {
        InitializeComponent();
    }
}
