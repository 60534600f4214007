using Caliburn.Micro;
using CyreTo.Pinchot;
using CyreTo.Tooling;
using CyreTo.Tooling.Services;
using FirmwareUpdate.Models;
using FirmwareUpdate.ViewModels;
using JSUIComponents;
using Xunit;

namespace CyreTo.Tests;

/// <summary>P3 and P6: the plain logic of FirmwareUpdate's view models (WPF itself does not run here).</summary>
public class FirmwareUpdateTests
{
    private static JSDeviceInfo Head(string version, ProductType product)
    {
        int[] v = version.Split('.').Select(int.Parse).ToArray();
        return new JSDeviceInfo { SerialNumber = version, FwRevisionMajor = v[0], FwRevisionMinor = v[1], FwRevisionPatch = v[2], Product = product, DeviceType = ResponseDeviceType.ScanHead };
    }

    [Theory]
    [InlineData("16.2.3", ProductType.JS50WX, true)]
    [InlineData("17.0.0", ProductType.JS50WSC, true)]
    [InlineData("16.3.0", ProductType.JS50WX, true)]
    [InlineData("16.2.2", ProductType.JS50WX, false)]
    [InlineData("15.9.9", ProductType.JS50WSC, false)]
    [InlineData("17.0.0", ProductType.JS50X6B20, false)]
    public void IntrinsicCorrectionEligibility(string version, ProductType product, bool eligible)
    {
        var updater = new UpdaterViewModel(null, new EventAggregator(), null, null, null);
        var device = Head(version, product);
        updater.SelectedDevices = new List<JSDeviceInfo> { device };
        updater.SingleSelection = device;
        Assert.Equal(eligible, updater.IsEligibleForIntrinsicCorrection);
    }

    [Fact]
    public async Task PublishedProgressReachesTheShell()
    {
        var events = new EventAggregator();
        using var logger = new AppLoggerService();
        var shell = new ShellViewModel(logger, new UpdaterViewModel(null, events, null, logger, null), new JsToolBarViewModel(), events);
        await events.PublishOnUIThreadAsync(new ProgressUpdate { Message = "Updating", Current = 3, Goal = 8, Busy = true });
        Assert.Equal((true, "Updating", 3L, 8L, false), (shell.IsBusy, shell.BusyMessage, shell.NumDone, shell.ToBeDone, shell.IndeterminateLength));
        await shell.HandleAsync(null, CancellationToken.None);
        shell.SelectedResponses = new List<JSDeviceInfo>();
        Assert.Null(shell.Details.SingleSelection);
        Assert.Equal((true, "Updating", 3L, 8L), (shell.IsBusy, shell.BusyMessage, shell.NumDone, shell.ToBeDone));
    }
}
