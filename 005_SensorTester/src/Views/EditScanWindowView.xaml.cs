using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Edits the scan window of the selected head.
/// </summary>
public partial class EditScanWindowView : UserControl
{
    public EditScanWindowView()
    {
        InitializeComponent();
    }
}
