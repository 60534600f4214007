using System.Windows;
using FirmwareUpdate.ViewModels;
using JSUIComponents.Bootstrappers;

namespace FirmwareUpdate;

/// <summary>
/// Handles application startup tasks.
/// </summary>
public class AppBootstrapper : JSBootstrapper
{
    /// <summary>
    /// Performs actions when the application starts.
    /// </summary>
    /// <param name="sender">Object sending the notification.</param>
    /// <param name="e">Start-up event details.</param>
    protected override async void OnStartup(object sender, StartupEventArgs e)
    {
        // Base startup runs before the main window is shown.
        base.OnStartup(sender, e);

        // Display our main window and bring it to the top.
        await DisplayRootViewForAsync<ShellViewModel>(
            settings: null);
    }
}
