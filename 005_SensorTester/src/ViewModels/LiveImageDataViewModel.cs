/*
 * Holds one tab per camera of each configured scan head, and paints incoming camera frames into
 * the selected tab's bitmap. Selecting a tab, by index or directly, copies that tab's head,
 * camera, laser, exposure, on-time and view mode into the shared distributor. Configure must run
 * before frames arrive, because it sizes the color buffer from the first head and selects tab 0.
 * Frames and scan-mode messages come through the event aggregator on the UI thread.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using CyreTo.Pinchot;
using System.Threading.Tasks;
using System;
using System.Threading;
using SensorTester.Models;
using SensorTester.Utils;

namespace SensorTester.ViewModels;

public class LiveImageDataViewModel : Screen,
    IHandle<ScanMode>, IHandle<IList<CameraImage>>
{
    private readonly ImageDistributor distributor;

    public BindableCollection<LiveImageDataTabViewModel> ImageTab { get; } = new();
    public LiveImageDataTabViewModel SelectedImageTab
    {
        get => selectedImageTab;
        set
        {
            selectedImageTab = value;
            // The value must be non-null, since its members are read straight away to reconfigure
            // the distributor.
            distributor.ActiveHead = selectedImageTab.Head;
            distributor.ActiveCamera = selectedImageTab.Camera;
            distributor.ActiveLaser = selectedImageTab.SelectedLaser;
            if (uint.TryParse(selectedImageTab.ImageExposureTimeUs, out var exposureTimeUs))
            {
                distributor.CameraExposureTimeUs = exposureTimeUs;
            }
            else
            {
                // If the tab's exposure text does not parse, 10000 μs is sent instead.
                distributor.CameraExposureTimeUs = 10000;
            }
            distributor.LaserOnTimeUs = selectedImageTab.LaserOnTimeUs;
            distributor.LaserViewMode = selectedImageTab.LaserViewMode;
            NotifyOfPropertyChange(() => SelectedImageTab);
        }
    }

    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            // Negative indices are ignored. An index past the end throws from the collection
            // indexer.
            if (value < 0)
            {
                return;
            }
            selectedIndex = value;
            SelectedImageTab = ImageTab[value];
            NotifyOfPropertyChange(() => SelectedIndex);
        }
    }

    public ScanHead? ActiveScanHead { get; set; }
    public ScanMode CurrentMode { get; set; }

    public LiveImageDataViewModel(IEventAggregator eventAggregator, ImageDistributor distributor)
    {
        this.distributor = distributor;
        // Subscribing on the UI thread means both HandleAsync methods run there, which the
        // WriteableBitmap writes need.
        eventAggregator.SubscribeOnUIThread(this);
    }

    public void Configure(IEnumerable<ScanHead> scanHeads)
    {
        if (scanHeads == null)
        {
            throw new ArgumentNullException(nameof(scanHeads));
        }

        ImageTab.Clear();
        foreach (var head in scanHeads)
        {
            foreach (var camera in head.Cameras)
            {
                ImageTab.Add(new LiveImageDataTabViewModel(distributor, head, camera));
            }
        }
        // First() throws on an empty sequence. The buffer is sized from the first head only, at 3
        // bytes per Bgr24 pixel, and every tab's frames are drawn with that size.
        var specification = scanHeads.First().Specification;
        imageHeight = (int)specification.MaxCameraRows;
        imageWidth = (int)specification.MaxCameraColumns;
        colorImage = new byte[imageHeight*imageWidth*3];
        // Selecting index 0 pushes the first tab's settings into the distributor. If no head has a
        // camera, ImageTab[0] throws.
        SelectedIndex = 0;
    }

    public Task HandleAsync(IList<CameraImage> message, CancellationToken cancellationToken)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        // Every image in the list is drawn into the selected tab's bitmap, whatever its head or
        // camera, so a later image overwrites an earlier one.
        foreach (var cameraImage in message)
        {
            var imageData = cameraImage.Data;

            // Each source byte becomes one BGR pixel. An odd value shows as grey at full value,
            // while an even value is lowered by 90 in blue and green and by 60 in red, clamped at
            // 0. So 201 stays (201,201,201), but 200 becomes (110,110,140), a reddish tint. Data
            // must hold at least height times width bytes.
            for (var i = 0; i < imageHeight * imageWidth; i++)
            {
                var j = i * 3;
                colorImage[j] = (byte) ((imageData[i] & 1) == 1 ? imageData[i] : ValueUtils.Clamp(imageData[i] - 90, 0, 255)); //Blue
                colorImage[j + 1] = (byte) ((imageData[i] & 1) == 1 ? imageData[i] : ValueUtils.Clamp(imageData[i] - 90, 0, 255)); //Green
                colorImage[j + 2] = (byte) ((imageData[i] & 1) == 1 ? imageData[i] : ValueUtils.Clamp(imageData[i] - 60, 0, 255)); //Red
            }

            if (selectedImageTab.LaserViewMode)
            {
                //Paint the detected laser peaks red
                for (var p = 0; p < cameraImage.PeaksLength; p++)
                {
                    var peak = cameraImage.GetPeak(p);
                    if (peak == null)
                    {
                        continue;
                    }

                    // Subpixel is in 1/32 pixel units, so 3200 rounds to row 100. Row 0, rows
                    // past the image and out-of-range brightness are skipped.
                    var row = (int)Math.Round(peak.Value.Subpixel / 32.0);
                    if (row <= 0 || row >= imageHeight || peak.Value.Brightness <= 0 || peak.Value.Brightness >= 32768)
                    {
                        continue;
                    }

                    // Peaks are indexed by column p, so the red mark goes at that row, column p.
                    var i = (row * imageWidth + p) * 3;
                    colorImage[i] = 0;
                    colorImage[i+1] = 0;
                    colorImage[i+2] = 255;
                }
            }

            var sensorImage = selectedImageTab.SensorImage;
            // The stride is width times 3 bytes. The whole buffer, with any red peak marks, is
            // copied in one write.
            sensorImage.WritePixels(new System.Windows.Int32Rect(0, 0, imageWidth, imageHeight), colorImage, imageWidth * 3, 0);
        }
        return Task.CompletedTask;
    }

    public Task HandleAsync(ScanMode message, CancellationToken cancellationToken)
    {
        CurrentMode = message;
        return Task.CompletedTask;
    }

    private LiveImageDataTabViewModel selectedImageTab;
    private int selectedIndex;
    private byte[]? colorImage;
    private int imageHeight;
    private int imageWidth;
}
