using System.Windows.Controls;

namespace SensorTester.Views;

/// <summary>
/// Points and laser-on time of each head, camera and laser.
/// </summary>
public partial class HeadInfoView : UserControl
{
    public HeadInfoView()
    {
        InitializeComponent();
    }
}
