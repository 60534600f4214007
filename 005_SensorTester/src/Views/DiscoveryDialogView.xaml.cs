using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Lists the scan heads on the network to pick one.
/// </summary>
public partial class DiscoveryDialogView : UserControl
{
    public DiscoveryDialogView()
    {
        InitializeComponent();
    }
}
