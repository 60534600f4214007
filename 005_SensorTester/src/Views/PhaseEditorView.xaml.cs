using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// The phases of the phase table; each picks its camera/laser pairs.
/// </summary>
public partial class PhaseEditorView : UserControl
{
    public PhaseEditorView()
    {
        InitializeComponent();
    }
}
