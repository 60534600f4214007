/*
 * Backs one tab of the live camera view, for a single pairing of scan head and camera. Its setters
 * pass exposure, laser on-time, laser choice and laser view mode into an image distributor. That
 * distributor is shared by every tab, so whichever tab wrote last decides what it uses. The tab
 * also owns the bitmap that LiveImageDataViewModel paints frames into, and it can rotate that
 * bitmap's view or save it as PNG.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using CyreTo.Pinchot;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using SensorTester.Models;
using SensorTester.Utils;

namespace SensorTester.ViewModels;

public class LiveImageDataTabViewModel : Screen
{
    public ScanHead Head { get; init; }
    public Camera Camera { get; init; }
    public IObservableCollection<Laser> Lasers { get; set; } = new BindableCollection<Laser>();
    private IDialogService DialogService { get; set; }
    private ImageDistributor Distributor { get; }

    /// <summary>
    /// The constructor points the distributor at this head at once, so after several tabs are built
    /// it names the last one until a tab is selected. The bitmap, the exposure and on-time defaults
    /// and the starting laser all come from the head's specification, configuration and product
    /// type.
    /// </summary>
    public LiveImageDataTabViewModel(ImageDistributor distributor, ScanHead head, Camera camera)
    {
        Head = head;
        Distributor = distributor;
        Distributor.ActiveHead = head;
        Camera = camera;
        Header = $"Head {head.ID} - {camera}";
        Lasers.AddRange(head.Lasers);
        DialogService = IoC.Get<IDialogService>();

        // The buffer has the head specification's columns and rows, as the pixel loop writes them.
        SensorImage = new WriteableBitmap((int)head.Specification.MaxCameraColumns, (int)head.Specification.MaxCameraRows, 90, 90, System.Windows.Media.PixelFormats.Bgr24, null);
        ImageRotation = 0;
        // Assigning through the string property parses the default, clamps it to the distributor's
        // range and sends it on. The property's backing field is never set directly.
        ImageExposureTimeUs = head.Configuration.DefaultCameraExposureTimeUs.ToString();
        MinLaserOnTimeUs = head.Configuration.MinLaserOnTimeUs;
        DefaultLaserOnTimeUs = head.Configuration.DefaultLaserOnTimeUs;
        MaxLaserOnTimeUs = head.Configuration.MaxLaserOnTimeUs;

        // This goes through the setter so the distributor receives the default on-time as well. It
        // must come after DefaultLaserOnTimeUs is assigned above.
        LaserOnTimeUs = DefaultLaserOnTimeUs;

        switch (head.Type)
        {
            // Unspecified types and any type not listed leave SelectedLaser unset, so no laser is
            // sent to the distributor from here.
            case ProductType.Unspecified:
                break;
            case ProductType.JS50WX:
            case ProductType.JS50WSC:
            case ProductType.JS50MX:
                SelectedLaser = Laser.Laser1;
                break;
            case ProductType.JS50X6B20:
            case ProductType.JS50X6B30:
                // On these heads camera B starts on Laser1 and the other camera starts on Laser4.
                // The Z8 case below does the same with Laser5.
                SelectedLaser = Camera == Camera.B ? Laser.Laser1 : Laser.Laser4;
                break;
            case ProductType.JS50Z820:
            case ProductType.JS50Z830:
                SelectedLaser = Camera == Camera.B ? Laser.Laser1 : Laser.Laser5;
                break;
            default:
                break;
        }
    }

    public string Header { get; set; }

    public bool LaserViewMode
    {
        get => laserViewMode;
        set
        {
            // Setting the same value again does nothing, so the distributor is not written and no
            // notification is raised.
            if (value == laserViewMode)
            {
                return;
            }

            laserViewMode = value;
            Distributor.LaserViewMode = value;
            NotifyOfPropertyChange(() => LaserViewMode);
        }
    }

    public string ImageExposureTimeUs
    {
        get => imageExposureTimeUs;
        set
        {
            // Empty text is ignored. Text that does not parse as an unsigned integer, such as
            // "abc" or "-5", is ignored too, so the old value stays and nothing goes to the
            // distributor.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (uint.TryParse(value, out var newValue))
            {
                // For example, if the distributor allowed 10 to 1000, entering 5 would store "10"
                // and send 10. The field keeps the clamped text, so the view shows the value
                // actually used.
                newValue = ValueUtils.Clamp(newValue, MinCameraExposureTimeUs, MaxCameraExposureTimeUs);
                imageExposureTimeUs = newValue.ToString();
                Distributor.CameraExposureTimeUs = newValue;
                NotifyOfPropertyChange(() => ImageExposureTimeUs);
            }
        }
    }
    public uint LaserOnTimeUs
    {
        get => laserOnTimeUs;
        set
        {
            // There is no equality check here, so every assignment writes to the distributor and
            // raises a notification.
            laserOnTimeUs = value;
            Distributor.LaserOnTimeUs = laserOnTimeUs;
            NotifyOfPropertyChange(() => LaserOnTimeUs);
        }
    }
    public uint MinLaserOnTimeUs { get; set; }
    public uint DefaultLaserOnTimeUs { get; set; }
    public uint MaxLaserOnTimeUs { get; set; }

    /// <summary>
    /// Both exposure limits are read from the distributor on every access, not stored in the tab.
    /// </summary>
    public uint MinCameraExposureTimeUs => Distributor.MinCameraExposureTimeUs;

    public uint MaxCameraExposureTimeUs => Distributor.MaxCameraExposureTimeUs;

    public Laser SelectedLaser
    {
        get => selectedLaser;
        set
        {
            selectedLaser = value;
            Distributor.ActiveLaser = value;
            NotifyOfPropertyChange(() => SelectedLaser);
        }
    }

    public int ImageRotation
    {
        get => imageRotation;
        set
        {
            if (value == imageRotation)
            {
                return;
            }

            imageRotation = value;
            NotifyOfPropertyChange(() => ImageRotation);
        }
    }

    public WriteableBitmap SensorImage
    {
        get => sensorImage;
        set
        {
            if (value == sensorImage)
            {
                return;
            }

            sensorImage = value;
            NotifyOfPropertyChange(() => SensorImage);
        }
    }

    /// <summary>
    /// Steps through 0, 90, 180 and 270, and a fourth press wraps 360 back to 0.
    /// </summary>
    public void Rotate()
    {
        ImageRotation += 90;
        if (ImageRotation == 360)
        {
            ImageRotation = 0;
        }
    }

    /// <summary>
    /// Opens a save dialog in the executable's folder, suggesting the tab header as the file name.
    /// FileMode.Create overwrites an existing file. A clone of the live bitmap is encoded as one
    /// PNG frame, so the saved image is not the object that later frames keep painting into.
    /// </summary>
    public void SaveImage()
    {
        var settings = new SaveFileDialogSettings
        {
            Title = "Save Image File As...",
            InitialDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
            FileName = Header ?? "",
            Filter = "PNG File (*.png)|*.png|All Files (*.*)|*.*",
            CheckFileExists = false
        };
        // The dialog returns a nullable bool, and only true continues. Cancelling gives false or
        // null and nothing is written.
        if (DialogService.ShowSaveFileDialog(this, settings) == true)
        {
            string filePath = settings.FileName;
            //Write file
            if (filePath != null && filePath.Length > 0)
            {
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create((BitmapSource)sensorImage.Clone()));
                    encoder.Save(fs);
                }
            }
        }
    }

    private bool laserViewMode;
    private Laser selectedLaser;
    private string imageExposureTimeUs;
    private int imageRotation;
    private WriteableBitmap sensorImage;
    private uint laserOnTimeUs;
}
