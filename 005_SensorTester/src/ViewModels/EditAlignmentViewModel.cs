/*
 * Edits the roll, X shift, Y shift and cable orientation of one scan head's alignment through
 * bound properties. After each change it publishes this model on the event aggregator. Each shift
 * or roll setter reads the other two current values back from the head and passes all three to
 * SetAlignment, so one edit leaves the rest as they are. Assigning ScanHead seeds a zero alignment
 * when the head has none, which the Alignment lookup relies on. SetAlignmentAll publishes with
 * SaveAllRequest raised, and messages from the auto alignment model make the view re-read the
 * head.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CyreTo.Pinchot;
using MvvmDialogs;
using NLog;

namespace SensorTester.ViewModels
{
    public class EditAlignmentViewModel : Screen, IHandle<AutoAlignmentViewModel>
    {
        private static readonly ILogger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Takes the head's first alignment entry. First throws on an empty collection, which is
        /// why the ScanHead setter seeds one.
        /// </summary>
        internal AlignmentParameters Alignment => ScanHead?.Alignments.First().Value;

        /// <summary>
        /// Pairs each orientation with its display text. The list is static, so all instances share
        /// one list.
        /// </summary>
        public static ObservableCollection<KeyValuePair<ScanHeadOrientation, string>> OrientationList { get; } = new ObservableCollection<KeyValuePair<ScanHeadOrientation, string>>
        {
            new KeyValuePair<ScanHeadOrientation,string>
            (
                ScanHeadOrientation.CableIsUpstream,
                "Cable Is Upstream"
            ),
            new KeyValuePair<ScanHeadOrientation,string>
            (
                ScanHeadOrientation.CableIsDownstream,
                "Cable Is Downstream"
            ),
        };

        readonly IEventAggregator eventAggregator;
        readonly IDialogService dialogService;

        public double ShiftX
        {
            // Falls back to 0 when no head is set.
            get => Alignment?.ShiftX ?? 0;
            set
            {
                // With no head selected there is no alignment to change.
                if (Alignment == null || Equals(value, Alignment.ShiftX))
                {
                    return;
                }
                try
                {
                    // Roll and ShiftY are read from the head through their getters, so they stay
                    // as they are. SetAlignment takes roll first, then the X shift, then the Y
                    // shift.
                    ScanHead.SetAlignment(Roll, value, ShiftY);
                }
                catch (Exception e)
                {
                    DisplayAlignmentException(e);
                }

                // Runs whether or not SetAlignment threw, so the view re-reads the value the head
                // actually holds.
                NotifyOfPropertyChange(() => ShiftX);
                // Not awaited: the message, which is this model itself, is handed off and the
                // setter returns at once.
                eventAggregator.PublishOnBackgroundThreadAsync(this);
            }
        }

        public double ShiftY
        {
            get => Alignment?.ShiftY ?? 0;
            set
            {
                if (Alignment == null || Equals(value, Alignment.ShiftY))
                {
                    return;
                }
                try
                {
                    // Same pattern as ShiftX, with ShiftX and Roll kept from the head.
                    ScanHead.SetAlignment(Roll, ShiftX, value);
                }
                catch (Exception e)
                {
                    DisplayAlignmentException(e);
                }

                NotifyOfPropertyChange(() => ShiftY);
                eventAggregator.PublishOnBackgroundThreadAsync(this);
            }
        }

        public double Roll
        {
            get => Alignment?.Roll ?? 0;
            set
            {
                if (Alignment == null || Equals(value, Alignment.Roll))
                {
                    return;
                }
                try
                {
                    ScanHead.SetAlignment(value, ShiftX, ShiftY);
                }
                catch (Exception e)
                {
                    DisplayAlignmentException(e);
                }

                NotifyOfPropertyChange(() => Roll);
                eventAggregator.PublishOnBackgroundThreadAsync(this);
            }
        }

        public ScanHeadOrientation Orientation
        {
            get => Alignment?.Orientation ?? ScanHeadOrientation.CableIsUpstream;
            set
            {
                if (Alignment == null || Equals(value, Alignment.Orientation))
                {
                    return;
                }
                try
                {
                    // Orientation is set on the head directly rather than through SetAlignment.
                    ScanHead.Orientation = value;
                }
                catch (Exception e)
                {
                    DisplayAlignmentException(e);
                }

                NotifyOfPropertyChange(() => Orientation);
                eventAggregator.PublishOnBackgroundThreadAsync(this);
            }
        }

        /// <summary>
        /// Through Caliburn's Can-prefix convention, SetAlignmentAll and SetDefault are disabled
        /// while no head is set.
        /// </summary>
        public bool CanSetAlignmentAll => scanHead != null;

        public bool CanSetDefault => scanHead != null;

        private ScanHead scanHead;
        public ScanHead ScanHead
        {
            get => scanHead;
            set
            {
                scanHead = value;
                // A null head yields null here, which is not 0. So only a set head with no
                // alignments is seeded, with roll and both shifts at 0.
                if (scanHead?.Alignments.Count == 0)
                {
                    scanHead.SetAlignment(0, 0, 0);
                }
                // Every bound value depends on the head, so all are re-announced, including the
                // Can guards.
                NotifyOfPropertyChange(() => ShiftX);
                NotifyOfPropertyChange(() => ShiftY);
                NotifyOfPropertyChange(() => Roll);
                NotifyOfPropertyChange(() => Orientation);
                NotifyOfPropertyChange(() => CanSetAlignmentAll);
                NotifyOfPropertyChange(() => CanSetDefault);
            }
        }

        /// <summary>
        /// The setter is private, so only SetAlignmentAll changes it.
        /// </summary>
        public bool SaveAllRequest { get; private set; }

        public EditAlignmentViewModel(IEventAggregator eventAggregator, IDialogService dialogService)
        {
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
            // Receives the auto alignment's changes to the head's alignment.
            eventAggregator.SubscribeOnUIThread(this);
        }

        public void DisplayAlignmentException(Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            // When called from the setters, scanHead is always set here, since they return early
            // when there is no alignment.
            string message = $"{e.GetType()} caught trying to set alignment on scan head {scanHead.ID}: {e.Message}";
            dialogService.ShowMessageBox(this, message, $"{e.GetType()}", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            Log.Error(message);
        }

        public async Task SetAlignmentAll()
        {
            // The flag is true until every handler has run, letting handlers tell apply-to-all
            // apart from an ordinary edit.
            SaveAllRequest = true;
            await eventAggregator.PublishOnCurrentThreadAsync(this);
            SaveAllRequest = false;
        }

        public void SetDefault()
        {
            // No null check is needed here: CanSetDefault disables this method while no head is
            // set.
            ScanHead.SetAlignment(0, 0, 0);
            NotifyOfPropertyChange(() => ShiftX);
            NotifyOfPropertyChange(() => ShiftY);
            NotifyOfPropertyChange(() => Roll);
            NotifyOfPropertyChange(() => Orientation);
            eventAggregator.PublishOnBackgroundThreadAsync(this);
        }

        /// <summary>
        /// Ignores the message's content and only makes the view re-read the four values from the
        /// head. No async work is done, so a completed task is returned.
        /// </summary>
        public Task HandleAsync(AutoAlignmentViewModel autoAlignmentViewModel, CancellationToken cancellationToken)
        {
            NotifyOfPropertyChange(() => ShiftX);
            NotifyOfPropertyChange(() => ShiftY);
            NotifyOfPropertyChange(() => Roll);
            NotifyOfPropertyChange(() => Orientation);
            return Task.CompletedTask;
        }
    }
}
