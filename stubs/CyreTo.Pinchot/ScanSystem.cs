// Stand-in for the scan head device API (CyreTo.Pinchot): the system of simulated heads, its
// phase table and scanning.
using System.Diagnostics;

namespace CyreTo.Pinchot;

/// <summary>A set of scan heads that connect and scan together.</summary>
public class ScanSystem : IDisposable
{
    private readonly List<ScanHead> heads = new();
    private readonly List<List<(uint id, Camera? camera, Laser? laser)>> phases = new();
    private readonly Stopwatch scanClock = new();

    public ScanSystem(ScanSystemUnits units) => Units = units;

    public ScanSystemUnits Units { get; }
    public IReadOnlyCollection<ScanHead> ScanHeads => heads.AsReadOnly();
    public bool IsConnected { get; private set; }
    public bool IsScanning { get; private set; }
    internal uint PeriodUs { get; private set; }
    internal DataFormat Format { get; private set; }
    internal double Scale => Units == ScanSystemUnits.Millimeters ? 25.4 : 1;

    /// <summary>Adds a head; serial and id must be new.</summary>
    public ScanHead CreateScanHead(uint serialNumber, uint id)
    {
        if (IsConnected) throw new InvalidOperationException("Can not add a scan head while connected");
        if (heads.Any(h => h.SerialNumber == serialNumber)) throw new ArgumentException($"Scan head {serialNumber} is already in the system");
        if (heads.Any(h => h.ID == id)) throw new ArgumentException($"Scan head id {id} is already in use");
        var head = new ScanHead(this, serialNumber, id);
        heads.Add(head);
        return head;
    }

    public void RemoveScanHead(ScanHead head)
    {
        if (IsConnected) throw new InvalidOperationException("Can not remove a scan head while connected");
        heads.Remove(head);
    }

    public void RemoveAllScanHeads()
    {
        if (IsConnected) throw new InvalidOperationException("Can not remove scan heads while connected");
        heads.Clear();
    }

    /// <summary>The devices that answer on the network.</summary>
    public IReadOnlyList<DiscoveredDevice> DiscoverDevices() => SimulatedNetwork.Devices();

    /// <summary>Connects every head that answers; answers the heads that did not.</summary>
    public List<ScanHead> Connect(TimeSpan timeout)
    {
        if (IsConnected) throw new InvalidOperationException("Already connected");
        var failed = heads.Where(h => SimulatedNetwork.Find(h.SerialNumber) == null).ToList();
        var old = heads.Except(failed).FirstOrDefault(h => !h.Version.IsAtLeast(15, 0, 0));
        if (old != null) throw new VersionCompatibilityException($"Scan head {old.SerialNumber} firmware {old.Version} is older than 15.0.0");
        foreach (var head in heads.Except(failed)) head.IsConnected = true;
        IsConnected = failed.Count == 0 || failed.Count < heads.Count;
        return failed;
    }

    public void Disconnect()
    {
        StopScanning();
        foreach (var head in heads) head.IsConnected = false;
        IsConnected = false;
    }

    public void ClearPhaseTable() => phases.Clear();

    public void AddPhase() => phases.Add(new());

    /// <summary>Adds the head's camera, with the laser it sees first, to the last phase.</summary>
    public void AddPhaseElement(uint id, Camera camera) => AddElement(id, camera, null);

    /// <summary>Adds the head's laser, with the camera that sees it, to the last phase.</summary>
    public void AddPhaseElement(uint id, Laser laser) => AddElement(id, null, laser);

    private void AddElement(uint id, Camera? camera, Laser? laser)
    {
        if (phases.Count == 0) throw new InvalidOperationException("Add a phase first");
        var head = heads.FirstOrDefault(h => h.ID == id) ?? throw new ArgumentException($"No scan head with id {id}");
        if (!head.CameraLaserPairs.Any(p => p.Camera == (camera ?? p.Camera) && p.Laser == (laser ?? p.Laser)))
        {
            throw new ArgumentException($"Scan head {id} has no {(object)camera ?? laser}");
        }
        phases[^1].Add((id, camera, laser));
    }

    internal List<CameraLaserPair> ElementsOf(ScanHead head) => !IsScanning ? null : phases
        .SelectMany(phase => phase.Where(e => e.id == head.ID))
        .Select(e => head.CameraLaserPairs.First(p => p.Camera == (e.camera ?? p.Camera) && p.Laser == (e.laser ?? p.Laser)))
        .ToList();

    /// <summary>Each phase takes the longest laser-on time of its heads plus 100 µs to read out.</summary>
    public uint GetMinScanPeriod()
    {
        if (!IsConnected) throw new InvalidOperationException("Not connected");
        return (uint)phases.Sum(phase => phase.Select(e => heads.First(h => h.ID == e.id).Configuration.MaxLaserOnTimeUs).DefaultIfEmpty(0u).Max() + 100);
    }

    public void StartScanning(uint periodUs, DataFormat dataFormat = DataFormat.XYBrightnessFull, ScanningMode mode = ScanningMode.Profile)
    {
        if (!IsConnected) throw new InvalidOperationException("Not connected");
        if (IsScanning) throw new InvalidOperationException("Already scanning");
        if (phases.All(p => p.Count == 0)) throw new InvalidOperationException("The phase table is empty");
        if (periodUs < GetMinScanPeriod()) throw new ArgumentException($"Scan period {periodUs} µs is below the minimum {GetMinScanPeriod()} µs");
        PeriodUs = periodUs;
        Format = dataFormat;
        foreach (var head in heads) head.ResetProfiles();
        scanClock.Restart();
        IsScanning = true;
    }

    /// <summary>
    /// In this stub, profiles fall due by elapsed time alone: each whole scan period since
    /// StartScanning counts as one cycle, so 2,500 µs at a 1,000 µs period gives 2 cycles. The real
    /// system instead hands out profiles as the heads send them over the network.
    /// </summary>
    internal long CyclesDone() => (long)(scanClock.Elapsed.TotalMicroseconds / PeriodUs);

    public void StopScanning()
    {
        IsScanning = false;
        scanClock.Stop();
    }

    public void Dispose()
    {
        Disconnect();
        GC.SuppressFinalize(this);
    }
}
