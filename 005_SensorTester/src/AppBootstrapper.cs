using Caliburn.Micro;
using System.Windows;
using JSUIComponents.Bootstrappers;
using SensorTester.Models;
using SensorTester.ViewModels;

namespace SensorTester;

/// <summary>
/// Handles application startup tasks.
/// </summary>
public class AppBootstrapper : JSBootstrapper
{
    /// <summary>
    /// Registers what the view models share besides themselves: one image distributor.
    /// </summary>
    protected override void Configure()
    {
        base.Configure();
        Container.Singleton<ImageDistributor>();
    }

    /// <summary>
    /// Performs actions when the application starts.
    /// </summary>
    /// <param name="sender">Object sending the notification.</param>
    /// <param name="e">Start-up event details.</param>
    protected override async void OnStartup(object sender, StartupEventArgs e)
    {
        base.OnStartup(sender, e);

        // Display our main window and bring it to the top.
        await DisplayRootViewForAsync<ShellViewModel>(settings: null);
    }
}
