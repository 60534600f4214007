/*
 * Plots live profiles from a scan head and lets the user adjust that head's roll, X/Y shift and
 * orientation, either by dragging on the plot or by fitting against a loaded fixture.
 * UpdateProfile starts a background task that gathers one profile per camera and laser pair. The
 * CurrentProfiles setter converts their raw points into camera coordinates once, and
 * ConvertProfile then redraws them with the working alignment values applied. Every edit path
 * (mouse pan and rotate, Align, ResetValues, the orientation toggle and incoming messages) changes
 * the shared alignmentValues object and then calls ConvertProfile, so the plot and the fixture
 * error follow. SaveValues writes those values to the head, disconnecting and reconnecting the
 * scan system around the write.
 */
using Caliburn.Micro;
using CyreTo.Pinchot;
using CyreTo.Tooling.Extensions;
using FennoRo;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SensorTester.Models;
using SensorTester.Models.AutoAlignment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SensorTester.ViewModels
{
    /// <summary>
    /// Handles five message types from the event aggregator. The constructor subscribes this
    /// instance on the UI thread, so the handlers can touch the plot and raise property
    /// notifications directly.
    /// </summary>
    public class AutoAlignmentViewModel : Screen, IHandle<bool>, IHandle<AutoAlignmentValues>, IHandle<ScanMode>, IHandle<ConnectionState>, IHandle<EditAlignmentViewModel>, IDisposable
    {
        private readonly IDialogService dialogService;
        private readonly IEventAggregator eventAggregator;
        private ConnectionState connectionState;
        private bool disposed = false;
        private ScanHead scanHead;
        /// <summary>
        /// Working copy of the alignment that every edit changes. It is readonly because
        /// ValuesViewModel is built around this same instance. Edits reach the head only in
        /// SaveValues.
        /// </summary>
        private readonly AutoAlignmentValues alignmentValues = new();
        /// <summary>
        /// Holds the button that started the current drag, or None when no drag is active. Left
        /// pans and right rotates.
        /// </summary>
        private OxyMouseButton mouseIsDown;
        /// <summary>
        /// Data-space point where the current drag began. A right drag rotates about this point.
        /// </summary>
        private DataPoint firstMousePosition;
        /// <summary>
        /// Data-space point from the previous move event. Each move applies only the change since
        /// this point, so the edits add up step by step.
        /// </summary>
        private DataPoint lastMousePosition;
        private DataPoint currentMousePosition;
        private AlignmentFixture alignmentFixture;
        private bool isBusy;

        /// <summary>
        /// The Cartesian plot type keeps both axes at the same scale, so rotating a profile does
        /// not distort its shape on screen.
        /// </summary>
        public PlotModel LiveDataPlotModel { get; } = new() { PlotType = OxyPlot.PlotType.Cartesian };
        public AutoAlignmentValuesViewModel ValuesViewModel { get; }
        public ScanSystem ScanSystem { get; set; }

        /// <summary>
        /// Scan Head is readonly, so it is necessary to warp it to get around that
        /// </summary>
        public ScanHead ScanHead
        {
            get
            {
                return scanHead;
            }

            set
            {
                // A null head is ignored and the previous head stays in place.
                if (value == null)
                {
                    return;
                }
                scanHead = value;
                // Only the first alignment entry seeds the working values, and First throws if the
                // head has none.
                var alignmentValue = scanHead.Alignments.First().Value;
                alignmentValues.Roll = alignmentValue.Roll;
                alignmentValues.X = alignmentValue.ShiftX;
                alignmentValues.Y = alignmentValue.ShiftY;
                alignmentValues.Orientation = alignmentValue.Orientation;
                LiveDataPlotModel.InvalidatePlot(true);
                NotifyOfPropertyChange(() => ScanHead);
                // These guards all test ScanHead, so bound buttons are re-evaluated when it
                // changes.
                NotifyOfPropertyChange(() => CanUpdateProfile);
                NotifyOfPropertyChange(() => CanSetOrientation);
                NotifyOfPropertyChange(() => CanResetValues);
                NotifyOfPropertyChange(() => CanSaveValues);
            }
        }

        public AlignmentFixture AlignmentFixture
        {
            get => alignmentFixture;
            set
            {
                alignmentFixture = value;
                // Fixture features are redrawn as annotations before the notifications go out.
                // CanAlign depends on the fixture, so it is raised too.
                UpdateAnnotations();
                NotifyOfPropertyChange(() => AlignmentFixture);
                NotifyOfPropertyChange(() => CanAlign);
            }
        }

        public bool CableIsUpstream
        {
            get { return alignmentValues.Orientation == ScanHeadOrientation.CableIsUpstream; }
            set
            {
                alignmentValues.Orientation = value ? ScanHeadOrientation.CableIsUpstream : ScanHeadOrientation.CableIsDownstream;
                // Redrawing right away makes the plot flip as soon as the orientation changes.
                ConvertProfile();
                NotifyOfPropertyChange(() => CableIsUpstream);
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }


        /// <summary>
        /// The setter runs on the background task in UpdateProfile as well as on the UI thread. The
        /// order matters: raw points are first converted into camera coordinates with the head's
        /// own alignment, and only then does ConvertProfile apply the working values.
        /// </summary>
        internal Dictionary<CameraLaserPair, IProfile> CurrentProfiles
        {
            get
            {
                return currentProfiles;
            }
            set
            {
                currentProfiles = value;
                ConvertProfilesToCameraCoordinateSystem();
                ConvertProfile();
                NotifyOfPropertyChange(() => CanAlign);
            }
        }

        public ScanMode CurrentMode { get; set; }
        /// <summary>
        /// Scanning, setting orientation and resetting all need a head and a live connection.
        /// </summary>
        public bool CanUpdateProfile => ScanHead != null && connectionState == ConnectionState.Connected;
        public bool CanAlign => CurrentProfiles != null && AlignmentFixture != null && connectionState == ConnectionState.Connected;
        public bool CanSetOrientation => ScanHead != null && connectionState == ConnectionState.Connected;
        public bool CanResetValues => ScanHead != null && connectionState == ConnectionState.Connected;
        /// <summary>
        /// Saving needs only a head, because SaveValues handles the disconnect and reconnect
        /// itself.
        /// </summary>
        public bool CanSaveValues => ScanHead != null;

        public AutoAlignmentViewModel(IDialogService dialogService, IEventAggregator eventAggregator)
        {
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            eventAggregator.SubscribeOnUIThread(this);

            // Axes and mouse hooks are set up before any profile can arrive.
            SetupPlot();

            ValuesViewModel = new AutoAlignmentValuesViewModel(alignmentValues);
            // An empty dictionary here is harmless even though activeSeries is still null and no
            // head is set. The conversion loop has nothing to visit, and ConvertProfile returns
            // early when the count is zero.
            CurrentProfiles = new Dictionary<CameraLaserPair, IProfile>();
            // Default orientation. It is overwritten when the ScanHead setter copies the head's
            // own orientation.
            CableIsUpstream = true;
        }

        /// <summary>
        /// Updates the annotations
        /// </summary>
        private void UpdateAnnotations()
        {
            // All annotations are cleared, then one is added per fixture feature.
            // InvalidatePlot(false) redraws without refreshing series data, because the points did
            // not change.
            LiveDataPlotModel.Annotations.Clear();
            foreach (var feature in AlignmentFixture?.Features)
            {
                var annotation = feature.ToAnnotation();
                LiveDataPlotModel.Annotations.Add(annotation);
            }
            LiveDataPlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Sets up basic plot settings
        /// </summary>
        private void SetupPlot()
        {
            // Both axes are fixed at -30 to 30 inches, so panning and rotating move the profile
            // rather than the view.
            LiveDataPlotModel.Background = OxyColor.FromRgb(238, 238, 242);
            LiveDataPlotModel.Axes.Add(new LinearAxis
            {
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

            // These handlers turn mouse drags into alignment edits instead of view changes.
            LiveDataPlotModel.MouseDown += (sender, args) => HandleMouseDown(args);
            LiveDataPlotModel.MouseMove += (sender, args) => HandleMouseMove(args);
            LiveDataPlotModel.MouseUp += (sender, args) => HandleMouseUp(args);
        }

        /// <summary>
        /// Sets up point series for each sensor
        /// </summary>
        public void Configure()
        {
            // Old series are removed first, so calling Configure on every scan does not stack
            // duplicate series on the plot.
            if (activeSeries != null)
            {
                activeSeries.Apply(s => LiveDataPlotModel.Series.Remove(s.Value));
            }
            activeSeries = new Dictionary<CameraLaserPair, ScatterSeries>();
            // One series is created per camera and laser pair, colored by index. ConvertProfile
            // later recolors them by camera, red for B and blue otherwise, and sets marker size 1.
            foreach (var (item, idx) in scanHead.CameraLaserPairs.WithIndex())
            {
                var color = OxyColorGenerator.GetColor(idx);
                activeSeries.Add(item, new ScatterSeries
                {
                    MarkerType = MarkerType.Cross,
                    MarkerSize = 0.01,
                    MarkerFill = color,
                    MarkerStroke = color
                });
            }
            foreach (var item in activeSeries)
            {
                LiveDataPlotModel.Series.Add(item.Value);
            }
        }

        /// <summary>
        /// Shows an open dialog then sets the fixture variable
        /// </summary>
        public void OpenFixture()
        {
            // CheckFileExists is off, so the chosen path may not exist. The fixture is applied
            // only when the reader returns a non-null result, and otherwise the previous fixture
            // stays.
            OpenFileDialogSettings settings = new OpenFileDialogSettings
            {
                Title = "Load Alignment Fixture...",
                InitialDirectory = Assembly.GetExecutingAssembly().Location,
                Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*",
                FilterIndex = 1,
                CheckFileExists = false
            };
            var isOpened = dialogService.ShowOpenFileDialog(this, settings);
            // The dialog returns a nullable bool, and both null and false count as cancelled.
            if (isOpened != true)
            {
                return;
            }
            var fixture = AlignmentFixtureReader.ReadFromFile(settings.FileName);
            if (fixture != null)
            {
                AlignmentFixture = fixture;
            }
        }

        /// <summary>
        /// Triggers the profile to be aquired
        /// </summary>
        public void UpdateProfile()
        {
            // A second call while scanning acts as a stop toggle, matching the "Toggle Scanning"
            // label. The background loop checks the token only after a complete set, so it stops
            // at the next full set.
            if (isScanning)
            {
                tokenSource?.Cancel();
                return;
            }

            tokenSource = new CancellationTokenSource();

            Configure();
            // The phase table is rebuilt with one phase per camera, each holding only that camera
            // of this head.
            ScanSystem.ClearPhaseTable();
            foreach (var camera in ScanHead.Cameras)
            {
                ScanSystem.AddPhase();
                ScanSystem.AddPhaseElement(ScanHead.ID, camera);
            }
            // Continuous mode requests 50000 profiles and a single refresh requests 5000.
            uint profiles = (uint)(ContinualAlignmentUpdate ? 50000 : 5000);
            try
            {
                // Only an ArgumentException is caught here. It is reported and the method returns
                // before isScanning is set.
                ScanSystem.StartScanning(profiles);
            }
            catch (ArgumentException ex)
            {
                dialogService.ShowMessageBox(this, $"{ex.GetType()} caught trying to start scanning: {ex.Message}", $"{ex.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            isScanning = true;
            // Twenty profiles are taken and thrown away before collection starts.
            for (var i = 0; i < 20; i++)
            {
                ScanHead.TakeNextProfile();
            }

            var profileStorage = new Dictionary<CameraLaserPair, IProfile>();

            // A set is complete when the number of distinct pairs stored equals the camera count.
            // With two cameras, one profile each from A and B gives a count of 2 and triggers an
            // update. A repeat from the same pair overwrites its entry rather than adding to the
            // count.
            var profilesPerUpdate = ScanHead.Specification.NumberOfCameras;
            _ = Task.Run(() =>
            {
                var ct = tokenSource.Token;

                IProfile profile = default;
                while (true)
                {
                    // When no profile is available, the loop simply polls again.
                    var hasProfile = ScanHead.TryTakeNextProfile(ref profile);
                    
                    if (hasProfile)
                    {
                        var key = new CameraLaserPair(profile.Camera, profile.Laser);
                        profileStorage[key] = profile;
                        if (profileStorage.Count == (int)profilesPerUpdate)
                        {
                            // The setter converts the raw points and redraws, so it runs once per
                            // complete set. It gets a copy, which the next set does not touch.
                            CurrentProfiles = new Dictionary<CameraLaserPair, IProfile>(profileStorage);
                            // In single-refresh mode, scanning stops after the first complete set.
                            if (!ContinualAlignmentUpdate)
                            {
                                ScanSystem.StopScanning();
                                break;
                            }
                            // Cancellation is checked only between complete sets, never partway
                            // through one.
                            try
                            {
                                ct.ThrowIfCancellationRequested();
                            }
                            catch (OperationCanceledException)
                            {
                                ScanSystem.StopScanning();
                                break;
                            }

                            // The store is cleared so the next set starts empty. The previous set
                            // was already copied out.
                            profileStorage.Clear();
                        }

                    }
                }

                // This line is reached only through one of the breaks above.
                isScanning = false;
            });
        }

        public bool ContinualAlignmentUpdate
        {
            get => continualAlignmentUpdate;
            set
            {
                continualAlignmentUpdate = value;
                NotifyOfPropertyChange(() => ContinualAlignmentUpdate);
                NotifyOfPropertyChange(() => RefreshProfileLabel);
            }
        }
        /// <summary>
        /// The button caption follows the mode: in continuous mode the same command starts and
        /// stops scanning.
        /// </summary>
        public string RefreshProfileLabel => ContinualAlignmentUpdate ? "Toggle Scanning" : "Refresh Profile";

        /// <summary>
        /// aligns scan head from profiles
        /// </summary>
        public void Align()
        {
            // The working values are fitted to the fixture from the current profiles, then the
            // plot is redrawn with the new values.
            alignmentValues.AlignPosition(CurrentProfiles, AlignmentFixture);
            ConvertProfile();
        }

        /// <summary>
        /// Rotates the scan head
        /// </summary>
        public void SetOrientation()
        {
            // Toggling through the property runs ConvertProfile, so the plot flips at once.
            CableIsUpstream = !CableIsUpstream;
        }

        /// <summary>
        /// Reset Values to the head's current values
        /// </summary>
        public void ResetValues()
        {
            // All working edits are discarded in favour of the head's first alignment entry.
            alignmentValues.X = scanHead.Alignments.First().Value.ShiftX;
            alignmentValues.Y = scanHead.Alignments.First().Value.ShiftY;
            alignmentValues.Roll = scanHead.Alignments.First().Value.Roll;
            alignmentValues.Orientation = scanHead.Alignments.First().Value.Orientation;
            ConvertProfile();
        }

        /// <summary>
        /// Set the align values on the head and save it
        /// </summary>
        public void SaveValues()
        {
            try
            {
                // The head's alignment is written only after the system has disconnected.
                if (ScanSystem.IsConnected)
                {
                    ScanSystem.Disconnect();
                }
                IsBusy = true;
                // This view model is published so other subscribers see IsBusy change. It is
                // published again after reconnecting.
                eventAggregator.PublishOnBackgroundThreadAsync(this);
                //wait until the system has disconnected
                while (ScanSystem.IsConnected)
                {
                    Thread.Sleep(100);
                }
                // One roll and X/Y shift is applied to the head. Orientation is set separately on
                // the next line.
                ScanHead.SetAlignment(alignmentValues.Roll, alignmentValues.X, alignmentValues.Y);
                ScanHead.Orientation = alignmentValues.Orientation;
                // Reconnects with a 3 second timeout.
                ScanSystem.Connect(TimeSpan.FromSeconds(3));
                IsBusy = false;
                eventAggregator.PublishOnBackgroundThreadAsync(this);
            }
            catch (Exception)
            {
                IsBusy = false;
                // Any exception clears the busy flag and reports a generic error.
                dialogService.ShowMessageBox(this, "Error saving to alignment. Please try again.", "Error saving to alignment.", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Releases the held mouse button
        /// </summary>
        private void HandleMouseUp(OxyMouseEventArgs args)
        {
            mouseIsDown = OxyMouseButton.None;
            LiveDataPlotModel.InvalidatePlot(false);
            args.Handled = true;
        }

        /// <summary>
        /// Pan around plot if is mouse is down
        /// </summary>
        private void HandleMouseMove(OxyMouseEventArgs args)
        {
            // With no profiles nothing is drawn, so drags are swallowed.
            if (CurrentProfiles.Count == 0)
            {
                args.Handled = true;
                return;
            }
            // The first series is used only for the screen-to-data transform, since every series
            // shares the same two axes.
            var series = activeSeries.First().Value;
            if (series.XAxis == null || series.YAxis == null)
            {
                args.Handled = true;
                return;
            }
            // Converts the screen position into plot data coordinates, in inches.
            currentMousePosition = series.InverseTransform(args.Position);
            if (mouseIsDown == OxyMouseButton.Left)
            {
                //Calculate the difference between the current and last mouse position
                var deltaX = currentMousePosition.X - lastMousePosition.X;
                // Example: last (1, 1) and current (1.5, 0.8) shift X by +0.5 and Y by -0.2.
                var deltaY = currentMousePosition.Y - lastMousePosition.Y;
                //update offset
                ChangeOffset(deltaX, deltaY);
                //update last mouse position
                lastMousePosition = currentMousePosition;
            }
            else if (mouseIsDown == OxyMouseButton.Right)
            {
                //calculate first position of mouse down right click relative to the scan head origin
                var firstX = currentMousePosition.X - firstMousePosition.X;
                // Both angles are measured around the drag start point. Example: with the pivot at
                // (0, 0), a last point of (1, 0) gives 0 and a current point of (0, 1) gives π/2,
                // so deltaTheta is π/2, a quarter turn counterclockwise.
                var firstTheta = Math.Atan2(currentMousePosition.Y - firstMousePosition.Y, firstX);

                //calculate last position of mouse down right click relative to the scan head origin
                var lastX = lastMousePosition.X - firstMousePosition.X;
                var lastTheta = Math.Atan2(lastMousePosition.Y - firstMousePosition.Y, lastX);

                //calculate the change in radians from the median point to origin point of alignment
                var deltaTheta = firstTheta - lastTheta;

                //update the mouse position for the relative origin
                var centerX = firstMousePosition.X;
                var centerY = firstMousePosition.Y;
                lastMousePosition = currentMousePosition;

                //change roll of the scan head
                ChangeRoll(deltaTheta, centerX, centerY);
            }
            // InvalidatePlot(false) is enough, because ConvertProfile has already refreshed the
            // data.
            LiveDataPlotModel.InvalidatePlot(false);
            args.Handled = true;
        }

        /// <summary>
        /// Store relevant data when mouse is down
        /// </summary>
        private void HandleMouseDown(OxyMouseDownEventArgs args)
        {
            // Only the left and right buttons start a drag. Other buttons are left unhandled.
            if (args.ChangedButton == OxyMouseButton.Left || args.ChangedButton == OxyMouseButton.Right)
            {
                // activeSeries is null until Configure runs for the first time.
                if (activeSeries == null)
                {
                    args.Handled = true;
                    return;
                }
                var series = activeSeries.First().Value;
                if (series.XAxis == null || series.YAxis == null)
                {
                    args.Handled = true;
                    return;
                }
                firstMousePosition = series.InverseTransform(args.Position);
                // Both positions start at the press point, so the first move's delta is measured
                // from where the button went down.
                lastMousePosition = firstMousePosition;
                mouseIsDown = args.ChangedButton;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Changes the varibales to apply a x and y offset
        /// </summary>
        /// <param name="x">The amount in inches. Can be positive or negative</param>
        /// <param name="y">The amount in inches. Can be positive or negative</param>
        public void ChangeOffset(double x, double y)
        {
            // Shifts are added in inches onto the current working values.
            alignmentValues.X += x;
            alignmentValues.Y += y;
            ConvertProfile();
        }

        /// <summary>
        /// Converts the raw points of each profile from mill to camera coordinates
        /// using the head's alignment for that camera and laser pair
        /// </summary>
        public void ConvertProfilesToCameraCoordinateSystem()
        {
            // The loop runs over a dictionary copy, but the profile objects are shared, so
            // RawPoints changes land in the profiles held by CurrentProfiles. Each pair must have
            // an entry in ScanHead.Alignments, or the indexer throws.
            foreach (var profile in CurrentProfiles.ToDictionary(d => d.Key, i => i.Value))
            {
                for (int i = 0; i < profile.Value.RawPoints.Length; i++)
                {
                    AlignmentParameters ap = ScanHead.Alignments[profile.Key];
                    // Each raw point is replaced by its camera-coordinate version using that
                    // pair's alignment.
                    profile.Value.RawPoints[i] = ap.MillToCamera(profile.Value.RawPoints[i]);
                }
            }
        }

        /// <summary>
        /// Rebuilds every series from the current profiles with the working alignment applied, then
        /// updates the fixture error. It returns early when there are no profiles.
        /// </summary>
        private void ConvertProfile()
        {
            if (CurrentProfiles.Count == 0)
            {
                return;
            }
            //clear points
            activeSeries.Apply(s => s.Value.Points.Clear());
            // The plotted points and the error are both taken from this one snapshot, so they
            // describe the same set of profiles.
            var profilesSnapshot = CurrentProfiles.ToDictionary(d => d.Key, i => i.Value);
            //update point
            foreach (var item in profilesSnapshot)
            {
                //set series marker properties
                activeSeries[item.Key].MarkerFill = item.Value.Camera == Camera.B ? OxyColors.Red : OxyColors.Blue;
                activeSeries[item.Key].MarkerStroke = item.Value.Camera == Camera.B ? OxyColors.Red : OxyColors.Blue;
                activeSeries[item.Key].MarkerType = MarkerType.Cross;
                activeSeries[item.Key].MarkerSize = 1;

                //add points
                var convertedProfile = alignmentValues.ApplyAlignment(item.Value);
                activeSeries[item.Key].Points.AddRange(convertedProfile);
            }
            //update error if fixure exists
            if (AlignmentFixture != null)
            {
                // The aligned points of all profiles are flattened into a single array before the
                // fixture computes the error.
                alignmentValues.Error = AlignmentFixture.GetError(alignmentValues.ApplyAlignmentToProfiles(profilesSnapshot).SelectMany(p => p.Value).ToArray());
            }
            // InvalidatePlot(true) is needed because the series points were replaced.
            LiveDataPlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Changes the roll of the scan head
        /// </summary>
        /// <param name="thetaDelta">change in angle in radias</param>
        /// <param name="centerX">the relative origin on the x-axis</param>
        /// <param name="centerY">the relative origin on the y-axis</param>
        public void ChangeRoll(double thetaDelta, double centerX, double centerY)
        {
            // The rotation is worked out about the given pivot by the values object, then the plot
            // is redrawn.
            alignmentValues.ChangeRollAboutPoint(thetaDelta, centerX, centerY);
            ConvertProfile();
        }

        /// <summary>
        /// Handles a refresh profile message
        /// </summary>
        /// <param name="message"></param>
        public Task HandleAsync(bool message, CancellationToken cancellationToken)
        {
            //update profile
            ConvertProfile();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Handles a new set of alignment values
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        public Task HandleAsync(AutoAlignmentValues message, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            // Only the orientation is taken from the message. It is set through the property, so
            // the plot redraws as well.
            var orientation = message.Orientation;
            if (orientation == ScanHeadOrientation.CableIsUpstream)
            {
                CableIsUpstream = true;
            }
            else
            {
                CableIsUpstream = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles a new scan mode, if applicable
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        public Task HandleAsync(ScanMode message, CancellationToken cancellationToken)
        {
            // The mode is only stored.
            CurrentMode = message;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles a new system connection state
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        public Task HandleAsync(ConnectionState message, CancellationToken cancellationToken)
        {
            // CanSaveValues does not depend on the connection, so it is not raised here.
            connectionState = message;
            NotifyOfPropertyChange(() => CanUpdateProfile);
            NotifyOfPropertyChange(() => CanAlign);
            NotifyOfPropertyChange(() => CanSetOrientation);
            NotifyOfPropertyChange(() => CanResetValues);
            return Task.CompletedTask;
        }
        public Task HandleAsync(EditAlignmentViewModel message, CancellationToken cancellationToken)
        {
            // The message content is not read. The head's first alignment entry is reloaded into
            // the working values, and no redraw happens until the next ConvertProfile.
            alignmentValues.Roll = scanHead.Alignments.First().Value.Roll;
            alignmentValues.X = scanHead.Alignments.First().Value.ShiftX;
            alignmentValues.Y = scanHead.Alignments.First().Value.ShiftY;
            alignmentValues.Orientation = scanHead.Alignments.First().Value.Orientation;
            NotifyOfPropertyChange(() => ScanHead);
            return Task.CompletedTask;
        }

        #region IDisposable Support
        /// <summary>
        /// Replaced on every UpdateProfile call. The background loop reads its token to stop
        /// continuous scanning.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private Dictionary<CameraLaserPair, ScatterSeries> activeSeries;
        private Dictionary<CameraLaserPair, IProfile> currentProfiles;
        /// <summary>
        /// Set to true on the calling thread once scanning starts, and cleared by the background
        /// task when its loop ends.
        /// </summary>
        private bool isScanning;
        private bool continualAlignmentUpdate;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    tokenSource?.Dispose();
                }
                disposed = true;
            }
        }
        #endregion
    }
}
