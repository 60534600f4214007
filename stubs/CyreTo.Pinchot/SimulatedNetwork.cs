// Stand-in for the network of real scan heads and scan syncs: which devices answer is one plain
// setting, the JSON file named by the environment variable PINCHOT_NETWORK, e.g.
// [{"SerialNumber":1001,"Product":"JS50WX","Version":"16.2.3","IpAddress":"127.0.0.1"},
//  {"SerialNumber":5001,"ScanSync":true,"Version":"2.1.0","IpAddress":"127.0.0.1"}]
// A device not listed there does not answer, as an unplugged one would not.
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyreTo.Pinchot;

/// <summary>A device that answered a discovery request.</summary>
public class DiscoveredDevice
{
    public uint SerialNumber { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ProductType Product { get; set; }
    public bool ScanSync { get; set; }
    [JsonPropertyName("Version")]
    public string VersionText { get; set; } = "16.0.0";
    [JsonPropertyName("IpAddress")]
    public string IpAddressText { get; set; } = "127.0.0.1";

    [JsonIgnore] public ScanHeadVersionInformation Version => ScanHeadVersionInformation.Parse(VersionText);
    [JsonIgnore] public IPAddress IpAddress => IPAddress.Parse(IpAddressText);
}

/// <summary>Reads the simulated network and keeps what the devices store between connections.</summary>
public static class SimulatedNetwork
{
    /// <summary>The environment variable that names the network's JSON file.</summary>
    public const string Setting = "PINCHOT_NETWORK";

    private static readonly Dictionary<uint, bool> correctionShift = new();
    private static readonly Dictionary<string, int> restarts = new();

    /// <summary>The devices listed in the setting's file; none when it is not set.</summary>
    public static IReadOnlyList<DiscoveredDevice> Devices()
    {
        string path = Environment.GetEnvironmentVariable(Setting);
        return string.IsNullOrEmpty(path) || !File.Exists(path)
            ? Array.Empty<DiscoveredDevice>()
            : JsonSerializer.Deserialize<List<DiscoveredDevice>>(File.ReadAllText(path));
    }

    internal static DiscoveredDevice Find(uint serial) => Devices().FirstOrDefault(d => d.SerialNumber == serial && !d.ScanSync);

    internal static bool GetCorrectionShift(uint serial)
    {
        lock (correctionShift) return correctionShift.GetValueOrDefault(serial);
    }

    internal static void SetCorrectionShift(uint serial, bool enabled)
    {
        lock (correctionShift) correctionShift[serial] = enabled;
    }

    internal static void Restart(IPAddress address)
    {
        if (Devices().All(d => !Equals(d.IpAddress, address)))
        {
            throw new InvalidOperationException($"No scan head answers at {address}");
        }
        lock (restarts) restarts[address.ToString()] = restarts.GetValueOrDefault(address.ToString()) + 1;
    }

    /// <summary>How often the server at <paramref name="address"/> was restarted.</summary>
    public static int Restarts(IPAddress address)
    {
        lock (restarts) return restarts.GetValueOrDefault(address.ToString());
    }
}
