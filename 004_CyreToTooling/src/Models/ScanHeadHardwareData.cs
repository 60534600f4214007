using System.Net;
using CyreTo.Pinchot;

namespace CyreTo.Tooling.Models;

/// <summary>
/// The hardware status of a scan head, as text ready to show.
/// </summary>
public class ScanHeadHardwareData
{
    public ProductType Model { get; set; }
    public uint SerialNumber { get; set; }
    public string FwRevision { get; set; } = string.Empty;
    public IPAddress IpAddress { get; set; }
    public string VoltageRail { get; set; } = string.Empty;
    public string CurrentRail { get; set; } = string.Empty;
    public string Power { get; set; } = string.Empty;
    public string CameraTemps { get; set; } = string.Empty;
    public string MainboardTemp { get; set; } = string.Empty;
    public string PowerSupplyTemp { get; set; } = string.Empty;
    public string MainBoardHumidity { get; set; } = string.Empty;

    /// <summary>Each camera's temperature in °C.</summary>
    public Dictionary<Camera, double> SensorTemperatures { get; } = new();

    public string CameraUuidsString { get; set; } = string.Empty;
    public string MainboardUuid { get; set; } = string.Empty;
    public string MappleFileList { get; set; } = string.Empty;
    public bool IsEligibleForIntrinsicCorrection { get; set; }
    public bool IntrinsicCorrectionApplied { get; set; }

    /// <summary>The messages of the calls that failed; empty when all succeeded.</summary>
    public string HardwareFetchErrors { get; set; } = string.Empty;
}
