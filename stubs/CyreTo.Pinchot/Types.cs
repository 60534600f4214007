// Stand-in for the scan head device API (CyreTo.Pinchot), which cannot be had here: the value
// types and enums that the parts call. A device is not rebuilt; see SimulatedNetwork.
using System.ComponentModel;

namespace CyreTo.Pinchot;

/// <summary>Scan head products. Unspecified is another name for Unknown.</summary>
public enum ProductType
{
    Unknown = 0,
    Unspecified = Unknown,
    [Description("JS-50 WX")] JS50WX,
    [Description("JS-50 WSC")] JS50WSC,
    [Description("JS-50 MX")] JS50MX,
    [Description("JS-50 X6B 20")] JS50X6B20,
    [Description("JS-50 X6B 30")] JS50X6B30,
    [Description("JS-50 Z8 20")] JS50Z820,
    [Description("JS-50 Z8 30")] JS50Z830,
}

/// <summary>Cameras of a head; the first is 1.</summary>
public enum Camera { A = 1, B = 2 }

/// <summary>Lasers of a head; the first is 1.</summary>
public enum Laser { Laser1 = 1, Laser2, Laser3, Laser4, Laser5, Laser6, Laser7, Laser8 }

/// <summary>Which way the head's cable points along the mill.</summary>
public enum ScanHeadOrientation { CableIsUpstream, CableIsDownstream }

/// <summary>Point data format of profiles: every, every second or every fourth column.</summary>
public enum DataFormat { XYBrightnessFull, XYBrightnessHalf, XYBrightnessQuarter, XYFull, XYHalf, XYQuarter }

/// <summary>What scanning produces.</summary>
public enum ScanningMode { Profile }

/// <summary>Units of the points and alignment values.</summary>
public enum ScanSystemUnits { Inches, Millimeters }

/// <summary>Kinds of diagnostic camera image.</summary>
public enum DiagnosticImageType { Diagnostic, RawLaserOn, RawLaserOff, Unknown }

/// <summary>A point in scan system units with its brightness.</summary>
public struct Point2D
{
    public Point2D(double x, double y, int brightness)
    {
        X = x;
        Y = y;
        Brightness = brightness;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public int Brightness { get; set; }
}

/// <summary>A camera and the laser it sees, compared by value.</summary>
public readonly record struct CameraLaserPair(Camera Camera, Laser Laser);

/// <summary>Firmware version of a head.</summary>
public class ScanHeadVersionInformation
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Patch { get; set; }

    /// <summary>Parses "major.minor.patch".</summary>
    public static ScanHeadVersionInformation Parse(string text)
    {
        int[] parts = text.Split('.').Select(int.Parse).ToArray();
        return new ScanHeadVersionInformation { Major = parts[0], Minor = parts[1], Patch = parts[2] };
    }

    /// <summary>True when this version is at least major.minor.patch.</summary>
    public bool IsAtLeast(int major, int minor, int patch) =>
        (Major, Minor, Patch).CompareTo((major, minor, patch)) >= 0;

    public override string ToString() => $"{Major}.{Minor}.{Patch}";
}

/// <summary>The head's firmware is older than this API supports.</summary>
public class VersionCompatibilityException : Exception
{
    public VersionCompatibilityException(string message) : base(message) { }
}

/// <summary>Roll (degrees), shift and orientation that map camera points onto the mill.</summary>
public class AlignmentParameters
{
    public AlignmentParameters(double roll, double shiftX, double shiftY, ScanHeadOrientation orientation)
    {
        Roll = roll;
        ShiftX = shiftX;
        ShiftY = shiftY;
        Orientation = orientation;
    }

    public double Roll { get; }
    public double ShiftX { get; }
    public double ShiftY { get; }
    public ScanHeadOrientation Orientation { get; }

    private int Sign => Orientation == ScanHeadOrientation.CableIsUpstream ? -1 : 1;

    /// <summary>Camera points are in thousandths of the mill unit.</summary>
    internal const double CameraUnitsPerMillUnit = 1000;

    /// <summary>Scales to the mill unit, mirrors X for a cable upstream, rotates by Roll, then shifts.</summary>
    public Point2D CameraToMill(Point2D p)
    {
        double r = Roll * Math.PI / 180, x = p.X * Sign / CameraUnitsPerMillUnit, y = p.Y / CameraUnitsPerMillUnit;
        return new Point2D(x * Math.Cos(r) - y * Math.Sin(r) + ShiftX, x * Math.Sin(r) + y * Math.Cos(r) + ShiftY, p.Brightness);
    }

    /// <summary>The inverse of <see cref="CameraToMill"/>.</summary>
    public Point2D MillToCamera(Point2D p)
    {
        double r = Roll * Math.PI / 180, dx = p.X - ShiftX, dy = p.Y - ShiftY;
        return new Point2D((dx * Math.Cos(r) + dy * Math.Sin(r)) * Sign * CameraUnitsPerMillUnit, (-dx * Math.Sin(r) + dy * Math.Cos(r)) * CameraUnitsPerMillUnit, p.Brightness);
    }
}

/// <summary>A rectangular region of the mill that a head reports points in.</summary>
public class ScanWindow
{
    private ScanWindow(IReadOnlyList<Point2D> vertices) => Vertices = vertices;

    /// <summary>Top-left, top-right, bottom-right, bottom-left.</summary>
    public IReadOnlyList<Point2D> Vertices { get; }

    /// <summary>The edges, each from one vertex to the next.</summary>
    public IEnumerable<(Point2D start, Point2D end)> Constraints =>
        Vertices.Select((v, i) => (v, Vertices[(i + 1) % Vertices.Count]));

    /// <summary>A window between the given limits; top above bottom, left of right.</summary>
    public static ScanWindow CreateScanWindowRectangular(double top, double bottom, double left, double right)
    {
        if (top <= bottom) throw new ArgumentException("Window top must be above its bottom");
        if (left >= right) throw new ArgumentException("Window left must be left of its right");
        return new ScanWindow(new[] { new Point2D(left, top, 0), new Point2D(right, top, 0), new Point2D(right, bottom, 0), new Point2D(left, bottom, 0) });
    }

    /// <summary>True when the point lies inside or on the window.</summary>
    public bool Contains(Point2D p) =>
        p.X >= Vertices[0].X && p.X <= Vertices[1].X && p.Y <= Vertices[0].Y && p.Y >= Vertices[2].Y;
}

/// <summary>Thresholds, laser-on times and exposure of a head.</summary>
public class ScanHeadConfiguration
{
    public uint LaserDetectionThreshold { get; set; } = 120;
    public uint SaturationThreshold { get; set; } = 800;
    public uint SaturationPercentage { get; set; } = 30;
    public uint MinLaserOnTimeUs { get; private set; } = 100;
    public uint DefaultLaserOnTimeUs { get; private set; } = 500;
    public uint MaxLaserOnTimeUs { get; private set; } = 1000;
    public uint DefaultCameraExposureTimeUs { get; set; } = 10000;

    /// <summary>Sets the laser-on times; they must be ordered min &lt;= default &lt;= max.</summary>
    public void SetLaserOnTime(uint minUs, uint defaultUs, uint maxUs)
    {
        if (minUs > defaultUs || defaultUs > maxUs)
        {
            throw new ArgumentException($"Laser on times must be ordered: {minUs} <= {defaultUs} <= {maxUs}");
        }
        (MinLaserOnTimeUs, DefaultLaserOnTimeUs, MaxLaserOnTimeUs) = (minUs, defaultUs, maxUs);
    }

    internal ScanHeadConfiguration Clone() => (ScanHeadConfiguration)MemberwiseClone();
}

/// <summary>Fixed properties of a head's product.</summary>
public class ScanHeadSpecification
{
    public uint NumberOfCameras { get; init; }
    public uint NumberOfLasers { get; init; }
    public uint MaxCameraRows { get; init; } = 1088;
    public uint MaxCameraColumns { get; init; } = 1456;
    public uint MinCameraExposureUs { get; init; } = 15;
    public uint MaxCameraExposureUs { get; init; } = 2000000;
}

/// <summary>Supply voltages, currents and power draw.</summary>
public record PowerData(double[] VoltageRails, double[] CurrentRails, double Power);

/// <summary>Temperatures in °C and humidity in %.</summary>
public record TemperatureData(double[] Cameras, double Mainboard, double PS, double MainboardHumidity);

/// <summary>Unique ids of the cameras and the mainboard.</summary>
public record UuidData(Guid[] Camera, Guid Mainboard);

/// <summary>The mapple files stored on a head.</summary>
public record MappleList(string[] Mapples);

/// <summary>Whether the intrinsic correction shift is applied.</summary>
public record IntrinsicCorrectionShift(bool Enabled);

/// <summary>One laser line peak in an image column.</summary>
public struct ImagePeak
{
    /// <summary>Row of the peak in 1/32 pixel.</summary>
    public int Subpixel { get; init; }
    public int Brightness { get; init; }
}

/// <summary>A grey image of one camera, row after row, with its laser peaks per column.</summary>
public class CameraImage
{
    public Camera Camera { get; init; }
    public Laser Laser { get; init; }
    public byte[] Data { get; init; }
    internal ImagePeak[] Peaks { get; init; } = Array.Empty<ImagePeak>();

    public int PeaksLength => Peaks.Length;

    /// <summary>The peak of column <paramref name="column"/>, or null where the column has none.</summary>
    public ImagePeak? GetPeak(int column) => Peaks[column].Brightness > 0 ? Peaks[column] : null;
}

/// <summary>One profile: the points one camera saw of one laser line.</summary>
public interface IProfile
{
    uint ScanHeadID { get; }
    Camera Camera { get; }
    Laser Laser { get; }
    ushort LaserOnTimeUs { get; }
    uint ValidPointCount { get; }

    /// <summary>All points, invalid ones as NaN.</summary>
    Point2D[] RawPoints { get; }

    /// <summary>The points that hold a measurement.</summary>
    IEnumerable<Point2D> GetValidXYPoints();
}

internal class Profile : IProfile
{
    public uint ScanHeadID { get; init; }
    public Camera Camera { get; init; }
    public Laser Laser { get; init; }
    public ushort LaserOnTimeUs { get; init; }
    public Point2D[] RawPoints { get; init; }
    public uint ValidPointCount => (uint)GetValidXYPoints().Count();
    public IEnumerable<Point2D> GetValidXYPoints() => RawPoints.Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y));
}
