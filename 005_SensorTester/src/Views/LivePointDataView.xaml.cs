using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// The live points of every head, with the head info tree.
/// </summary>
public partial class LivePointDataView : UserControl
{
    public LivePointDataView()
    {
        InitializeComponent();
    }
}
