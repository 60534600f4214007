using CyreTo.Pinchot;

namespace CyreTo.Tests;

/// <summary>Sets which simulated devices answer on the network, through the stand-in's setting.</summary>
public static class Heads
{
    /// <summary>Devices as (serial, product or "ScanSync", version).</summary>
    public static void UseNetwork(params (uint serial, string product, string version)[] devices)
    {
        string path = Path.Combine(Path.GetTempPath(), $"pinchot-network-{Environment.ProcessId}.json");
        File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(devices.Select(d => new
        {
            SerialNumber = d.serial,
            Product = d.product == "ScanSync" ? "Unknown" : d.product,
            ScanSync = d.product == "ScanSync",
            Version = d.version,
            IpAddress = "127.0.0.1"
        })));
        Environment.SetEnvironmentVariable(SimulatedNetwork.Setting, path);
    }

    /// <summary>A system holding one connected head of the given product.</summary>
    public static (ScanSystem system, ScanHead head) Connected(uint serial, string product = "JS50WX", string version = "16.2.3")
    {
        UseNetwork((serial, product, version));
        var system = new ScanSystem(ScanSystemUnits.Inches);
        var head = system.CreateScanHead(serial, 0);
        system.Connect(TimeSpan.FromSeconds(1));
        return (system, head);
    }
}
