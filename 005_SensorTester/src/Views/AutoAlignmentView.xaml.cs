using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Aligns a head against a fixture by hand (mouse) or automatically.
/// </summary>
public partial class AutoAlignmentView : UserControl
{
    public AutoAlignmentView()
    {
        InitializeComponent();
    }
}
