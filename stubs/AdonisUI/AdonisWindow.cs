// Stand-in for AdonisUI, which is not served: its window is a plain WPF window.
namespace AdonisUI.Controls
{
    /// <summary>A window in the AdonisUI look; here a plain WPF window.</summary>
    public class AdonisWindow : System.Windows.Window
    {
    }
}
