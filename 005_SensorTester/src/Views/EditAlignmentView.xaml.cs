using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Edits the alignment and orientation of the selected head.
/// </summary>
public partial class EditAlignmentView : UserControl
{
    public EditAlignmentView()
    {
        InitializeComponent();
    }
}
