using AdonisUI.Controls;

namespace FirmwareUpdate.Views;

/// <summary>
/// Codebehind for ShellView.xaml.
/// </summary>
public partial class ShellView : AdonisWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ShellView"/> class.
    /// </summary>
    public ShellView()
    {
        // Builds the XAML tree; Caliburn binds ToolBar and Details by name.
        InitializeComponent();
    }
}
