/*
 * Coordinates a sensor-testing shell in Caliburn.Micro. It owns the child editor and live-data
 * view models and moves one scan system between Disconnected, Connected and Scanning. Scanning can
 * only start from Connected, so Connect must run before StartStopScanning; otherwise that method
 * throws. The State setter pushes every derived button flag and label to the view and publishes
 * the new state through the event aggregator. CurrentMode arrives as a ScanMode message and
 * decides what starting does: in Data mode a phase table and Distributor feed profile scanning,
 * and in Image mode the selected head is handed to the ImageDistributor. The class also sets NLog
 * levels at run time and shares one cancellation token per connection with the Distributor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AutoUpdaterDotNET;
using Caliburn.Micro;
using CyreTo.Pinchot;
using CyreTo.Tooling;
using MvvmDialogs;
using NLog;
using LogManager = NLog.LogManager;
using NLog.Config;
using SensorTester.Models;
using ScanMode = SensorTester.Models.ScanMode;

namespace SensorTester.ViewModels
{
    /// <summary>
    /// Subscribes itself to the event aggregator in the constructor, so the three HandleAsync
    /// methods receive ScanMode, head-selection and auto-alignment messages on the UI thread.
    /// </summary>
    public class ShellViewModel : Screen,
        IHandle<ScanMode>,
        IHandle<ScanSystemViewModel>,
        IHandle<AutoAlignmentViewModel>,
        IDisposable
    {
        private static readonly ILogger log = LogManager.GetLogger("SensorTester");
        /// <summary>
        /// Replaced with a new instance on each Data-mode start; it is built with the current
        /// connection's token.
        /// </summary>
        private Distributor distributor;
        private readonly ImageDistributor imageDistributor;
        private LogLevel currentLogLevel;
        private readonly IEventAggregator eventAggregator;
        private ScanMode currentMode;
        /// <summary>
        /// Created anew in Connect, cancelled in Disconnect and disposed in Dispose; token is its
        /// token for the current connection.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken token;

        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool disposed;

        public bool LogVisible
        {
            get => logVisible;
            set
            {
                logVisible = value;
                NotifyOfPropertyChange(() => LogVisible);
            }
        }

        public Visibility ScanWindowEditorVisibility
        {
            get => scanWindowEditorVisibility;
            set
            {
                scanWindowEditorVisibility = value;
                NotifyOfPropertyChange(() => ScanWindowEditorVisibility);
            }
        }

        public Visibility AlignmentEditorVisibility
        {
            get => alignmentEditorVisibility;
            set
            {
                alignmentEditorVisibility = value;
                NotifyOfPropertyChange(() => AlignmentEditorVisibility);
            }
        }

        public Visibility ConfigurationEditorVisibility
        {
            get => configurationEditorVisibility;
            set
            {
                configurationEditorVisibility = value;
                NotifyOfPropertyChange(() => ConfigurationEditorVisibility);
            }
        }

        /// <summary>
        /// Each listed property is computed from state, so all of them are re-raised here. The
        /// publish task is not awaited, so the setter returns before subscribers handle the new
        /// state.
        /// </summary>
        public ConnectionState State
        {
            get => state;
            set
            {
                state = value;
                NotifyOfPropertyChange(() => State);
                NotifyOfPropertyChange(() => CanConnect);
                NotifyOfPropertyChange(() => CanStartScanning);
                NotifyOfPropertyChange(() => ConnectButtonString);
                NotifyOfPropertyChange(() => StartButtonString);
                NotifyOfPropertyChange(() => Connected);
                NotifyOfPropertyChange(() => Scanning);
                eventAggregator.PublishOnBackgroundThreadAsync(State);
            }
        }

        /// <summary>
        /// Set from HandleAsync(ScanMode); the re-raised Can* flags all depend on the mode.
        /// </summary>
        public ScanMode CurrentMode
        {
            get => currentMode;
            set
            {
                currentMode = value;
                NotifyOfPropertyChange(nameof(CurrentMode));
                NotifyOfPropertyChange(() => CanLoadAlignmentFixture);
                NotifyOfPropertyChange(() => CanStartScanning);
                NotifyOfPropertyChange(() => CanEnableContinualAlignment);
                NotifyOfPropertyChange(() => CanShowLsf);
            }
        }

        /// <summary>
        /// Applying the level reconfigures every NLog rule, not just this class's logger.
        /// </summary>
        public LogLevel CurrentLogLevel
        {
            get => currentLogLevel;
            set
            {
                currentLogLevel = value;
                NotifyOfPropertyChange(() => CurrentLogLevel);
                SetLevelForAllRules(value);
            }
        }

        /// <summary>
        /// Passes through to LivePointData and raises no change notification of its own.
        /// </summary>
        public bool ShowLsf
        {
            get => LivePointData.ShowLsf;
            set => LivePointData.ShowLsf = value;
        }

        public bool ContinualAlignmentUpdate
        {
            get => AutoAlignment.ContinualAlignmentUpdate;
            set => AutoAlignment.ContinualAlignmentUpdate = value;
        }

        /// <summary>
        /// Set during Connect and mirrored from AutoAlignment busy messages.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => CanConnect);
                NotifyOfPropertyChange(() => CanStartScanning);
            }
        }

        /// <summary>
        /// False while Scanning, so connecting or disconnecting is blocked until scanning stops.
        /// </summary>
        public bool CanConnect => State switch
        {
            ConnectionState.Disconnected => true,
            ConnectionState.Connected => true,
            _ => false
        };

        /// <summary>
        /// Connected also covers Scanning, so the button stays enabled to stop a scan;
        /// AutoAlignment mode disables it.
        /// </summary>
        public bool CanStartScanning => Connected && CurrentMode != Models.ScanMode.AutoAlignment;

        public string ConnectButtonString => Connected ? "Disconnect" : "Connect";

        /// <summary>
        /// Uses CanConnect as the test: Connected gives "Start Scanning", while Scanning gives
        /// "Stop Scanning".
        /// </summary>
        public string StartButtonString => CanConnect ? "Start Scanning" : "Stop Scanning";

        public bool Connected => State switch
        {
            ConnectionState.Connected => true,
            ConnectionState.Scanning => true,
            _ => false
        };
        public bool Scanning => State == ConnectionState.Scanning;

        public bool CanLoadAlignmentFixture => CurrentMode == Models.ScanMode.AutoAlignment;

        public bool CanEnableContinualAlignment => CurrentMode == Models.ScanMode.AutoAlignment;

        public bool CanShowLsf => CurrentMode == Models.ScanMode.Data;

        public static string TitleString => $"CyreTo JS-50 SensorTester - v{AssemblyVersionHelper.Version} - LEGACY";

        /// <summary>
        /// The scan window and alignment editors start collapsed. configurationEditorVisibility
        /// keeps the enum default, which is Visible.
        /// </summary>
        private Visibility scanWindowEditorVisibility = Visibility.Collapsed;
        private Visibility alignmentEditorVisibility = Visibility.Collapsed;
        private bool logVisible;
        private Visibility configurationEditorVisibility;
        private ConnectionState state;
        private bool isBusy;

        /// <summary>
        /// Stores the injected children and subscribes for messages before setting the initial log
        /// level and mode. Setting CurrentLogLevel to Info makes every NLog rule log from Info
        /// upward.
        /// </summary>
        public ShellViewModel(
            IDialogService dialogService,
            IEventAggregator eventAggregator,
            ScanSystemViewModel scanSystemViewModel,
            EditScanWindowViewModel scanWindowViewModel,
            EditAlignmentViewModel alignmentViewModel,
            EditConfigurationViewModel configurationEditor,
            ScanModeViewModel scanMode,
            LivePointDataViewModel livePointData,
            LiveImageDataViewModel liveImageData,
            AutoAlignmentViewModel autoAlignmentViewModel,
            PhaseEditorViewModel phaseTableEditor, 
            ImageDistributor imageDistributor)
        {
            DialogService = dialogService;
            ScanSystemEditor = scanSystemViewModel;
            ScanWindowEditor = scanWindowViewModel;
            AlignmentEditor = alignmentViewModel;
            ConfigurationEditor = configurationEditor;
            ScanMode = scanMode;
            LivePointData = livePointData;
            LiveImageData = liveImageData;
            AutoAlignment = autoAlignmentViewModel;
            PhaseTableEditor = phaseTableEditor;

            log.Debug("Lifecycle: ShellViewModel created.");
            // Checked before SubscribeOnUIThread, which needs a non-null aggregator.
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.imageDistributor = imageDistributor;
            eventAggregator.SubscribeOnUIThread(this);

            LogVisible = false;
            CurrentLogLevel = LogLevel.Info;
            // Sets the child ScanMode view model's mode; this class's own CurrentMode changes only
            // through HandleAsync(ScanMode).
            ScanMode.CurrentMode = Models.ScanMode.Data;

            // Starts the update check only when the manifest file exists. Any exception is
            // swallowed, so an unreachable share cannot stop construction.
            try
            {
                if (File.Exists("\\\\updates.example\\share\\Tools\\SensorTester.xml"))
                {
                    AutoUpdater.Start("\\\\updates.example\\share\\Tools\\SensorTester.xml", System.Reflection.Assembly.GetExecutingAssembly());
                }
            }
            catch { }

            // PhaseTableEditor subscriptions
            ScanSystemEditor.ScanHeadAdded += PhaseTableEditor.HeadAdded;
            // Keeps PhaseTableEditor informed when heads are added or removed and when the maximum
            // laser-on value changes.
            ScanSystemEditor.ScanHeadRemoved += PhaseTableEditor.HeadRemoved;
            ConfigurationEditor.MaxLaserOnChanged += PhaseTableEditor.MaxLaserOnChanged;
        }

        public IDialogService DialogService { get; }
        public ScanSystemViewModel ScanSystemEditor { get; }
        public EditScanWindowViewModel ScanWindowEditor { get; }
        public EditAlignmentViewModel AlignmentEditor { get; }
        public EditConfigurationViewModel ConfigurationEditor { get; }
        public ScanModeViewModel ScanMode { get; }
        public LivePointDataViewModel LivePointData { get; }
        public LiveImageDataViewModel LiveImageData { get; }
        public AutoAlignmentViewModel AutoAlignment { get; }
        public PhaseEditorViewModel PhaseTableEditor { get; }

        /// <summary>
        /// Every state other than Disconnected, including Scanning, leads to Disconnect.
        /// </summary>
        public void ConnectDisconnect()
        {
            if (State == ConnectionState.Disconnected)
            {
                Connect();
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// A Disconnected state reaches the default branch and throws ArgumentOutOfRangeException.
        /// </summary>
        public void StartStopScanning()
        {
            switch (State)
            {
                case ConnectionState.Connected:
                    StartScanning();
                    break;
                case ConnectionState.Scanning:
                    StopScanning();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void LoadAlignmentFixture()
        {
            AutoAlignment.OpenFixture();
        }

        /// <summary>
        /// Toggles the editor: Collapsed or Hidden becomes Visible, and Visible becomes Collapsed.
        /// The two methods below follow the same pattern.
        /// </summary>
        public void ShowWindowEditor()
        {
            ScanWindowEditorVisibility = ScanWindowEditorVisibility switch
            {
                Visibility.Collapsed => Visibility.Visible,
                Visibility.Hidden => Visibility.Visible,
                _ => Visibility.Collapsed
            };
        }

        public void ShowAlignmentEditor()
        {
            AlignmentEditorVisibility = AlignmentEditorVisibility switch
            {
                Visibility.Collapsed => Visibility.Visible,
                Visibility.Hidden => Visibility.Visible,
                _ => Visibility.Collapsed
            };
        }

        public void ShowConfigurationEditor()
        {
            ConfigurationEditorVisibility = ConfigurationEditorVisibility switch
            {
                Visibility.Collapsed => Visibility.Visible,
                Visibility.Hidden => Visibility.Visible,
                _ => Visibility.Collapsed
            };
        }

        /// <summary>
        /// Parses a level name such as "Debug" through NLog; an unknown name makes FromString throw
        /// before CurrentLogLevel changes.
        /// </summary>
        public void SetLevel(string level) => CurrentLogLevel = LogLevel.FromString(level);

        /// <summary>
        /// Runs on the calling thread and blocks it while disconnecting and connecting. Connection
        /// failures are reported in a dialog and logged. The last catch takes every Exception, so
        /// IsBusy is always cleared afterwards, and State stays unchanged when an exception occurs.
        /// </summary>
        private void Connect()
        {
            IsBusy = true;

            try
            {
                if (ScanSystemEditor.ScanSystem.IsConnected)
                {
                    ScanSystemEditor.Disconnect();
                }

                // Polls every 250 ms with no timeout until the old connection reports closed.
                while (ScanSystemEditor.ScanSystem.IsConnected)
                {
                    // Wait for ScanSystem to finish disconnecting before reconnecting
                    Thread.Sleep(250);
                }

                // A fresh source per connection lets Disconnect cancel only the Distributors
                // created during this connection.
                cancellationTokenSource = new CancellationTokenSource();
                token = cancellationTokenSource.Token;
                // The returned collection holds the heads that failed to connect within the
                // 3-second timeout.
                IReadOnlyCollection<ScanHead> connectionResults = ScanSystemEditor.Connect(TimeSpan.FromSeconds(3));
                // An empty result means every head connected.
                if (connectionResults.Count == 0)
                {
                    State = ConnectionState.Connected;

                    foreach (ScanHead head in ScanSystemEditor.ScanSystem.ScanHeads)
                    {
                        log.Info($"Connected to {head.SerialNumber} with IP {head.IpAddress}");
                    }

                    // Live image data is configured with the connected heads before any Image-mode
                    // scan can start.
                    LiveImageData.Configure(ScanSystemEditor.ScanSystem.ScanHeads.ToList());
                }
                else
                {
                    State = ConnectionState.Disconnected;
                    string connectionFailure = "";
                    foreach (ScanHead sensor in connectionResults)
                    {
                        connectionFailure += $"{sensor.SerialNumber}, ";
                    }

                    // For failed heads "A" and "B" the loop builds "A, B, ", and trimming yields
                    // "A, B".
                    connectionFailure = connectionFailure.TrimEnd(' ', ',');

                    DialogService.ShowMessageBox(this, "Failed to connect to scan heads: " + connectionFailure, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (SocketException socketEx)
            {
                string exceptionMessage = $"{socketEx.GetType()} caught trying to connect to scan heads: {socketEx.Message}";
                DialogService.ShowMessageBox(this, exceptionMessage + "\r\n" + "Verify all scan heads listed under \"Active Heads\" have an IP address and are connected to the network.", $"{socketEx.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information);
                log.Error(exceptionMessage);
            }
            catch (VersionCompatibilityException compatEx)
            {
                string exceptionMessage = $"{compatEx.GetType()} caught trying to connect to scan heads: {compatEx.Message}";
                DialogService.ShowMessageBox(this, exceptionMessage, $"{compatEx.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information);
                log.Error(exceptionMessage);
            }
            catch (Exception connectEx)
            {
                string exceptionMessage = $"{connectEx.GetType()} caught trying to connect to scan heads: {connectEx.Message}";
                DialogService.ShowMessageBox(this, exceptionMessage, $"{connectEx.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information);
                log.Error(exceptionMessage);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Cancels the token first so the Distributor sees cancellation before the scan system
        /// disconnects.
        /// </summary>
        private void Disconnect()
        {
            cancellationTokenSource?.Cancel();

            try
            {
                ScanSystemEditor.Disconnect();
            }
            catch (Exception disconnectEx)
            {
                string exceptionMessage =
                    $"{disconnectEx.GetType()} caught trying to start disconnect: {disconnectEx.Message}";
                DialogService.ShowMessageBox(this, exceptionMessage, $"{disconnectEx.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information);
                log.Error(exceptionMessage);
            }

            // Reached even when the disconnect throws, so the UI always returns to Disconnected.
            State = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Rebuilds the scan system's phase table from PhaseTableEditor and then starts the current
        /// mode. State becomes Scanning only if everything succeeds; on any exception a dialog is
        /// shown and State stays Connected, though the phase table may already have been rebuilt.
        /// </summary>
        private void StartScanning()
        {
            try
            {
                List<ScanHead> activeScanHeads = ScanSystemEditor.ScanSystem.ScanHeads.ToList();

                ScanSystem system = ScanSystemEditor.ScanSystem;
                system.ClearPhaseTable();
                // Phases with no selected items are skipped, which closes the gaps. If only phases
                // 0 and 2 have items, the system receives two phases.
                for (int i = 0; i < PhaseTableEditor.NumPhases; i++)
                {
                    List<Tuple<uint, Camera, Laser>> phaseableItems = PhaseTableEditor.GetSelectedPhaseableItemsForPhase(i);
                    if (phaseableItems.Count > 0)
                    {
                        system.AddPhase();
                        foreach (Tuple<uint, Camera, Laser> item in phaseableItems)
                        {
                            // The first active head's product type decides whether each element
                            // uses the camera (Item2) or the laser (Item3). First throws when no
                            // heads exist, and the surrounding catch reports that.
                            switch (activeScanHeads.First().Type)
                            {
                                case ProductType.JS50WX:
                                case ProductType.JS50WSC:
                                case ProductType.JS50MX:
                                    system.AddPhaseElement(item.Item1, item.Item2);
                                    break;
                                case ProductType.JS50X6B20:
                                case ProductType.JS50X6B30:
                                case ProductType.JS50Z820:
                                case ProductType.JS50Z830:
                                    system.AddPhaseElement(item.Item1, item.Item3);
                                    break;
                                case ProductType.Unknown:
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                }

                // Clamps the requested period to the system minimum. With a minimum of 500 µs, a
                // request of 200 µs becomes 500 µs and a request of 1000 µs stays 1000 µs.
                uint minScanPeriod = ScanSystemEditor.ScanSystem.GetMinScanPeriod();
                uint scanPeriod = ScanMode.ScanDataSettings.ScanPeriodUs < minScanPeriod
                    ? minScanPeriod
                    : ScanMode.ScanDataSettings.ScanPeriodUs;
                // Image mode needs a selected head and gives it to both LiveImageData and
                // imageDistributor before starting. Data mode configures the point view and builds
                // a Distributor with this connection's token, then starts profile scanning at the
                // clamped period.
                switch (CurrentMode)
                {
                    case Models.ScanMode.Image:
                        if (!ScanSystemEditor.HeadIsSelected)
                        {
                            throw new InvalidOperationException("Scan head is not selected.");
                        }

                        LiveImageData.ActiveScanHead = ScanSystemEditor.SelectedActiveHead;
                        imageDistributor.ActiveHead = ScanSystemEditor.SelectedActiveHead;
                        imageDistributor.Start();
                        break;
                    case Models.ScanMode.Data:
                        LivePointData.Configure(activeScanHeads);
                        distributor = new Distributor(ScanSystemEditor.ScanSystem, eventAggregator, token);
                        ScanSystemEditor.ScanSystem.StartScanning(scanPeriod, ScanMode.ScanDataSettings.ActiveResolution, ScanningMode.Profile);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                State = ConnectionState.Scanning;
            }
            catch (Exception startScanningEx)
            {
                string exceptionMessage =
                    $"{startScanningEx.GetType()} caught trying to start scanning: {startScanningEx.Message}";
                DialogService.ShowMessageBox(this, exceptionMessage, $"{startScanningEx.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information);
                log.Error(exceptionMessage);
            }
        }

        /// <summary>
        /// Chooses what to stop from CurrentMode at the moment of stopping. The token is not
        /// cancelled here; that happens only in Disconnect.
        /// </summary>
        private void StopScanning()
        {
            if (CurrentMode == Models.ScanMode.Image)
            {
                imageDistributor.Stop();
            }
            else
            {
                ScanSystemEditor.ScanSystem.StopScanning();
            }

            State = ConnectionState.Connected;
        }

        /// <summary>
        /// Each rule is set to log from level up to Off. ReconfigExistingLoggers applies the
        /// change to loggers already created, such as the static one here.
        /// </summary>
        private static void SetLevelForAllRules(LogLevel level)
        {
            // Each rule logs from the chosen level up to Off, so a level of Warn drops Info and
            // Debug.
            foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
            {
                rule.SetLoggingLevels(level, LogLevel.Off);
            }

            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Setting CurrentMode re-raises the mode-dependent Can* guards.
        /// </summary>
        public Task HandleAsync(ScanMode message, CancellationToken cancellationToken)
        {
            CurrentMode = message;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hands the selected head to five child view models in one chained assignment. A null
        /// message or a null selected head throws ArgumentNullException before any assignment takes
        /// place.
        /// </summary>
        public Task HandleAsync(ScanSystemViewModel message, CancellationToken cancellationToken)
        {
            ScanWindowEditor.ScanHead = AlignmentEditor.ScanHead = ConfigurationEditor.ScanHead = LiveImageData.ActiveScanHead = AutoAlignment.ScanHead =
                message?.SelectedActiveHead ?? throw new ArgumentNullException(nameof(message));
            AutoAlignment.ScanSystem = message.ScanSystem;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Mirrors the auto-alignment busy flag; a null message counts as not busy.
        /// </summary>
        public Task HandleAsync(AutoAlignmentViewModel message, CancellationToken cancellationToken)
        {
            IsBusy = message?.IsBusy ?? false;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed state needs releasing: the cancellation token source when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                cancellationTokenSource?.Dispose();
            }

            disposed = true;
        }
    }
}
