/*
 * Edits a scan head's rectangular scan window as four bound edges: top, bottom, left and right.
 * Each edge setter first moves an opposite edge that it would cross. It then rebuilds the whole
 * rectangle from its new value and the other three current edges, and hands it to SetWindow. The
 * getters read the edges back from the window's vertex list. Assigning ScanHead seeds a default
 * 30, -30, -30, 30 rectangle when the window has no vertices. SetWindowAll publishes this model
 * with SaveAllRequest raised.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using CyreTo.Pinchot;
using MvvmDialogs;
using NLog;

namespace SensorTester.ViewModels
{
    public class EditScanWindowViewModel : Screen
    {
        private static readonly ILogger Log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator eventAggregator;
        private readonly IDialogService dialogService;

        /// <summary>
        /// Takes the head's first window entry, or null when no head is set.
        /// </summary>
        internal ScanWindow Window => scanHead?.Windows.First().Value;

        public bool CanSetWindowAll => scanHead != null;

        public bool CanSetDefault => scanHead != null;

        private ScanHead scanHead;
        public ScanHead ScanHead
        {
            get => scanHead;
            set
            {
                scanHead = value;
                // Count() is 0 only for a set head whose window has no vertices; a null head
                // yields null, which skips the seed. The arguments go as top, bottom, left, right,
                // the same order the edge setters use.
                if (Window?.Vertices.Count() == 0)
                {
                    scanHead.SetWindow(ScanWindow.CreateScanWindowRectangular(30, -30, -30, 30));
                }
                NotifyOfPropertyChange(() => WindowTop);
                NotifyOfPropertyChange(() => WindowBottom);
                NotifyOfPropertyChange(() => WindowLeft);
                NotifyOfPropertyChange(() => WindowRight);
                NotifyOfPropertyChange(() => CanSetWindowAll);
                NotifyOfPropertyChange(() => CanSetDefault);
            }
        }

        public double WindowTop
        {
            // The edges come from the vertex list: top and left from the first vertex, right from
            // the second, and bottom from the last. NaN stands for no head.
            get => Window?.Vertices.First().Y ?? Double.NaN;
            set
            {
                if (Equals(value, (double)Window.Vertices.First().Y))
                {
                    return;
                }
                // Keeps top ≥ bottom by lowering the bottom first. Example with top 30 and bottom
                // -30: setting top to -40 sets the window to 30, -40 and then to -40, -40.
                if (value < WindowBottom)
                {
                    WindowBottom = value;
                }
                try
                {
                    ScanWindow w = ScanWindow.CreateScanWindowRectangular(value, WindowBottom, WindowLeft, WindowRight);
                    ScanHead.SetWindow(w);
                }
                catch (Exception e)
                {
                    DisplayWindowException(e);
                }
                // Notified even after a failed SetWindow, so the view re-reads the edge the head
                // holds.
                NotifyOfPropertyChange(() => WindowTop);
            }
        }

        public double WindowBottom
        {
            get => Window?.Vertices.Last().Y ?? Double.NaN;
            set
            {
                if (Equals(value, (double)Window.Vertices.Last().Y))
                {
                    return;
                }
                // Mirror of the top setter: a bottom above the top raises the top first.
                if (value > WindowTop)
                {
                    WindowTop = value;
                }
                try
                {
                    ScanWindow w = ScanWindow.CreateScanWindowRectangular(WindowTop, value, WindowLeft, WindowRight);
                    ScanHead.SetWindow(w);
                }
                catch (Exception e)
                {
                    DisplayWindowException(e);
                }
                NotifyOfPropertyChange(() => WindowBottom);
            }
        }

        public double WindowLeft
        {
            get => Window?.Vertices.First().X ?? Double.NaN;
            set
            {
                if (Equals(value, (double)Window.Vertices.First().X))
                {
                    return;
                }
                // Keeps left ≤ right by raising the right first. Example with left -30 and right
                // 30: setting left to 40 first gives a window from -30 to 40, then one from 40 to
                // 40.
                if (value > WindowRight)
                {
                    WindowRight = value;
                }
                try
                {
                    ScanWindow w = ScanWindow.CreateScanWindowRectangular(WindowTop, WindowBottom, value, WindowRight);
                    ScanHead.SetWindow(w);
                }
                catch (Exception e)
                {
                    DisplayWindowException(e);
                }
                NotifyOfPropertyChange(() => WindowLeft);
            }
        }

        public double WindowRight
        {
            get => Window?.Vertices.ElementAt(1).X ?? Double.NaN;
            set
            {
                if (Equals(value, (double)Window.Vertices.ElementAt(1).X))
                {
                    return;
                }
                // Mirror of the left setter: a right below the left lowers the left first.
                if (value < WindowLeft)
                {
                    WindowLeft = value;
                }
                try
                {
                    ScanWindow w = ScanWindow.CreateScanWindowRectangular(WindowTop, WindowBottom, WindowLeft, value);
                    ScanHead.SetWindow(w);
                }
                catch (Exception e)
                {
                    DisplayWindowException(e);
                }
                NotifyOfPropertyChange(() => WindowRight);
            }
        }

        public bool SaveAllRequest { get; private set; }

        public EditScanWindowViewModel(IEventAggregator eventAggregator, IDialogService dialogService)
        {
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
        }

        public void DisplayWindowException(Exception e)
        {
            // The throw expression makes a null exception fail before any message is built.
            Type exceptionType = e?.GetType() ?? throw new ArgumentNullException(nameof(e));
            string message = $"{exceptionType} caught trying to set window on scan head {scanHead.ID}: {e.Message}";
            dialogService.ShowMessageBox(this, message, $"{exceptionType}", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            Log.Error(message);
        }

        public async Task SetWindowAll()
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
            // set. It resets to the same rectangle the ScanHead setter seeds.
            scanHead.SetWindow(ScanWindow.CreateScanWindowRectangular(30, -30, -30, 30));
            NotifyOfPropertyChange(() => WindowTop);
            NotifyOfPropertyChange(() => WindowBottom);
            NotifyOfPropertyChange(() => WindowLeft);
            NotifyOfPropertyChange(() => WindowRight);
        }
    }
}
