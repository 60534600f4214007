using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CyreTo.Pinchot;
using CyreTo.Tooling.Extensions;
using SensorTester.Utils;

namespace SensorTester.Models;

/// <summary>
/// Acquires images of the active head's active camera in a loop with the settings the image tabs
/// set, and publishes each batch as <see cref="IList{CameraImage}"/>.
/// </summary>
public class ImageDistributor
{
    private readonly IEventAggregator eventAggregator;
    private CancellationTokenSource running;
    private uint cameraExposureTimeUs = 10000;

    public ImageDistributor(IEventAggregator eventAggregator)
    {
        this.eventAggregator = eventAggregator;
    }

    public ScanHead ActiveHead { get; set; }
    public Camera ActiveCamera { get; set; } = Camera.A;
    public Laser ActiveLaser { get; set; } = Laser.Laser1;
    public uint LaserOnTimeUs { get; set; }
    public bool LaserViewMode { get; set; }

    /// <summary>The shortest exposure the active head takes.</summary>
    public uint MinCameraExposureTimeUs => ActiveHead?.Specification.MinCameraExposureUs ?? 0;

    /// <summary>The longest exposure the active head takes.</summary>
    public uint MaxCameraExposureTimeUs => ActiveHead?.Specification.MaxCameraExposureUs ?? uint.MaxValue;

    /// <summary>The exposure, kept between the minimum and the maximum.</summary>
    public uint CameraExposureTimeUs
    {
        get => cameraExposureTimeUs;
        set => cameraExposureTimeUs = ValueUtils.Clamp(value, MinCameraExposureTimeUs, MaxCameraExposureTimeUs);
    }

    /// <summary>Starts the acquisition loop.</summary>
    public void Start()
    {
        Stop();
        running = new CancellationTokenSource();
        var token = running.Token;
        Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                var head = ActiveHead;
                IList<CameraImage> batch = head.GetCameraImages(1, ActiveCamera, CameraExposureTimeUs, ActiveLaser, LaserOnTimeUs, token);
                await eventAggregator.PublishOnUIThreadAsync(batch, token).ConfigureAwait(false);
            }
        }, token);
    }

    /// <summary>Ends the acquisition loop.</summary>
    public void Stop()
    {
        running?.Cancel();
        running = null;
    }
}
