/*
 * Edits a scan head's detection thresholds and laser on-time limits through bound properties. Each
 * setter writes to the head's configuration and shows any exception in a message box. The three
 * laser on-times are kept ordered as min ≤ default ≤ max. A setter that would break that order
 * first moves its neighbour through the neighbour's own setter, and each setter writes all three
 * values with SetLaserOnTime. Assigning ScanHead gives a head without configuration a new default
 * one. SetConfigurationAll publishes this model with SaveAllRequest raised, and MaxLaserOnChanged
 * fires after each max edit.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CyreTo.Pinchot;
using MvvmDialogs;
using NLog;

namespace SensorTester.ViewModels
{
    public class EditConfigurationViewModel : Screen
    {
        private static readonly ILogger Log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IDialogService dialogService;
        private readonly IEventAggregator eventAggregator;

        public uint LaserDetectionThreshold
        {
            // Without a head, the getters show fixed fallbacks: 120, 800 and 30 for the thresholds
            // and percentage, and 100, 500 and 1000 for the laser on-times.
            get => ScanHead?.Configuration.LaserDetectionThreshold ?? 120;
            set
            {
                if (value == ScanHead?.Configuration.LaserDetectionThreshold)
                {
                    return;
                }
                try
                {
                    ScanHead.Configuration.LaserDetectionThreshold = value;
                }
                catch (Exception e)
                {
                    DisplayConfigurationException(e);
                }
                // Notified even after a failed write, so the view re-reads what the configuration
                // holds.
                NotifyOfPropertyChange(() => LaserDetectionThreshold);
            }
        }

        public uint SaturationThreshold
        {
            get => ScanHead?.Configuration.SaturationThreshold ?? 800;
            set
            {
                if (value == ScanHead?.Configuration.SaturationThreshold)
                {
                    return;
                }
                try
                {
                    ScanHead.Configuration.SaturationThreshold = value;
                }
                catch (Exception e)
                {
                    DisplayConfigurationException(e);
                }
                NotifyOfPropertyChange(() => SaturationThreshold);
            }
        }

        public uint SaturatedPercentage
        {
            // Bound as SaturatedPercentage but stored as SaturationPercentage on the
            // configuration.
            get => ScanHead?.Configuration.SaturationPercentage ?? 30;
            set
            {
                if (value == ScanHead?.Configuration.SaturationPercentage)
                {
                    return;
                }
                try
                {
                    ScanHead.Configuration.SaturationPercentage = value;
                }
                catch (Exception e)
                {
                    DisplayConfigurationException(e);
                }
                NotifyOfPropertyChange(() => SaturatedPercentage);
            }
        }

        public uint MinLaserOn
        {
            get => ScanHead?.Configuration.MinLaserOnTimeUs ?? 100;
            set
            {
                if (value.Equals(ScanHead?.Configuration.MinLaserOnTimeUs))
                {
                    return;
                }
                // A min above the default pushes the default up first. Example with 100, 500,
                // 1000: setting min to 700 sets the default to 700, which writes 100, 700, 1000.
                // This setter then writes 700, 700, 1000.
                if (value > DefaultLaserOn)
                {
                    DefaultLaserOn = value;
                }
                try
                {
                    // The default and max are read back from the configuration, so they already
                    // hold any change made just above.
                    ScanHead.Configuration.SetLaserOnTime(value, DefaultLaserOn, MaxLaserOn);
                }
                catch (Exception e)
                {
                    DisplayConfigurationException(e);
                }
                NotifyOfPropertyChange(() => MinLaserOn);
            }
        }

        public uint DefaultLaserOn
        {
            get => ScanHead?.Configuration.DefaultLaserOnTimeUs ?? 500;
            set
            {
                if (value.Equals(ScanHead?.Configuration.DefaultLaserOnTimeUs))
                {
                    return;
                }
                // A default above the max raises the max, and a default below the min lowers the
                // min. The moved neighbour's setter writes first, so if the values start ordered,
                // every SetLaserOnTime call in the chain gets ordered values.
                if (value > MaxLaserOn)
                {
                    MaxLaserOn = value;
                }
                else if (value < MinLaserOn)
                {
                    MinLaserOn = value;
                }
                try
                {
                    ScanHead.Configuration.SetLaserOnTime(MinLaserOn, value, MaxLaserOn);
                }
                catch (Exception e)
                {
                    DisplayConfigurationException(e);
                }
                // Any cascaded setter notifies its own property, so each value that moved is
                // refreshed in the view.
                NotifyOfPropertyChange(() => DefaultLaserOn);
            }
        }

        public uint MaxLaserOn
        {
            get => ScanHead?.Configuration.MaxLaserOnTimeUs ?? 1000;
            set
            {
                if (value.Equals(ScanHead?.Configuration.MaxLaserOnTimeUs))
                {
                    return;
                }
                // A max below the default lowers the default first, which may in turn lower the
                // min. Example with 100, 500, 1000: setting max to 50 sets the default to 50,
                // which sets the min to 50 and writes 50, 500, 1000. The default setter then
                // writes 50, 50, 1000, and this setter writes 50, 50, 50.
                if (value < DefaultLaserOn)
                {
                    DefaultLaserOn = value;
                }
                try
                {
                    ScanHead.Configuration.SetLaserOnTime(MinLaserOn, DefaultLaserOn, value);
                }
                catch (Exception e)
                {
                    DisplayConfigurationException(e);
                }
                // Raised even when the write failed, and before the property notice.
                OnMaxLaserOnChanged();
                NotifyOfPropertyChange(() => MaxLaserOn);
            }
        }

        public bool CanSetConfigurationAll => scanHead != null;

        public bool CanSetDefault => scanHead != null;

        /// <summary>
        /// Raised by the MaxLaserOn setter after each change of value.
        /// </summary>
        public event EventHandler MaxLaserOnChanged;

        private ScanHead scanHead;
        public ScanHead ScanHead
        {
            get => scanHead;
            set
            {
                scanHead = value;
                // Gives a head without configuration a default one, so the getters and setters
                // have one to use.
                if (scanHead != null && scanHead.Configuration == null)
                {
                    scanHead.Configure(new ScanHeadConfiguration());
                }
                NotifyOfPropertyChange(() => LaserDetectionThreshold);
                NotifyOfPropertyChange(() => SaturationThreshold);
                NotifyOfPropertyChange(() => SaturatedPercentage);
                NotifyOfPropertyChange(() => MinLaserOn);
                NotifyOfPropertyChange(() => DefaultLaserOn);
                NotifyOfPropertyChange(() => MaxLaserOn);
                NotifyOfPropertyChange(() => CanSetConfigurationAll);
                NotifyOfPropertyChange(() => CanSetDefault);
            }
        }

        /// <summary>
        /// The setter is private, so only SetConfigurationAll changes it.
        /// </summary>
        public bool SaveAllRequest { get; private set; }

        public EditConfigurationViewModel(IEventAggregator eventAggregator, IDialogService dialogService)
        {
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
        }

        private void DisplayConfigurationException(Exception e)
        {
            // Uses scanHead?.ID, so a missing head leaves the ID blank in the message instead of
            // throwing.
            string message = $"{e.GetType()} caught trying to set configuration on scan head {scanHead?.ID}: {e.Message}";
            dialogService.ShowMessageBox(this, message, $"{e.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            Log.Error(message);
        }

        private void OnMaxLaserOnChanged() => MaxLaserOnChanged?.Invoke(this, EventArgs.Empty);

        public async Task SetConfigurationAll()
        {
            // The flag is true until every handler has run, letting handlers tell apply-to-all
            // apart from an ordinary edit.
            SaveAllRequest = true;
            await eventAggregator.PublishOnCurrentThreadAsync(this);
            SaveAllRequest = false;
        }

        public void SetDefault()
        {
            if (ScanHead != null)
            {
                // Replaces the whole configuration with a fresh default one rather than resetting
                // single values.
                ScanHead.Configure(new ScanHeadConfiguration());
                NotifyOfPropertyChange(() => LaserDetectionThreshold);
                NotifyOfPropertyChange(() => SaturationThreshold);
                NotifyOfPropertyChange(() => SaturatedPercentage);
                NotifyOfPropertyChange(() => MinLaserOn);
                NotifyOfPropertyChange(() => DefaultLaserOn);
                NotifyOfPropertyChange(() => MaxLaserOn);
                NotifyOfPropertyChange(() => CanSetConfigurationAll);
                NotifyOfPropertyChange(() => CanSetDefault);
            }
        }
    }
}
