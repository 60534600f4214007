/*
 * Keeps a ScanSystem measured in inches and lets the user build it up by typed serial number or
 * through a discovery dialog, remove heads, and connect or disconnect. Construction subscribes to
 * the event aggregator and starts a background network search, whose results later give the
 * product type when a head is added by serial alone. Adding and removing are blocked while the
 * system is connected, and changes to the heads or the selection are pushed to bindings with
 * NotifyOfPropertyChange. Edit view models published with SaveAllRequest set make it copy one
 * head's alignment, configuration or window to all heads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Caliburn.Micro;

using CyreTo.Pinchot;
using CyreTo.Tooling;

using MvvmDialogs;

using NLog;
using LogManager = NLog.LogManager;

namespace SensorTester.ViewModels
{
    public class ScanSystemViewModel : 
        Screen, 
        IHandle<EditAlignmentViewModel>,
        IHandle<EditConfigurationViewModel>,
        IHandle<EditScanWindowViewModel>
    {
        /// <summary>
        /// Carries the head for ScanHeadAdded and ScanHeadRemoved.
        /// </summary>
        public class ScanHeadEventArgs : EventArgs
        {
            public ScanHead Head { get; set; }
        }

        public ScanSystemViewModel(IWindowManager windowManager, IDialogService dialogService, IEventAggregator eventAggregator)
        {
            this.windowManager = windowManager;
            this.dialogService = dialogService;
            this.eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes the HandleAsync methods run there, which the
            // message boxes shown by ShowErrorMessage need.
            this.eventAggregator.SubscribeOnUIThread(this);
            AddableScanner = "";

            ScanSystem = new ScanSystem(ScanSystemUnits.Inches);

            // DiscoverDevices is async void and is not awaited, so the constructor returns before
            // the search ends and discoveredDevices may still be empty when Add runs.
            DiscoverDevices();
        }

        /// <summary>
        /// Filled by DiscoverDevices and read by Add to find a product type from a serial number.
        /// </summary>
        private readonly List<JSDeviceInfo> discoveredDevices = [];
        private string addableScanner;
        private readonly IWindowManager windowManager;
        private readonly IDialogService dialogService;
        private readonly IEventAggregator eventAggregator;
        private ScanHead selectedActiveHead;
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds a fresh copy on every read, so the view only sees changes after a
        /// NotifyOfPropertyChange for ActiveHeads.
        /// </summary>
        public IObservableCollection<ScanHead> ActiveHeads => GetActiveHeads();

        public ScanSystem ScanSystem { get; }

        public ScanHead SelectedActiveHead
        {
            get => selectedActiveHead;
            set
            {
                selectedActiveHead = value;
                NotifyOfPropertyChange(() => SelectedActiveHead);
                NotifyOfPropertyChange(() => CanRemove);
                NotifyOfPropertyChange(() => HeadIsSelected);
                // The whole view model is published, not awaited, so other subscribers can react
                // to the new selection.
                eventAggregator.PublishOnBackgroundThreadAsync(this);
            }
        }

        public bool HeadIsSelected => ScanSystem.ScanHeads.Count != 0 && SelectedActiveHead != null;

        public string AddableScanner
        {
            get => addableScanner;
            set
            {
                addableScanner = value;
                NotifyOfPropertyChange(() => AddableScanner);
                NotifyOfPropertyChange(() => CanAdd);
            }
        }

        /// <summary>
        /// Requires text that uint.TryParse accepts, the same text Add later passes to uint.Parse;
        /// for example "12345" enables Add and "abc" or "-1" does not.
        /// </summary>
        public bool CanAdd => uint.TryParse(AddableScanner, out _) && !ScanSystem.IsConnected;

        public bool CanRemove => SelectedActiveHead != null && !ScanSystem.IsConnected;

        public static bool CanDiscover => true;

        public event EventHandler<ScanHeadEventArgs> ScanHeadAdded;

        public event EventHandler<ScanHeadEventArgs> ScanHeadRemoved;

        protected virtual void OnScanHeadAdded(ScanHeadEventArgs e)
        {
            ScanHeadAdded?.Invoke(this, e);
        }

        protected virtual void OnScanHeadRemoved(ScanHeadEventArgs e)
        {
            ScanHeadRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Passes the typed serial with ProductType.Unknown, so the product type is looked up in
        /// discoveredDevices.
        /// </summary>
        public void Add()
        {
            Add(AddableScanner);
        }

        private void Add(string selectedDeviceSerialNumber, ProductType selectedDeviceProduct = ProductType.Unknown)
        {
            // The new ID is one more than the highest existing ID, or 0 when there are none; with
            // IDs 0, 1 and 3 the new head gets 4.
            var nextOffsetId = ScanSystem.ScanHeads.Count == 0 ? 0 : ScanSystem.ScanHeads.Select(s => s.ID).Max() + 1;
            try
            {
                if (selectedDeviceProduct == ProductType.Unknown)
                {
                    // Matches the serial by exact string equality; when the device is not found,
                    // for example because discovery has not finished, JS50WX is assumed.
                    selectedDeviceProduct = discoveredDevices.FirstOrDefault(q => q.SerialNumber.Equals(selectedDeviceSerialNumber))?.Product ?? ProductType.JS50WX;
                }

                // All heads must be the model of the first head; a mismatch shows a message and
                // returns without changing the system.
                if (ScanSystem.ScanHeads.Count > 0 && ScanSystem.ScanHeads.First().Type != selectedDeviceProduct)
                {
                    dialogService.ShowMessageBox(this,
                        "Can not add scan head #" + selectedDeviceSerialNumber +
                        " to the scan system, because it is a different model from the already existing scan heads.  SensorTester does not support this configuration.",
                        "Mixed product types not supported.", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var scanHead = ScanSystem.CreateScanHead(uint.Parse(selectedDeviceSerialNumber), nextOffsetId);

                // Every new head starts with a default ScanHeadConfiguration and zero roll, X
                // shift and Y shift.
                var scannerConfig = new ScanHeadConfiguration();
                scanHead.Configure(scannerConfig);

                scanHead.SetAlignment(0.0, 0.0, 0.0);

                // Clearing the entry also refreshes CanAdd through the property setter.
                AddableScanner = "";
                NotifyOfPropertyChange(() => ActiveHeads);

                // Going through the setter also refreshes CanRemove and HeadIsSelected and
                // publishes the new selection.
                SelectedActiveHead = scanHead;

                OnScanHeadAdded(new ScanHeadEventArgs { Head = scanHead});
            }
            catch (Exception e) when (e is InvalidOperationException or ArgumentException)
            {
                // Only InvalidOperationException and ArgumentException are caught here; any other
                // exception leaves Add.
                ShowErrorMessage($"Failed to add scan head: {AddableScanner}", e);
            }
        }

        public void Remove()
        {
            // The index comes from a copy taken before removal and is used to pick a neighbour
            // afterwards.
            var index = ActiveHeads.IndexOf(SelectedActiveHead);
            // Raised before the head leaves the scan system, so handlers still see it there.
            OnScanHeadRemoved(new ScanHeadEventArgs {Head = SelectedActiveHead});

            ScanSystem.RemoveScanHead(SelectedActiveHead);

            if (ActiveHeads.Count == 0)
            {
                SelectedActiveHead = null;
            }
            else if (index == 0)
            {
                SelectedActiveHead = ActiveHeads[0];
            }
            else if(index == ActiveHeads.Count)
            {
                SelectedActiveHead = ActiveHeads.Last();
            }
            else
            {
                SelectedActiveHead = ActiveHeads[index];
            }

            NotifyOfPropertyChange(() => ActiveHeads);
            NotifyOfPropertyChange(() => SelectedActiveHead);
        }

        /// <summary>
        /// Bound to a key event; Enter adds the typed serial only when CanAdd allows it.
        /// </summary>
        public void AddableScannerKeyDown(object keyArgs)
        {
            var kargs = keyArgs as KeyEventArgs;
            if (kargs != null && kargs.Key == Key.Enter && kargs.IsDown && CanAdd)
            {
                Add();
            }
        }

        public void Discover()
        {
            // The dialog view model is resolved from the IoC container and refreshed before it is
            // shown.
            var dsVm = IoC.Get<DiscoveryDialogViewModel>(null);
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dsVm.Refresh();
            // Result blocks the caller until the modal dialog closes.
            bool? result = windowManager.ShowDialogAsync(dsVm, null, settings).Result;
            if (result == true)
            {
                // The chosen device supplies its own product type, so no lookup in
                // discoveredDevices is needed.
                Add(dsVm.SelectedDevice.SerialNumber, dsVm.SelectedDevice.Product);
            }
        }

        public IReadOnlyCollection<ScanHead> Connect(TimeSpan connectTimeout)
        {
            // Devices are searched again right before connecting, within the given timeout, and
            // the heads returned by ScanSystem.Connect are passed back to the caller.
            ScanSystem.DiscoverDevices();
            var heads = ScanSystem.Connect(connectTimeout);
            NotifyOfPropertyChange(() => ActiveHeads);
            // Connection state gates adding and removing, so CanAdd and CanRemove are refreshed
            // here and in Disconnect.
            NotifyOfPropertyChange(() => CanAdd);
            NotifyOfPropertyChange(() => CanRemove);
            return heads;
        }

        public void Disconnect()
        {
            ScanSystem.Disconnect();
            // Polls every 100 ms with no time limit, blocking the calling thread until the system
            // reports it is disconnected.
            while (ScanSystem.IsConnected)
            { Thread.Sleep(100);}

            NotifyOfPropertyChange(() => ActiveHeads);
            NotifyOfPropertyChange(() => CanAdd);
            NotifyOfPropertyChange(() => CanRemove);
        }

        public void RemoveAll()
        {
            // Only the scan system is cleared and no ScanHeadRemoved events fire; the views are
            // told that the heads and the selection are gone.
            ScanSystem.RemoveAllScanHeads();
            SelectedActiveHead = null;
            NotifyOfPropertyChange(() => ActiveHeads);
        }

        private IObservableCollection<ScanHead> GetActiveHeads()
        {
            var activeHeadsCollection = new BindableCollection<ScanHead>();
            foreach (var activeHead in ScanSystem.ScanHeads)
            {
                activeHeadsCollection.Add(activeHead);
            }
            return activeHeadsCollection;
        }

        /// <summary>
        /// Each head is tried on its own, so a failure on one head shows a message and the loop
        /// goes on, leaving the other heads updated.
        /// </summary>
        private void SetAlignmentAll(AlignmentParameters alignment)
        {
            foreach (var scanHead in ScanSystem.ScanHeads)
            {
                try
                {
                    scanHead.SetAlignment(alignment.Roll, alignment.ShiftX, alignment.ShiftY);
                }
                catch (Exception e) when (e is ArgumentException or InvalidOperationException)
                {
                    ShowErrorMessage($"Failed to set alignment on scan head {scanHead.ID}", e);
                }
            }
        }

        /// <summary>
        /// Applies the same configuration object to every head, with per-head error handling as in
        /// SetAlignmentAll.
        /// </summary>
        private void SetConfigurationAll(ScanHeadConfiguration configuration)
        {
            foreach (var scanHead in ScanSystem.ScanHeads)
            {
                try
                {
                    scanHead.Configure(configuration);
                }
                catch (Exception e) when (e is ArgumentException or InvalidOperationException)
                {
                    ShowErrorMessage($"Failed to set configuration on scan head {scanHead.ID}", e);
                }
            }
        }

        /// <summary>
        /// Applies the same window to every head, with per-head error handling as in
        /// SetAlignmentAll.
        /// </summary>
        private void SetWindowAll(ScanWindow window)
        {
            foreach (var scanHead in ScanSystem.ScanHeads)
            {
                try
                {
                    scanHead.SetWindow(window);
                }
                catch (Exception e) when (e is ArgumentException or InvalidOperationException)
                {
                    ShowErrorMessage($"Failed to set window on scan head {scanHead.ID}", e);
                }
            }
        }

        private void ShowErrorMessage(string message, Exception e)
        {
            // The box title is the exception's type name; the full exception goes to the log.
            dialogService.ShowMessageBox(this, message, $"{e.GetType()}", MessageBoxButton.OK, MessageBoxImage.Error);

            Log.Error(e);
        }

        public Task HandleAsync(EditAlignmentViewModel editAlignmentViewModel, CancellationToken cancellationToken)
        {
            if (editAlignmentViewModel == null)
            {
                throw new ArgumentNullException(nameof(editAlignmentViewModel));
            }

            // Published edits of a single head are ignored here; only a save-all request is copied
            // to the other heads.
            if (!editAlignmentViewModel.SaveAllRequest)
            {
                return Task.CompletedTask;
            }

            // The alignment to copy is the value of the first entry in the edited head's
            // Alignments.
            SetAlignmentAll(editAlignmentViewModel.ScanHead.Alignments.First().Value);

            return Task.CompletedTask;
        }

        public Task HandleAsync(EditConfigurationViewModel editConfigurationViewModel, CancellationToken cancellationToken)
        {
            if (editConfigurationViewModel == null)
            {
                throw new ArgumentNullException(nameof(editConfigurationViewModel));
            }

            if (!editConfigurationViewModel.SaveAllRequest)
            {
                return Task.CompletedTask;
            }

            // The edited head's configuration is applied to all heads, the edited one included.
            SetConfigurationAll(editConfigurationViewModel.ScanHead.Configuration);

            return Task.CompletedTask;
        }

        public Task HandleAsync(EditScanWindowViewModel editScanWindowViewModel, CancellationToken cancellationToken)
        {
            if (editScanWindowViewModel == null)
            {
                throw new ArgumentNullException(nameof(editScanWindowViewModel));
            }

            if (!editScanWindowViewModel.SaveAllRequest)
            {
                return Task.CompletedTask;
            }

            // The window comes from the edit view model itself, not from its head.
            SetWindowAll(editScanWindowViewModel.Window);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Perform a fire and forget search on the network for scan heads, ignoring any exceptions during the operation
        /// </summary>
        private async void DiscoverDevices()
        {
            try
            {
                // The list is cleared first, so it stays empty until the search returns, and stays
                // empty if the search throws.
                discoveredDevices.Clear();
                // Only scan heads are requested, not sync devices.
                discoveredDevices.AddRange(await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions
                {
                    ShowScanHeads = true,
                    ShowScanSyncs = false
                }));
            }
            catch(Exception)
            {
                // ignore errors
            }
        }
    }
}
