using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Edits the thresholds and laser-on times of the selected head.
/// </summary>
public partial class EditConfigurationView : UserControl
{
    public EditConfigurationView()
    {
        InitializeComponent();
    }
}
