/*
 * Tests SensorTester's models and view models without running WPF. This covers the alignment math
 * on hand-made profiles, reading and scoring fixture files, the phase editor's reaction to heads
 * being added and removed, and the image and profile distributors running against simulated heads
 * set up by Heads. Caliburn.Micro's IoC.GetInstance and PlatformProvider.Current are global, so
 * tests replace them. The UI-thread test restores the platform provider afterwards.
 */
using Caliburn.Micro;
using CyreTo.Pinchot;
using SensorTester.Models;
using SensorTester.Models.AutoAlignment;
using SensorTester.ViewModels;
using Xunit;

namespace CyreTo.Tests;

/// <summary>Q4, Q6, Q7, Q8: the plain logic of SensorTester (WPF itself does not run here).</summary>
public class SensorTesterTests
{
    /// <summary>
    /// A minimal IProfile whose valid points are exactly RawPoints; every other member is fixed.
    /// </summary>
    private sealed class PointsProfile : IProfile
    {
        public uint ScanHeadID => 0;
        public Camera Camera => Camera.A;
        public Laser Laser => Laser.Laser1;
        public ushort LaserOnTimeUs => 0;
        public uint ValidPointCount => (uint)RawPoints.Length;
        public Point2D[] RawPoints { get; init; }
        public IEnumerable<Point2D> GetValidXYPoints() => RawPoints;
    }

    [Fact]
    public void AlignmentValuesRotateAndApplyAsTheirCommentsSay()
    {
        var values = new AutoAlignmentValues(1, 0, 0);
        // The angle is given in radians and Roll reports degrees. Rotating (1, 0) by pi/2 about
        // the origin gives (0, 1) and a roll of 90.
        values.ChangeRollAboutPoint(Math.PI / 2, 0, 0);
        Assert.Equal((0.0, 1.0, 90.0), (Math.Round(values.X, 9), Math.Round(values.Y, 9), Math.Round(values.Roll, 9)));

        var rolled = new AutoAlignmentValues(0, 0, 90) { Orientation = ScanHeadOrientation.CableIsDownstream };
        // A raw X of 1000 comes out as 1.0. The 90-degree roll then moves it onto Y, giving (0,
        // 1), and the point's value 7 passes through unchanged.
        var point = Assert.Single(rolled.ApplyAlignment(new PointsProfile { RawPoints = new[] { new Point2D(1000, 0, 7) } }));
        Assert.Equal((0.0, 1.0, 7.0), (Math.Round(point.X, 6), Math.Round(point.Y, 6), point.Value));
        var mirrored = new AutoAlignmentValues(0.5, 0, 0) { Orientation = ScanHeadOrientation.CableIsUpstream };
        // The upstream orientation flips the sign of X, so a raw X of 1000 with shift 0.5 lands at
        // -0.5.
        Assert.Equal(-0.5, Math.Round(mirrored.ApplyAlignment(new PointsProfile { RawPoints = new[] { new Point2D(1000, 0, 0) } }).Single().X, 6));
        // A null profile yields an empty sequence, not an exception.
        Assert.Empty(rolled.ApplyAlignment(null));
    }

    [Fact]
    public void FixtureFileScoresPointsOnItsFeatures()
    {
        string path = Path.GetTempFileName();
        // Lines starting with # and blank lines are skipped. A line is given by its two end
        // points, and a circle by its centre and radius.
        File.WriteAllText(path, "# fixture\nline 0 0 10.0 0\n\ncircle 20 0 5.0\n");
        // The file's dots are decimal points on a machine whose culture writes a comma.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        var fixture = AlignmentFixtureReader.ReadFromFile(path);
        System.Globalization.CultureInfo.CurrentCulture = culture;
        Assert.Equal(2, fixture.Features.Count);
        // Points (5,0) and (2,0) lie on the line and (25,0) lies on the circle of radius 5 around
        // (20,0), so the error is 0. Next, (5,3) is 3 from the line and (20,6) is 1 from the
        // circle, which gives the RMS sqrt((9+1)/2).
        Assert.Equal(0, fixture.GetError(new[] { new Point2D(5, 0, 0), new Point2D(2, 0, 0), new Point2D(25, 0, 0) }), 9);
        Assert.Equal(Math.Sqrt((9 + 1) / 2.0), fixture.GetError(new[] { new Point2D(5, 3, 0), new Point2D(20, 6, 0) }), 9);
        // A point far from the only line gives double.MaxValue instead of a distance.
        Assert.Equal(double.MaxValue, new AlignmentFixture(new[] { new LineFeature(0, 0, 10, 0) }).GetError(new[] { new Point2D(50, 50, 0) }));

        // The reader returns null for a file with no features, an unknown keyword, too few
        // numbers, or a missing file. The feature constructors throw ArgumentException for a wrong
        // count of numbers or for a value that is not a number.
        File.WriteAllText(path, "# nothing\n");
        Assert.Null(AlignmentFixtureReader.ReadFromFile(path));
        File.WriteAllText(path, "square 1 2 3\n");
        Assert.Null(AlignmentFixtureReader.ReadFromFile(path));
        File.WriteAllText(path, "line 0 0 10\n");
        Assert.Null(AlignmentFixtureReader.ReadFromFile(path));
        Assert.Null(AlignmentFixtureReader.ReadFromFile(path + ".missing"));
        Assert.Throws<ArgumentException>(() => new LineFeature("line 0 0 10"));
        Assert.Throws<ArgumentException>(() => new LineFeature("line 0 zero 10 0"));
        Assert.Throws<ArgumentException>(() => new CircleFeature("circle 1 2"));
        Assert.Throws<ArgumentException>(() => new CircleFeature("circle 1 2 r"));

        // A head aligned at shift Y 2 sees the board at mill Y 12: its refreshed profiles lie on a fixture line there.
        var (system, head) = Heads.Connected(7009, "JS50WX");
        head.SetAlignment(0, 0, 2);
        // One phase per camera means every camera fires once per cycle, giving one profile per
        // camera.
        system.ClearPhaseTable();
        foreach (var camera in head.Cameras)
        {
            system.AddPhase();
            system.AddPhaseElement(head.ID, camera);
        }
        system.StartScanning(system.GetMinScanPeriod());
        // Profiles are keyed by their camera-laser pair, the form CurrentProfiles takes.
        var profiles = head.Cameras.Select(_ => head.TakeNextProfile()).ToDictionary(p => new CameraLaserPair(p.Camera, p.Laser));
        system.StopScanning();
        // Caliburn's default IoC.GetInstance throws when no container is set up. Returning null
        // lets the view model be built without one.
        IoC.GetInstance = (_, _) => null;
        var alignment = new AutoAlignmentViewModel(new MvvmDialogs.DialogService(), new EventAggregator());
        var changed = new HashSet<string>();
        alignment.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        alignment.ScanHead = head;
        // The head gates refresh, orientation and reset, so their guards are raised again.
        Assert.Subset(changed, new HashSet<string> { "CanUpdateProfile", "CanSetOrientation", "CanResetValues" });
        // The head's profiles lie on the fixture line at Y 12, so the error is 0. Moving the
        // offset by 1 in Y puts every point 1 off, which gives an RMS of 1.
        alignment.Configure();
        alignment.AlignmentFixture = new AlignmentFixture(new[] { new LineFeature(-30, 12, 30, 12) });
        alignment.CurrentProfiles = profiles;
        Assert.Equal(0, alignment.ValuesViewModel.AutoAlignmentValues.Error, 6);
        alignment.ChangeOffset(0, 1);
        Assert.Equal(1, alignment.ValuesViewModel.AutoAlignmentValues.Error, 6);
        system.Dispose();
    }

    /// <summary>
    /// Calls the editor's HeadAdded handler directly with the new head, just as if the event had
    /// been raised.
    /// </summary>
    private static ScanHead AddHead(ScanSystem system, PhaseEditorViewModel editor, uint serial, uint id)
    {
        var head = system.CreateScanHead(serial, id);
        editor.HeadAdded(null, new ScanSystemViewModel.ScanHeadEventArgs { Head = head });
        return head;
    }

    /// <summary>
    /// Items are named "id.camera" for the WX head and "id.laser" for the X6B head, giving 2 + 6 =
    /// 8 items. The new head's first items join the two existing phases (1.1 and 1.4), and its
    /// others get new phases.
    /// </summary>
    [Fact]
    public void PhaseEditorFollowsHeadsAddedAndRemoved()
    {
        Heads.UseNetwork((7001, "JS50WX", "16.2.3"), (7002, "JS50X6B20", "17.0.0"));
        var system = new ScanSystem(ScanSystemUnits.Inches);
        var editor = new PhaseEditorViewModel();
        var wx = AddHead(system, editor, 7001, 0);
        Assert.Equal(new[] { "0.A", "0.B" }, editor.PhaseableItems.Keys);
        Assert.Equal(new[] { "0.A", "0.B" }, editor.Phases.Select(p => string.Join(",", p.SelectedPhaseableItems)));
        Assert.Equal(Tuple.Create(0u, Camera.B, Laser.Laser1), editor.PhaseableItems["0.B"]);
        // A phase's default duration is the head's maximum laser-on time, converted from
        // microseconds to milliseconds.
        Assert.All(editor.Phases, p => Assert.Equal(wx.Configuration.MaxLaserOnTimeUs / 1000.0, p.PhaseDuration));

        var x6 = AddHead(system, editor, 7002, 1);
        Assert.Equal(8, editor.PhaseableItems.Count);
        Assert.Equal(new[] { "0.A,1.1", "0.B,1.4", "1.2", "1.5", "1.3", "1.6" }, editor.Phases.Select(p => string.Join(",", p.SelectedPhaseableItems)));
        Assert.Equal(Tuple.Create(1u, Camera.A, Laser.Laser4), editor.PhaseableItems["1.4"]);

        // Removing a head drops its items and any phases left empty, and the remaining phases are
        // renumbered from 1.
        editor.HeadRemoved(null, new ScanSystemViewModel.ScanHeadEventArgs { Head = x6 });
        Assert.Equal(new[] { "0.A", "0.B" }, editor.PhaseableItems.Keys);
        Assert.Equal(new[] { (1, "0.A"), (2, "0.B") }, editor.Phases.Select(p => (p.PhaseId, string.Join(",", p.SelectedPhaseableItems))));
    }

    /// <summary>
    /// Head 7005 gets its laser-on times before HeadAdded is called. Moving 1.A into a third phase
    /// gives that phase 0.3 ms, while phases that still hold a WX item keep 1.0 ms, so each phase
    /// takes the longest time among its own items.
    /// </summary>
    [Fact]
    public void EachPhaseLastsItsOwnLongestLaserOnTime()
    {
        Heads.UseNetwork((7004, "JS50WX", "16.2.3"), (7005, "JS50WSC", "16.2.3"));
        var system = new ScanSystem(ScanSystemUnits.Inches);
        var editor = new PhaseEditorViewModel();
        AddHead(system, editor, 7004, 0);
        var shortHead = system.CreateScanHead(7005, 1);
        shortHead.Configuration.SetLaserOnTime(100, 200, 300);
        editor.HeadAdded(null, new ScanSystemViewModel.ScanHeadEventArgs { Head = shortHead });
        editor.Phases[0].SelectedPhaseableItems.Remove("1.A");
        editor.SetSelected(3, "1.A");
        Assert.Equal(new[] { 1.0, 1.0, 0.3 }, editor.Phases.Select(p => p.PhaseDuration));
    }

    /// <summary>
    /// Handlers subscribed on the published thread run on the distributor's thread, so Count is
    /// increased atomically.
    /// </summary>
    private sealed class ProfileSink : IHandle<IProfile>
    {
        public int Count;
        public Task HandleAsync(IProfile message, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref Count);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task AlignmentEditorRereadsTheHeadWhenAutoAlignmentChangesIt()
    {
        var events = new EventAggregator();
        // Only IEventAggregator resolves, to this aggregator; every other service resolves to
        // null.
        IoC.GetInstance = (service, _) => service == typeof(IEventAggregator) ? events : null;
        var editor = new EditAlignmentViewModel(events, null);
        var changed = new List<string>();
        editor.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        await events.PublishOnUIThreadAsync(new AutoAlignmentViewModel(new MvvmDialogs.DialogService(), events));
        // Publishing an AutoAlignmentViewModel makes the editor raise changes for the four
        // alignment properties, in this order.
        Assert.Equal(new[] { "ShiftX", "ShiftY", "Roll", "Orientation" }, changed);
    }

    /// <summary>The dispatcher's way: work queued for the UI thread runs only when the test lets it.</summary>
    private sealed class QueuedUiThread : DefaultPlatformProvider
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<System.Action> queue = new();

        public override void BeginOnUIThread(System.Action action) => queue.Enqueue(action);

        public override Task OnUIThreadAsync(Func<Task> action)
        {
            var done = new TaskCompletionSource();
            // The returned task finishes only once RunQueued has run the queued action and its
            // work has completed.
            queue.Enqueue(async () => { await action(); done.SetResult(); });
            return done.Task;
        }

        /// <summary>
        /// Queue entries added while draining are run as well, because the loop continues until the
        /// queue is empty.
        /// </summary>
        public void RunQueued()
        {
            while (queue.TryDequeue(out var action)) action();
        }
    }

    [Fact]
    public void ApplyToAllCopiesTheAlignmentToEveryHead()
    {
        Heads.UseNetwork((7007, "JS50WX", "16.2.3"), (7008, "JS50WX", "16.2.3"));
        var ui = new QueuedUiThread();
        PlatformProvider.Current = ui;
        try
        {
            var events = new EventAggregator();
            var scanSystem = new ScanSystemViewModel(null, null, events);
            var edited = scanSystem.ScanSystem.CreateScanHead(7007, 0);
            var other = scanSystem.ScanSystem.CreateScanHead(7008, 1);
            edited.SetAlignment(0, 0, 2);
            // SetAlignmentAll only queues its work on the UI thread, so the other head changes
            // only after RunQueued.
            new EditAlignmentViewModel(events, null) { ScanHead = edited }.SetAlignmentAll();
            ui.RunQueued();
            Assert.Equal(2, other.Alignments.First().Value.ShiftY);
        }
        finally
        {
            // PlatformProvider.Current is global, so the default is restored even when an
            // assertion fails.
            PlatformProvider.Current = new DefaultPlatformProvider();
        }
    }

    private sealed class ImageSink : IHandle<IList<CameraImage>>
    {
        public readonly List<CameraImage> Images = new();
        public Task HandleAsync(IList<CameraImage> message, CancellationToken cancellationToken)
        {
            // Images arrive on the publisher's thread, so the list is locked both here and
            // wherever the test reads it.
            lock (Images) Images.AddRange(message);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ImageDistributorPublishesTheActiveCameraUntilStopped()
    {
        var (system, head) = Heads.Connected(7006, "JS50WX");
        var events = new EventAggregator();
        var sink = new ImageSink();
        events.SubscribeOnPublishedThread(sink);
        var images = new ImageDistributor(events) { ActiveHead = head, ActiveCamera = Camera.B, ActiveLaser = Laser.Laser1, LaserOnTimeUs = 400 };
        images.CameraExposureTimeUs = 1;
        // Exposure is clamped into the head's specified range at both ends.
        Assert.Equal(head.Specification.MinCameraExposureUs, images.CameraExposureTimeUs);
        images.CameraExposureTimeUs = uint.MaxValue;
        Assert.Equal(head.Specification.MaxCameraExposureUs, images.CameraExposureTimeUs);

        images.Start();
        await StandIns.Eventually(() => Task.FromResult(sink.Images.Count), c => c >= 2);
        images.Stop();
        // The first wait lets in-flight images arrive. The second checks that no more images come
        // after Stop.
        await Task.Delay(200);
        int count;
        lock (sink.Images) count = sink.Images.Count;
        await Task.Delay(200);
        lock (sink.Images)
        {
            Assert.Equal(count, sink.Images.Count);
            Assert.All(sink.Images, i => Assert.Equal((Camera.B, Laser.Laser1), (i.Camera, i.Laser)));
        }
        system.Dispose();
    }

    [Fact]
    public async Task DistributorDeliversProfilesUntilCancelled()
    {
        var (system, head) = Heads.Connected(7003, "JS50WX");
        system.ClearPhaseTable();
        system.AddPhase();
        system.AddPhaseElement(head.ID, Camera.A);
        system.AddPhase();
        system.AddPhaseElement(head.ID, Camera.B);
        var events = new EventAggregator();
        var sink = new ProfileSink();
        events.SubscribeOnPublishedThread(sink);
        using var cts = new CancellationTokenSource();
        var distributor = new Distributor(system, events, cts.Token);
        // The scan period is four times the minimum; the test then waits for 20 profiles.
        system.StartScanning(system.GetMinScanPeriod() * 4);
        await StandIns.Eventually(() => Task.FromResult(sink.Count), c => c >= 20);
        cts.Cancel();
        try
        {
            // The distributor's task may end with OperationCanceledException after cancellation,
            // and that is expected here.
            await distributor.Task;
        }
        catch (OperationCanceledException)
        {
        }
        int delivered = sink.Count;
        await Task.Delay(100);
        // A count that stays the same over 100 ms shows delivery stopped once the token was
        // cancelled.
        Assert.Equal(delivered, sink.Count);
        system.Dispose();
    }
}
