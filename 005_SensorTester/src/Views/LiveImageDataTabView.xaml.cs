using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// The live image of one camera with its exposure and laser settings.
/// </summary>
public partial class LiveImageDataTabView : UserControl
{
    public LiveImageDataTabView()
    {
        InitializeComponent();
    }
}
