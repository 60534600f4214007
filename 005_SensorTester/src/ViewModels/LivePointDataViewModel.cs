/*
 * Plots the newest profile points of every head, camera and laser on one scatter chart.
 * HandleAsync stores profiles only in Data mode, keeping just the latest per head, camera and
 * laser. A 100 ms dispatcher timer then copies those into the matching series, updates the head
 * info view, optionally draws least-squares lines and clears the stored profiles. Configure must
 * run first, because it builds the series the refresh looks up by those same keys, and it also
 * draws each head's window constraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using CyreTo.Pinchot;
using FennoRo;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System.Threading;
using System.Threading.Tasks;
using OxyPlot.Annotations;
using SensorTester.Models;

namespace SensorTester.ViewModels;

public class LivePointDataViewModel : Screen,
    IHandle<IProfile>, IHandle<ScanMode>
{
    public HeadInfoViewModel Info { get; }

    public PlotModel LiveDataPlotModel { get; set; }
    public ScanMode CurrentMode { get; set; }

    public LivePointDataViewModel(IEventAggregator eventAggregator, HeadInfoViewModel info)
    {
        // A null aggregator is tolerated; the view then receives no profiles or mode changes.
        eventAggregator?.Subscribe(this);

        Info = info;

        SetupPlot();

        // A DispatcherTimer raises Tick on the dispatcher thread it was created on, so RefreshPlot
        // changes the plot model there. It starts at once and runs for the life of the object.
        dispatcherTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 100)};
        dispatcherTimer.Tick += RefreshPlot;
        dispatcherTimer.Start();
    }

    /// <summary>
    /// Ordinary least squares for y = m*x + b from running sums. The numerator and denominator are
    /// the usual formula with both signs flipped, so the signs cancel. For (0,1),(1,3),(2,5):
    /// sumX=3, sumY=9, sumXy=13, sumXx=5, n=3, denom=-6, giving m=(27-39)/-6=2 and b=(39-45)/-6=1.
    /// If every X is equal, denom is 0 and m and b come out infinite or NaN. The return value is
    /// the square root of the summed squared residuals.
    /// </summary>
    private static double LeastSquaresFit(IEnumerable<Point2D> points, out double m, out double b)
    {
        double sumX = 0;
        double sumY = 0;
        double sumXy = 0;
        double sumXx = 0;
        foreach (var coord in points)
        {
            sumX += coord.X;
            sumY += coord.Y;
            sumXy += coord.X * coord.Y;
            sumXx += coord.X * coord.X;
        }

        var denom = sumX * sumX - points.Count() * sumXx;
        m = 1 / denom * (sumX * sumY - points.Count() * sumXy);
        b = 1 / denom * (sumX * sumXy - sumXx * sumY);

        double sumSquaredResiduals = 0;
        foreach (var coord in points)
        {
            var dist = coord.Y - (m * coord.X + b);
            sumSquaredResiduals += dist * dist;
        }
        return Math.Sqrt(sumSquaredResiduals);
    }

    public Task HandleAsync(IProfile? message, CancellationToken cancellationToken)
    {
        // The mode check runs before the null check, so outside Data mode even a null message
        // returns quietly.
        if (CurrentMode != ScanMode.Data)
        {
            return Task.CompletedTask;
        }

        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        // Profiles arrive on the publisher's thread while the UI timer reads and clears them, so
        // both hold the lock.
        lock (latestProfiles)
        {
            if (!latestProfiles.ContainsKey(message.ScanHeadID))
            {
                latestProfiles[message.ScanHeadID] = new Dictionary<Camera, Dictionary<Laser, IProfile>>();
            }

            if (!latestProfiles[message.ScanHeadID].ContainsKey(message.Camera))
            {
                latestProfiles[message.ScanHeadID][message.Camera] = new Dictionary<Laser, IProfile>();
            }

            // This overwrites any profile not yet drawn for the same head, camera and laser, so
            // between ticks only the newest one survives.
            latestProfiles[message.ScanHeadID][message.Camera][message.Laser] = message;
        }

        return Task.CompletedTask;
    }

    public void Configure(IEnumerable<ScanHead> scanHeads)
    {
        if (scanHeads == null)
        {
            throw new ArgumentNullException(nameof(scanHeads));
        }

        Info.Configure(scanHeads);
        LiveDataPlotModel.Annotations.Clear();
        LiveDataPlotModel.Series.Clear();
        // The new series map is built separately and only replaces activeSeries once every series
        // and annotation has been added.
        var newActiveSeries = new Dictionary<uint, Dictionary<Camera, Dictionary<Laser, ScatterSeries>>>();
        foreach (var head in scanHeads)
        {
            newActiveSeries.Add(head.ID, new Dictionary<Camera, Dictionary<Laser, ScatterSeries>>());
            foreach (var cam in head.Cameras)
            {
                newActiveSeries[head.ID][cam] = new Dictionary<Laser, ScatterSeries>();
                foreach (var laser in head.Lasers)
                {
                    // Only pairs listed in the head's CameraLaserPairs get a series. A profile for
                    // any other pair would find no entry when the plot refreshes.
                    if (!head.CameraLaserPairs.Contains(new CameraLaserPair(cam, laser)))
                    {
                        continue;
                    }

                    OxyColor color;
                    // With several lasers, the color follows the laser. With one laser but several
                    // heads, it follows head ID and camera. Otherwise it follows the camera.
                    if (head.Lasers.Count() > 1)
                    {
                        color = OxyColorGenerator.GetColor((int)laser - 1, 0);
                    }
                    else if (scanHeads.Count() > 1)
                    {
                        color = OxyColorGenerator.GetColor((int)head.ID, (int)cam - 1);
                    }
                    else
                    {
                        color = OxyColorGenerator.GetColor((int)cam - 1, 0);
                    }
                    var newSeries = new ScatterSeries
                    {
                        MarkerType = MarkerType.Cross,
                        MarkerSize = 2,
                        MarkerFill = color,
                        MarkerStroke = color,
                        Title = $"Head {head.ID} - {cam} - {laser}"
                    };

                    newActiveSeries[head.ID][cam][laser] = newSeries;
                    LiveDataPlotModel.Series.Add(newSeries);
                }
            }

            // Only the first window's constraints are drawn, and First throws if a head has none.
            // Setting head length and width to 0 turns each arrow into a plain segment in the
            // head's color.
            foreach (var (start, end) in head.Windows.First().Value.Constraints)
            {
                LiveDataPlotModel.Annotations.Add(new ArrowAnnotation
                {
                    StartPoint = new DataPoint(start.X, start.Y),
                    EndPoint = new DataPoint(end.X, end.Y),
                    Color = OxyColorGenerator.GetColor((int)head.ID),
                    StrokeThickness = 1,
                    HeadLength = 0,
                    HeadWidth = 0
                });
            }
        }

        activeSeries = newActiveSeries;
        // Passing false redraws the chart without re-reading series data. The new series are still
        // empty at this point.
        LiveDataPlotModel.InvalidatePlot(false);
    }

    public Task HandleAsync(ScanMode message, CancellationToken cancellationToken)
    {
        CurrentMode = message;
        return Task.CompletedTask;
    }

    private void RefreshPlot(object sender, EventArgs e)
    {
        if (latestProfiles == null)
        {
            return;
        }

        // Last refresh's fit lines go; new ones are drawn below while ShowLsf is set.
        foreach (var fit in LiveDataPlotModel.Annotations.Where(a => Equals(a.Tag, nameof(LeastSquaresFit))).ToList())
        {
            LiveDataPlotModel.Annotations.Remove(fit);
        }

        lock (latestProfiles)
        {
            foreach (var headId in latestProfiles.Keys)
            {
                foreach (var cam in latestProfiles[headId].Keys)
                {
                    foreach (var laser in latestProfiles[headId][cam].Keys)
                    {
                        var validPoints = latestProfiles[headId][cam][laser].GetValidXYPoints();
                        // This lookup throws unless Configure built a series for this head, camera
                        // and laser.
                        activeSeries[headId][cam][laser].Points.Clear();
                        activeSeries[headId][cam][laser].Points.AddRange(validPoints.Select(q => new ScatterPoint(q.X, q.Y, double.NaN, q.Brightness, null)));
                        Info.Update(latestProfiles[headId][cam][laser]);
                        // A fit needs at least two points. The residual figure is discarded, and
                        // the line takes the series' marker color.
                        if (ShowLsf && validPoints.Count() > 1)
                        {
                            LeastSquaresFit(validPoints, out double m, out double b);
                            LiveDataPlotModel.Annotations.Add(new LineAnnotation { Slope = m, Intercept = b, Tag = nameof(LeastSquaresFit), Color = activeSeries[headId][cam][laser].MarkerFill });
                        }
                    }

                    // Clearing after drawing means a series keeps showing its last points until a
                    // new profile for it arrives.
                    latestProfiles[headId][cam].Clear();
                }
            }
        }

        // Passing true makes OxyPlot re-read the series points before redrawing.
        LiveDataPlotModel.InvalidatePlot(true);
    }

    private void SetupPlot()
    {
        LiveDataPlotModel = new PlotModel
        {
            PlotType = PlotType.Cartesian,
            IsLegendVisible = true
        };
        LiveDataPlotModel.Legends.Add(new Legend {LegendTitle = "Legend", LegendPosition = LegendPosition.RightTop});
        LiveDataPlotModel.Background = OxyColor.FromArgb(120, 230, 230, 230);

        // Both axes are fixed from -30 to 30, so points outside that square start off-screen.
        LiveDataPlotModel.Axes.Add(new LinearAxis {
            Title = "Mill X Position (inches)",
            Position = AxisPosition.Bottom,
            Minimum = -30,
            Maximum = 30,
            MajorGridlineStyle = LineStyle.Solid,
            MajorGridlineColor = OxyColor.FromArgb(60, 100, 100, 100),
            MinorGridlineStyle = LineStyle.Solid,
            MinorGridlineColor = OxyColor.FromArgb(20, 100, 100, 100)
        });

        LiveDataPlotModel.Axes.Add(new LinearAxis
        {
            Title = "Mill Y Position (inches)",
            Minimum = -30,
            Maximum = 30,
            Position = AxisPosition.Left,
            TickStyle = TickStyle.None,
            MajorGridlineStyle = LineStyle.Solid,
            MajorGridlineColor = OxyColor.FromArgb(60, 100, 100, 100),
            MinorGridlineStyle = LineStyle.Solid,
            MinorGridlineColor = OxyColor.FromArgb(20, 100, 100, 100)
        });
    }

    public bool ShowLsf { get; set; }

    /// <summary>
    /// Keyed by head ID, then camera, then laser, holding the newest undrawn profile. It is also
    /// the lock object shared by the publisher and the timer.
    /// </summary>
    private readonly Dictionary<uint, Dictionary<Camera, Dictionary<Laser, IProfile>>> latestProfiles = new();
    /// <summary>
    /// Has the same shape, but holds the plot series. Configure replaces the whole map at once.
    /// </summary>
    private Dictionary<uint, Dictionary<Camera, Dictionary<Laser, ScatterSeries>>> activeSeries;
    private readonly DispatcherTimer dispatcherTimer;
}
