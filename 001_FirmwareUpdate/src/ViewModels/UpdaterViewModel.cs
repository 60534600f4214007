/*
 * Drives firmware updates for the selected network devices, plus a calibration restart for
 * eligible scan heads, and reports progress to the UI through the event aggregator. BrowseForFile
 * sets UpdateFilePath, which enables PerformUpdate. PerformUpdate sends ".bin" files to a
 * sequential HTTP upload for ScanSync devices, and any other file to the scan head path, which
 * downloads each head's log and then hands the file to ScanHeadUpdater. Both paths share one
 * cancellation token that is renewed per run and tripped by Cancel, and both finish by publishing
 * a non-busy ProgressUpdate. Setting SingleSelection recomputes which selected devices qualify for
 * the intrinsic correction that ShowIntrinsicFixDialog applies.
 */
using Caliburn.Micro;
using CyreTo.Pinchot;
using CyreTo.Tooling;
using CyreTo.Tooling.Services;
using CyreTo.Tooling.Update;
using JSUIComponents.Dialogs;
using FirmwareUpdate.Models;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.MessageBox;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
namespace FirmwareUpdate.ViewModels
{
    public class UpdaterViewModel : Caliburn.Micro.Screen
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IDialogService dialogService;
        private readonly IWindowManager windowManager;
        private readonly AppLoggerService appLoggerService;
        private readonly ScanServerLogService scanServerLogService;
        /// <summary>
        /// Token of the current run, read by the update loops and by SendProgressUpdate and
        /// EndProgressUpdate. Before the first PerformUpdate it is the default token, which can
        /// never be canceled.
        /// </summary>
        private CancellationToken token;
        /// <summary>
        /// Created up front so Cancel has a source to cancel before any run. PerformUpdate replaces
        /// it each run, so Cancel affects only the latest run.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private List<JSDeviceInfo> selectedDevices;

        public List<JSDeviceInfo> SelectedDevices
        {
            get => selectedDevices;
            set
            {
                selectedDevices = value;
                NotifyOfPropertyChange(() => SelectedDevices);
            }
        }

        private JSDeviceInfo singleSelection;
        public JSDeviceInfo SingleSelection
        {
            get => singleSelection;
            set
            {
                singleSelection = value;
                // Eligibility is recomputed from SelectedDevices, not from this single item.
                // SelectedDevices must therefore already hold the current list when this setter
                // runs, because a null list makes the filter throw.
                CheckForIntrinsicCorrection();

                NotifyOfPropertyChange(() => SingleSelection);
            }
        }

        /// <summary>
        /// Under Caliburn.Micro's Can-prefix convention this guards PerformUpdate, and it turns
        /// true once any file path is set.
        /// </summary>
        public bool CanPerformUpdate => !string.IsNullOrEmpty(UpdateFilePath);

        private string updateFilePath;

        public string UpdateFilePath
        {
            get => updateFilePath;
            set
            {
                updateFilePath = value;
                NotifyOfPropertyChange(() => UpdateFilePath);
                // CanPerformUpdate is computed rather than stored, so it has to be re-announced
                // here for the guard to refresh.
                NotifyOfPropertyChange(() => CanPerformUpdate);
            }
        }

        private bool isEligibleForIntrinsicCorrection;

        public bool IsEligibleForIntrinsicCorrection
        {
            get => isEligibleForIntrinsicCorrection;
            set
            {
                isEligibleForIntrinsicCorrection = value;
                NotifyOfPropertyChange(() => IsEligibleForIntrinsicCorrection);
            }
        }

        /// <summary>
        /// Filled by CheckForIntrinsicCorrection and consumed by ShowIntrinsicFixDialog. It stays
        /// null until SingleSelection is first set.
        /// </summary>
        private List<JSDeviceInfo> eligibleDevices;
        public UpdaterViewModel(IWindowManager windowManager, IEventAggregator eventAggregator,
            IDialogService dialogService, AppLoggerService appLoggerService, ScanServerLogService scanServerLogService)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
            this.appLoggerService = appLoggerService;
            this.scanServerLogService = scanServerLogService;
        }

        public void BrowseForFile()
        {
            // Try to figure out where the program as launched from -lets us start in a logical place (usually)

            var assyPath = Path.GetDirectoryName(Environment.ProcessPath); // bin
            // Two levels above the executable's directory. If that folder's name starts with
            // "cyreto-", the dialog opens there. Otherwise it opens in the executable's own
            // directory.
            var topPath = Path.GetFullPath(assyPath + "\\..\\..");
            // Example: with the executable in ...\cyreto-tools\app\bin, topPath is
            // ...\cyreto-tools and the dialog starts there. The prefix check is case-sensitive.
            var initialDirectory = Path.GetFileName(topPath).StartsWith("cyreto-")?
                topPath : assyPath;

            var ofDlg = new OpenFileDialogSettings
            {
                Title = "Pick a Firmware File",
                InitialDirectory = initialDirectory,
                Filter = "JS-50 Firmware Files|*.update;*.gz|Scan Sync Firmware Files|*.bin|All Files|*.*"
            };
            // The dialog returns a nullable bool, so only an explicit true changes the path.
            // Canceling keeps the previously chosen file.
            if (dialogService.ShowOpenFileDialog(this, ofDlg) == true)
            {
                UpdateFilePath = ofDlg.FileName;
            }
        }

        public async void PerformUpdate()
        {
            // A fresh source per run means a Cancel from an earlier run cannot abort this one.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            // The extension match is exact and case-sensitive. "fw.bin" goes to ScanSync, while
            // "fw.BIN", "fw.gz" or a name with no extension all go to the scan head update.
            if (Path.GetExtension(UpdateFilePath) != ".bin")
                await UpdateScanHeads().ConfigureAwait(false);
            else
                await UpdateScanSyncs().ConfigureAwait(false);
        }

        public void Cancel()
        {
            tokenSource.Cancel();
        }

        private async Task UpdateScanSyncs()
        {
            // Devices are updated one at a time in list order, and scan heads in the selection are
            // ignored here.
            var scanSyncDevices = SelectedDevices.Where(x => x.DeviceType == ResponseDeviceType.ScanSync).ToList();
            foreach (JSDeviceInfo deviceInfo in scanSyncDevices)
            {
                try
                {
                    // Cancellation is checked before each device's upload. The HTTP send is not
                    // given the token, so an upload that has already started runs to completion.
                    token.ThrowIfCancellationRequested();
                    await SendProgressUpdate($"Updating device: {deviceInfo.SerialNumber}", 0, 100).ConfigureAwait(false);
                    await Task.Delay(TimeSpan.FromSeconds(1));

                    // Each device gets its own client, file stream and request, all disposed at
                    // the end of the iteration. The file is therefore read from the start for
                    // every device.
                    using var client = new HttpClient();
                    client.BaseAddress = new Uri($"http://{deviceInfo.IpAddress}");
                    using var stream = File.OpenRead(UpdateFilePath);
                    using var payload = new StreamContent(stream);
                    var requestContent = new MultipartFormDataContent
                    {
                        payload
                    };
                    // Rewrites the multipart Content-Type boundary parameter without its
                    // surrounding quotes. If the parameter were missing, First would throw and the
                    // general catch below would report it.
                    var contentBoundaryString = requestContent.Headers.ContentType.Parameters.First(o => o.Name == "boundary");
                    contentBoundaryString.Value = contentBoundaryString?.Value?.Replace("\"", string.Empty);

                    using var req = new HttpRequestMessage(HttpMethod.Post, "upload")
                    {
                        Content = requestContent
                    };
                    // Posts the file over plain HTTP to "upload", relative to the device's IP
                    // address.
                    var response = await client.SendAsync(req);

                    // A non-success status is shown but not thrown, so the loop moves to the next
                    // device without a dialog.
                    if (response.IsSuccessStatusCode)
                    {
                        await SendProgressUpdate($"Successfully updated {deviceInfo.SerialNumber}.", 100, 100).ConfigureAwait(false);
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    }
                    else
                    {
                        await SendProgressUpdate($"Failed to update {deviceInfo.SerialNumber}: {response.StatusCode} - {response.ReasonPhrase}.", 100, 100).ConfigureAwait(false);
                        await Task.Delay(TimeSpan.FromSeconds(5));
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancel is reported once, and the break below skips the remaining devices.
                    // The finally block still clears the progress display.
                    await SendProgressUpdate("Update canceled.", 0, 100).ConfigureAwait(false);
                    await Task.Delay(TimeSpan.FromSeconds(3));
                    // The remaining devices are not updated either.
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure is shown for ten seconds, logged, and put in a modal box.
                    // The loop then continues with the next device.
                    await SendProgressUpdate($"Failed to update {deviceInfo.SerialNumber}. Reason: {e.Message}", 0, 100).ConfigureAwait(false);

                    await Task.Delay(TimeSpan.FromSeconds(10));

                    var mbs = new MessageBoxSettings
                    {
                        Button = MessageBoxButton.OK,
                        Icon = MessageBoxImage.Error,
                        Caption = "Update failed unexpectedly!",
                        MessageBoxText = e.Message
                    };

                    appLoggerService.LogError($"{mbs.Caption}: {mbs.MessageBoxText}");
                    // After ConfigureAwait(false) this may run on a pool thread, so the box is
                    // marshalled to the UI thread's dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        dialogService.ShowMessageBox(this, mbs);
                    });
                }
                finally
                {
                    // Runs after every device, so the busy state is cleared and then raised again
                    // between devices.
                    await EndProgressUpdate().ConfigureAwait(false);
                }
            }
        }

        private async Task UpdateScanHeads()
        {
            try
            {
                var devices = SelectedDevices.Where(x => x.DeviceType == ResponseDeviceType.ScanHead).ToList();
                var warnings = new List<string>();
                // Keyed by serial, so each callback replaces that head's entry and the totals
                // cover only the heads reported so far.
                var progress = new ConcurrentDictionary<string, UpdateProgress>();

                await SendProgressUpdate($"Updating device(s): {string.Join(", ", devices.Select(d => $"{d.SerialNumber} from v{d.FwRevision}"))}", 0, 100).ConfigureAwait(false);
                // Thread.Sleep blocks the current thread for one second so the start message stays
                // visible.
                Thread.Sleep(TimeSpan.FromSeconds(1));

                // All logs are downloaded in parallel, and every download finishes before any
                // firmware is sent. A failure for one head is logged and skipped. Cancelling the
                // token stops the loop, and the resulting exception ends the update as canceled.
                await Parallel.ForEachAsync(devices, token, async (device, _) =>
                {
                    appLoggerService.LogInfo($"Downloading scan head log for {device.SerialNumber}.");
                    try
                    {
                        await scanServerLogService.DownloadScanHeadLog(device.SerialNumber).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // log and ignore - a failed head log retrieval doesn't impede firmware update.
                        appLoggerService.LogException(e, "Unexpected error occurred downloading scan head log");
                    }
                }).ConfigureAwait(false);

                try
                {
                    // Example: heads A at 50/100 and B at 25/100 produce the lines "A - 50.0%" and
                    // "B - 25.0%" (percent, one decimal) and an overall 75 of 200.
                    await ScanHeadUpdater.UpdateDevicesAsync(devices, updateFilePath, up =>
                    {
                        progress[up.Serial] = up;
                        var progressMessage = "Updating devices\n";
                        foreach (var (serial, deviceProgress) in progress)
                        {
                            progressMessage += $"{serial} - {(double)deviceProgress.Current / deviceProgress.Total:P1}\n";
                        }
                        var totalCurrent = progress.Values.Sum(p => p.Current);
                        var totalGoal = progress.Values.Sum(p => p.Total);
                        // The publish task is not awaited, so the callback returns without waiting
                        // for the UI to take the update.
                        SendProgressUpdate(progressMessage, totalCurrent, totalGoal).ConfigureAwait(false);
                    }, null, token);
                }
                catch (UpdateException e) when (e.Reason == UpdateExceptionReason.Warning)
                {
                    // Only a warning-type UpdateException is absorbed here; the run still counts
                    // as successful and the warning is shown below. Any other exception skips the
                    // success messages and goes to the outer handlers.
                    warnings.Add(e.Message);
                }

                await SendProgressUpdate($"Successfully updated device(s): {string.Join(", ", devices.Select(d => d.SerialNumber))}",
                    100, 100).ConfigureAwait(false);
                Thread.Sleep(TimeSpan.FromSeconds(1));

                // With no warnings, the user is told the heads will vanish from the network while
                // they reboot. Otherwise a warning box asks for a restart.
                if (warnings.Count == 0)
                {
                    await SendProgressUpdate($"Success! Scan head(s) will disappear from network while they reboot.", 100, 100).ConfigureAwait(false);
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                }
                else
                {
                    var msg = "Update(s) succeeded but with warnings:\n";
                    warnings.ForEach(w => msg += $"- {w}\n");
                    appLoggerService.LogWarning(msg);

                    var mbs = new MessageBoxSettings
                    {
                        Caption = "Restart needed!",
                        Icon = MessageBoxImage.Warning,
                        MessageBoxText = msg
                    };
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        dialogService.ShowMessageBox(this, mbs);
                    });
                }
            }
            catch (Exception e) when (e is OperationCanceledException or UpdateException { Reason: UpdateExceptionReason.Canceled })
            {
                // Both a token cancel and an updater-reported cancel end here quietly, with no
                // dialog.
                await SendProgressUpdate("Update canceled", 100, 100).ConfigureAwait(false);
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
            catch (UpdateException e)
            {
                var mbs = new MessageBoxSettings
                {
                    Icon = MessageBoxImage.Error,
                    MessageBoxText = e.Message
                };
                if (e.InnerException != null)
                {
                    mbs.MessageBoxText += $"\nInner exception:\n{e.InnerException.Message}";
                }
                // Maps the failure reason to a dialog caption, and any unlisted reason falls back
                // to the generic text.
                mbs.Caption = e.Reason switch
                {
                    UpdateExceptionReason.DeviceNotOnNetwork => "Device not found on network!",
                    UpdateExceptionReason.NeedIntermediateUpdate => "Need intermediate update!",
                    UpdateExceptionReason.FailedToConnect => "Failed to connect to scan head!",
                    UpdateExceptionReason.FileNotFound => "File not found!",
                    UpdateExceptionReason.BadUpdateFile => "Bad update file!",
                    UpdateExceptionReason.UpdateNotCompatible => "Update is not compatible with scan head!",
                    UpdateExceptionReason.Warning => "Warning!",
                    UpdateExceptionReason.Canceled => "Update canceled!",
                    UpdateExceptionReason.Unspecified => "Update failed for internal reasons!",
                    _ => "Update failed for internal reasons!",
                };
                appLoggerService.LogError($"{mbs.Caption}: {mbs.MessageBoxText}");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    dialogService.ShowMessageBox(this, mbs);
                });
            }
            catch (AggregateException e)
            {
                // Puts each inner exception's message on its own line, so two failures give
                // "first\nsecond\n".
                string message = string.Empty;

                foreach (Exception ex in e.InnerExceptions)
                {
                    message += $"{ex.Message}\n";
                }

                MessageBoxSettings mbs = new MessageBoxSettings
                {
                    Button = MessageBoxButton.OK,
                    Icon = MessageBoxImage.Error,
                    Caption = "Update failed unexpectedly!",
                    MessageBoxText = message
                };

                appLoggerService.LogError($"{mbs.Caption}: {mbs.MessageBoxText}");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    dialogService.ShowMessageBox(this, mbs);
                });
            }
            catch (Exception e)
            {
                var mbs = new MessageBoxSettings
                {
                    Button = MessageBoxButton.OK,
                    Icon = MessageBoxImage.Error,
                    Caption = "Update failed unexpectedly!",
                    MessageBoxText = e.Message
                };

                appLoggerService.LogError($"{mbs.Caption}: {mbs.MessageBoxText}");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    dialogService.ShowMessageBox(this, mbs);
                });
            }
            finally
            {
                // Clears the busy state whichever handler ran.
                await EndProgressUpdate().ConfigureAwait(false);
            }


        }

        private void CheckForIntrinsicCorrection()
        {
            // Traces: 17.0.0, 16.3.0 and 16.2.3 pass the firmware test, while 16.2.2 and 15.9.9
            // fail it. Survivors must also be a JS50WX or JS50WSC product.
            eligibleDevices = SelectedDevices
                .Where(device =>
                {
                    if (device.FwRevisionMajor <= 16)
                    {
                        if (device?.FwRevisionMajor == 16 && device.FwRevisionMinor > 2)
                            return true;
                        return device?.FwRevisionMajor == 16 && device?.FwRevisionMinor == 2 &&
                            device?.FwRevisionPatch > 2;
                    }
                    return true;
                })
                .Where(x =>
                    x.Product == ProductType.JS50WX ||
                    x.Product == ProductType.JS50WSC)
                .ToList();
            
            IsEligibleForIntrinsicCorrection = eligibleDevices.Count > 0;
        }
        public async void ShowIntrinsicFixDialog()
        {
            // Uses the list computed at the last SingleSelection change, not the current
            // selection.
            var dialog = new MappleShiftDialogViewModel(eligibleDevices);

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            settings.ShowInTaskbar = false;

            // The ExpandoObject carries window settings for the window manager: centered on the
            // owner and hidden from the taskbar.
            var dialogTask = windowManager.ShowDialogAsync(dialog, null, settings);

            // The dialog's result must be true and the dialog must report a change. Otherwise no
            // device is restarted.
            if (await (dynamic)dialogTask && (dialog.WasChanged))
            {
                appLoggerService.LogInfo($"Changing intrinsic correction for serials {string.Join(", ", eligibleDevices.Select(x => x.SerialNumber))}");

                var time = TimeSpan.FromSeconds(0);
                var tic = TimeSpan.FromSeconds(1);
                await SendProgressUpdate("Adjusting internal calibration and restarting. Please wait...", 0, 100).ConfigureAwait(false);
                await Task.Delay(TimeSpan.FromSeconds(1));

                // The eligible devices, whose correction the dialog changed, are restarted in
                // parallel. Each temporary ScanHead is disposed right after its restart request;
                // a failed request is logged and the other devices go on.
                Parallel.ForEach(eligibleDevices, device =>
                {
                    var tempScanHead = new ScanHead
                    {
                        // CE team - assume this never fails (they walk the list of devices)
                        IpAddress = IPAddress.Parse(device.IpAddress)
                    };
                    try
                    {
                        tempScanHead.RestartServer();
                    }
                    catch (Exception e)
                    {
                        appLoggerService.LogException(e, $"Failed to restart {device.SerialNumber}");
                    }
                    finally
                    {
                        tempScanHead.Dispose();
                    }
                });

                // Parallel.ForEach above returns only after every restart call finishes, so this
                // wait starts afterwards. It ticks ten times, reporting 0, 10, ..., 90 of 100,
                // because the value is computed before time advances. The delay ignores the run's
                // token, so Cancel does not shorten it.
                while (time < TimeSpan.FromSeconds(10))
                {
                    await Task.Delay(tic, CancellationToken.None).ConfigureAwait(true);
                    await SendProgressUpdate("Adjusting internal calibration and restarting. Please wait...", (long)(time.TotalSeconds * 10), 100L).ConfigureAwait(false);
                    time += tic;
                }
                
                await EndProgressUpdate().ConfigureAwait(false);
            }
        }

        private async Task SendProgressUpdate(string message, long current, long goal)
        {
            // Logs only when both values are positive and the ratio leaves an exact zero remainder
            // modulo 0.1. Otherwise the update is only published.
            if (goal > 0 && current > 0 && ((double)current / goal) % 0.1 == 0)
            {
                appLoggerService.LogInfo($"{message}: {current}/{goal}");
            }
            var progress = new ProgressUpdate()
            {
                Message = message,
                Current = current,
                Goal = goal,
                Busy = true
            };
            // The run's token is passed to the publish along with Busy = true.
            await eventAggregator.PublishOnUIThreadAsync(progress, token);
        }

        private async Task EndProgressUpdate()
        {
            appLoggerService.LogInfo($"Update process ended.");

            // Zero goal and Busy = false signal that the operation is over. The ScanSync path
            // sends this after each device, and the other paths send it once at the end.
            var progress = new ProgressUpdate()
            {
                Message = "",
                Current = 0,
                Goal = 0,
                Busy = false
            };
            await eventAggregator.PublishOnUIThreadAsync(progress, token);
        }
    }
}
