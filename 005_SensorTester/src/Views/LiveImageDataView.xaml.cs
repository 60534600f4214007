using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// One tab of live images for each camera of each head.
/// </summary>
public partial class LiveImageDataView : UserControl
{
    public LiveImageDataView()
    {
        InitializeComponent();
    }
}
