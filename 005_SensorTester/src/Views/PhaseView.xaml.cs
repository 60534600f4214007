using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// One phase: its number, its camera/laser pairs and its duration.
/// </summary>
public partial class PhaseView : UserControl
{
    public PhaseView()
    {
        InitializeComponent();
    }
}
