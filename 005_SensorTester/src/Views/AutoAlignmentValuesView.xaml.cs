using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// The alignment values being fitted, saved to and loaded from a file.
/// </summary>
public partial class AutoAlignmentValuesView : UserControl
{
    public AutoAlignmentValuesView()
    {
        InitializeComponent();
    }
}
