// Stand-in for the scan head device API (CyreTo.Pinchot): a plain simulated scan head. It sees one
// flat board across its cameras and reports it through its window, alignment and orientation.
using System.Net;

namespace CyreTo.Pinchot;

/// <summary>One simulated scan head.</summary>
public class ScanHead : IDisposable
{
    private readonly ScanSystem system;
    private readonly Dictionary<CameraLaserPair, AlignmentParameters> alignments = new();
    private readonly Dictionary<CameraLaserPair, ScanWindow> windows = new();
    private ScanHeadOrientation orientation = ScanHeadOrientation.CableIsUpstream;
    private long profilesTaken;

    /// <summary>A head known by its address alone, e.g. to restart it.</summary>
    public ScanHead() => Version = new ScanHeadVersionInformation();

    internal ScanHead(ScanSystem system, uint serial, uint id)
    {
        this.system = system;
        SerialNumber = serial;
        ID = id;
        DiscoveredDevice device = SimulatedNetwork.Find(serial);
        Type = device?.Product ?? ProductType.Unknown;
        Version = device?.Version ?? new ScanHeadVersionInformation();
        IpAddress = device?.IpAddress;
        CameraLaserPairs = Layout(Type);
        Cameras = CameraLaserPairs.Select(p => p.Camera).Distinct().OrderBy(c => c).ToList();
        Lasers = CameraLaserPairs.Select(p => p.Laser).Distinct().OrderBy(l => l).ToList();
        Specification = new ScanHeadSpecification { NumberOfCameras = (uint)Cameras.Count(), NumberOfLasers = (uint)Lasers.Count() };
        SetAlignment(0, 0, 0);
        SetWindow(ScanWindow.CreateScanWindowRectangular(30 * system.Scale, -30 * system.Scale, -30 * system.Scale, 30 * system.Scale));
    }

    /// <summary>The camera/laser pairs of each product.</summary>
    private static List<CameraLaserPair> Layout(ProductType type)
    {
        IEnumerable<(Camera, Laser)> pairs = type switch
        {
            ProductType.JS50WX => new[] { (Camera.A, Laser.Laser1), (Camera.B, Laser.Laser1) },
            ProductType.JS50WSC or ProductType.JS50MX => new[] { (Camera.A, Laser.Laser1) },
            ProductType.JS50X6B20 or ProductType.JS50X6B30 =>
                Enumerable.Range(1, 6).Select(l => (l <= 3 ? Camera.B : Camera.A, (Laser)l)),
            ProductType.JS50Z820 or ProductType.JS50Z830 =>
                Enumerable.Range(1, 8).Select(l => (l <= 4 ? Camera.B : Camera.A, (Laser)l)),
            _ => Array.Empty<(Camera, Laser)>()
        };
        return pairs.Select(p => new CameraLaserPair(p.Item1, p.Item2)).ToList();
    }

    public uint ID { get; }
    public uint SerialNumber { get; }
    public ProductType Type { get; }
    public ScanHeadVersionInformation Version { get; }
    public IPAddress IpAddress { get; set; }
    public IEnumerable<Camera> Cameras { get; } = Array.Empty<Camera>();
    public IEnumerable<Laser> Lasers { get; } = Array.Empty<Laser>();
    public IEnumerable<CameraLaserPair> CameraLaserPairs { get; } = Array.Empty<CameraLaserPair>();
    public ScanHeadSpecification Specification { get; }
    public ScanHeadConfiguration Configuration { get; private set; } = new();
    public IReadOnlyDictionary<CameraLaserPair, AlignmentParameters> Alignments => alignments;
    public IReadOnlyDictionary<CameraLaserPair, ScanWindow> Windows => windows;
    internal bool IsConnected { get; set; }

    /// <summary>Setting it keeps every pair's roll and shift and changes their orientation.</summary>
    public ScanHeadOrientation Orientation
    {
        get => orientation;
        set
        {
            orientation = value;
            foreach (var pair in alignments.Keys.ToList())
            {
                var a = alignments[pair];
                alignments[pair] = new AlignmentParameters(a.Roll, a.ShiftX, a.ShiftY, value);
            }
        }
    }

    /// <summary>Takes a copy of the configuration.</summary>
    public void Configure(ScanHeadConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        NotWhileScanning();
        Configuration = configuration.Clone();
    }

    /// <summary>Sets the same alignment on every camera/laser pair.</summary>
    public void SetAlignment(double rollDegrees, double shiftX, double shiftY)
    {
        NotWhileScanning();
        foreach (var pair in CameraLaserPairs)
        {
            alignments[pair] = new AlignmentParameters(rollDegrees, shiftX, shiftY, orientation);
        }
    }

    /// <summary>Sets the same window on every camera/laser pair.</summary>
    public void SetWindow(ScanWindow window)
    {
        ArgumentNullException.ThrowIfNull(window);
        NotWhileScanning();
        foreach (var pair in CameraLaserPairs)
        {
            windows[pair] = window;
        }
    }

    private void NotWhileScanning()
    {
        if (system?.IsScanning == true) throw new InvalidOperationException("Not allowed while scanning");
    }

    private void RequireConnection()
    {
        if (!IsConnected) throw new InvalidOperationException($"Scan head {SerialNumber} is not connected");
    }

    /// <summary>True when the firmware is at least major.minor.patch.</summary>
    public bool IsVersionCompatible(int major, int minor, int patch) => Version.IsAtLeast(major, minor, patch);

    /// <summary>An image with the lasers off.</summary>
    public CameraImage GetDiagnosticCameraImage(Camera camera, uint cameraExposureUs, DiagnosticImageType imageDataType) =>
        Image(camera, null, cameraExposureUs, 0);

    /// <summary>An image with <paramref name="laser"/> on for <paramref name="laserOnTimeUs"/>.</summary>
    public CameraImage GetDiagnosticCameraImage(Camera camera, uint cameraExposureUs, Laser laser, uint laserOnTimeUs, DiagnosticImageType imageDataType = DiagnosticImageType.Diagnostic) =>
        Image(camera, laser, cameraExposureUs, laserOnTimeUs);

    private CameraImage Image(Camera camera, Laser? laser, uint exposureUs, uint laserOnTimeUs)
    {
        RequireConnection();
        NotWhileScanning();
        if (!Cameras.Contains(camera)) throw new ArgumentException($"Scan head {SerialNumber} has no camera {camera}");
        int rows = (int)Specification.MaxCameraRows, columns = (int)Specification.MaxCameraColumns;
        var data = new byte[rows * columns];
        byte background = (byte)Math.Min(200, exposureUs / 1000);
        Array.Fill(data, background);
        var peaks = new ImagePeak[columns];
        if (laser != null && laserOnTimeUs > 0 && CameraLaserPairs.Contains(new CameraLaserPair(camera, laser.Value)))
        {
            // The board is level, so its line lies on one row; brighter for a longer laser-on time.
            // A camera that does not see the laser gives an image without the line.
            int row = rows / 2 + ((int)camera - 1) * 40 + (int)laser.Value * 8;
            int brightness = (int)Math.Min(255, 40 + laserOnTimeUs / 4);
            for (int c = 0; c < columns; c++)
            {
                data[row * columns + c] = (byte)brightness;
                peaks[c] = new ImagePeak { Subpixel = row * 32, Brightness = brightness };
            }
        }
        return new CameraImage { Camera = camera, Laser = laser ?? default, Data = data, Peaks = peaks };
    }

    /// <summary>Rails of the supply and the power they draw together.</summary>
    public PowerData GetPowerData()
    {
        RequireConnection();
        double[] volts = { 24.0, 12.0, 5.0, 3.3 };
        double[] amps = { 0.25, 0.1 * Cameras.Count(), 0.02 * Lasers.Count(), 0.3 };
        return new PowerData(volts, amps, volts.Zip(amps, (v, a) => v * a).Sum());
    }

    /// <summary>Camera, mainboard and supply temperatures.</summary>
    public TemperatureData GetTemperatureData()
    {
        RequireConnection();
        return new TemperatureData(Cameras.Select(c => 38.0 + (int)c).ToArray(), 41.5, 36.0, 22.0);
    }

    /// <summary>Ids made from the serial number.</summary>
    public UuidData GetUuids()
    {
        RequireConnection();
        Guid Make(int part) => new((int)SerialNumber, (short)part, 0, new byte[8]);
        return new UuidData(Cameras.Select(c => Make((int)c)).ToArray(), Make(0));
    }

    /// <summary>One mapple per camera/laser pair, and the shift marker while the shift is on.</summary>
    public MappleList GetMappleList()
    {
        RequireConnection();
        var names = CameraLaserPairs.Select(p => $"{SerialNumber}_{p.Camera}_{p.Laser}.mapple").ToList();
        if (SimulatedNetwork.GetCorrectionShift(SerialNumber)) names.Add("ENABLE_CORRECTION_SHIFT");
        return new MappleList(names.ToArray());
    }

    public IntrinsicCorrectionShift GetIntrinsicCorrectionShift()
    {
        RequireConnection();
        return new IntrinsicCorrectionShift(SimulatedNetwork.GetCorrectionShift(SerialNumber));
    }

    /// <summary>Turns the intrinsic correction shift on or off; it applies after a restart.</summary>
    public void SetIntrinsicCorrectionShift(bool enabled)
    {
        RequireConnection();
        SimulatedNetwork.SetCorrectionShift(SerialNumber, enabled);
    }

    /// <summary>Restarts the scan server of the head at <see cref="IpAddress"/>.</summary>
    public void RestartServer()
    {
        if (IpAddress == null) throw new InvalidOperationException("The scan head has no IP address");
        SimulatedNetwork.Restart(IpAddress);
    }

    /// <summary>Waits for the next profile of this head while scanning.</summary>
    public IProfile TakeNextProfile()
    {
        IProfile profile = null;
        while (!TryTakeNextProfile(ref profile))
        {
            if (system?.IsScanning != true) throw new InvalidOperationException("Not scanning");
            Thread.Sleep(1);
        }
        return profile;
    }

    /// <summary>Gives the next profile if one is due, without waiting.</summary>
    public bool TryTakeNextProfile(ref IProfile profile)
    {
        var elements = system?.ElementsOf(this);
        if (elements == null || elements.Count == 0) return false;
        long due = system.CyclesDone() * elements.Count;
        if (profilesTaken >= due) return false;
        var pair = elements[(int)(profilesTaken % elements.Count)];
        profilesTaken++;
        profile = MakeProfile(pair);
        return true;
    }

    internal void ResetProfiles() => profilesTaken = 0;

    /// <summary>The board at height 10 (inches, or the same in mm) seen by one pair; its camera points are in thousandths.</summary>
    private IProfile MakeProfile(CameraLaserPair pair)
    {
        int step = system.Format switch
        {
            DataFormat.XYBrightnessHalf or DataFormat.XYHalf => 2,
            DataFormat.XYBrightnessQuarter or DataFormat.XYQuarter => 4,
            _ => 1
        };
        bool brightness = system.Format is DataFormat.XYBrightnessFull or DataFormat.XYBrightnessHalf or DataFormat.XYBrightnessQuarter;
        int columns = (int)Specification.MaxCameraColumns / step;
        double scale = system.Scale * AlignmentParameters.CameraUnitsPerMillUnit, from = pair.Camera == Camera.A ? -15 : -5;
        var alignment = alignments[pair];
        var window = windows[pair];
        var points = new Point2D[columns];
        for (int c = 0; c < columns; c++)
        {
            var camera = new Point2D((from + 20.0 * c / columns) * scale, 10 * scale, brightness ? 100 + (int)Configuration.DefaultLaserOnTimeUs / 10 : 0);
            var mill = alignment.CameraToMill(camera);
            points[c] = window.Contains(mill) ? mill : new Point2D(double.NaN, double.NaN, 0);
        }
        return new Profile
        {
            ScanHeadID = ID, Camera = pair.Camera, Laser = pair.Laser, LaserOnTimeUs = (ushort)Configuration.DefaultLaserOnTimeUs,
            RawPoints = points
        };
    }

    public void Dispose() => GC.SuppressFinalize(this);
}
