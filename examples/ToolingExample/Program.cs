// Discovers the scan heads, connects the first through a ScanSystem, prints its hardware
// information and writes it to the log.
using CyreTo.Pinchot;
using CyreTo.Tooling;
using CyreTo.Tooling.Extensions;
using CyreTo.Tooling.Logging;

JSLogger.SetupLogging(backUpToNimbus: false);
var devices = (await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions { ShowScanSyncs = false })).ToList();
foreach (var device in devices)
{
    Console.WriteLine($"found {device.SerialNumber} {device.Product} v{device.FwRevision} at {device.IpAddress}");
}
if (devices.Count == 0)
{
    Console.WriteLine($"No scan head answers; set {SimulatedNetwork.Setting} to a network file.");
    return;
}

using var system = new ScanSystem(ScanSystemUnits.Inches);
var head = system.CreateScanHead(uint.Parse(devices[0].SerialNumber), 0);
system.Connect(TimeSpan.FromSeconds(3));
string text = head.HwInfoToText(await head.GetHardwareData());
JSLogger.LogInfo(text);
system.Disconnect();
JSLogger.Cleanup();
