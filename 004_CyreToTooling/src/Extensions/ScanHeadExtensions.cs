using CyreTo.Pinchot;
using CyreTo.Tooling.Models;
using System.Text;

namespace CyreTo.Tooling.Extensions;

/// <summary>
/// Extension helpers that capture camera images from a scan head and gather its hardware status as
/// display text.
/// </summary>
public static class ScanHeadExtensions
{
	/// <summary>
	/// Acquire an image from every camera on the scan head and immediately return.
	/// </summary>
	/// <param name="scanHead"></param>
	/// <param name="cameraExposureUs">The exposure in microseconds to be used when acquiring each image.</param>
	/// <param name="imageDataType">The type of image (diagnostic, raw laser on, raw laser off, unknown).</param>
	/// <returns>A list of images, one for each camera in scanHead.Cameras.</returns>
	public static IList<CameraImage> GetImages (this ScanHead scanHead, uint cameraExposureUs, DiagnosticImageType imageDataType = DiagnosticImageType.Diagnostic)
	{
		ArgumentNullException.ThrowIfNull (scanHead);

		// ToList forces every capture to run now, one camera after another, instead of deferring
		// acquisition to whoever enumerates the result.
		return scanHead.Cameras.Select (camera => scanHead.GetDiagnosticCameraImage (camera, cameraExposureUs, imageDataType)).ToList ();
	}

	/// <summary>
	/// Acquire an image from every camera on the scan head with the specified laser on for the specified time and immediately return.
	/// </summary>
	/// <param name="scanHead"></param>
	/// <param name="cameraExposureUs">The exposure in microseconds to be used when acquiring each image.</param>
	/// <param name="laser">The laser to enable before taking the image.</param>
	/// <param name="laserOnTimeUs">The amount of time in microseconds to leave the laser on before taking the image.</param>
	/// <returns>A list of images, one for each camera in scanHead.Cameras.</returns>
	public static IList<CameraImage> GetImages (this ScanHead scanHead, uint cameraExposureUs, Laser laser, uint laserOnTimeUs)
	{
		ArgumentNullException.ThrowIfNull (scanHead);

		// ToList runs each capture immediately; the laser and laser-on time apply to every
		// camera's image.
		return scanHead.Cameras.Select (camera => scanHead.GetDiagnosticCameraImage (camera, cameraExposureUs, laser, laserOnTimeUs)).ToList ();
	}

	/// <summary>
	/// Acquire a specified number of images from every camera on the scan head and return them in a synchronous loop.
	/// 
	/// Use the callback parameter if you need processing on each image as it is acquired.
	/// </summary>
	/// <param name="scanHead"></param>
	/// <param name="count">How many images to take.</param>
	/// <param name="cameraExposureUs">The exposure, in microseconds.</param>
	/// <param name="laser">The laser to enable before taking the image.</param>
	/// <param name="laserOnTimeUs">The amount of time, in microseconds, to leave the laser on before taking the image.</param>
	/// <param name="token">A cancellation token which will allow you to signal early termination of the acquisition.</param>
	/// <param name="imageCallback">A callback that will be called on every image, but won't allow you to change which image gets stored in the return value. This callback will run synchronously within the acquisition loop, so make it quick or tolerate missing images -- as long as you aren't using ScanHead.LaserBackgroundSubtraction: false -- this method always control the acquisition, so you cannot use start scanning, register callbacks or anything, like in ScanTask.</param>
	/// <param name="imageDataType">The type of image (diagnostic, raw laser on, raw laser off, unknown).</param>
	/// <returns>A dictionary in which the key is the camera and the value is a list of images from that camera.</returns>
	public static IDictionary<Camera, IList<CameraImage>> GetImages (this ScanHead scanHead, uint count, uint cameraExposureUs, Laser laser, uint laserOnTimeUs, CancellationToken token, Action<CameraImage> imageCallback = null, DiagnosticImageType imageDataType = DiagnosticImageType.Diagnostic)
	{
		ArgumentNullException.ThrowIfNull (scanHead);

		var images = new Dictionary<Camera, IList<CameraImage>> ();

		foreach (var camera in scanHead.Cameras)
		{
			// Cameras are captured one at a time, so all count images from one camera are taken
			// before the next camera starts.
			var cameraImages = GetCameraImages (scanHead, count, camera, cameraExposureUs, laser, laserOnTimeUs, token, imageCallback, imageDataType);
			// Add throws if Cameras holds the same camera twice.
			images.Add (camera, cameraImages);
		}

		return images;
	}

	/// <summary>
	/// Acquire a specified number of images from a camera on the scan head and return them in a synchronous loop.
	/// 
	/// Use the callback parameter if you need processing on each image as it is acquired.
	/// </summary>
	/// <param name="scanHead"></param>
	/// <param name="count">How many images to take.</param>
	/// <param name="camera">The camera from which to take an image.</param>
	/// <param name="cameraExposureUs">The exposure, in microseconds.</param>
	/// <param name="laser">The laser to enable before taking the image.</param>
	/// <param name="laserOnTimeUs">The amount of time, in microseconds, to leave the laser on before taking the image.</param>
	/// <param name="token">A cancellation token which will allow you to signal early termination of the acquisition.</param>
	/// <param name="imageCallback">A callback that will be called on every image, but won't allow you to change which image gets stored in the return value. This callback will run synchronously within the acquisition loop, so make it quick or tolerate missing images -- as long as you aren't using ScanHead.LaserBackgroundSubtraction: false -- this method always control the acquisition, so you cannot use start scanning, register callbacks or anything, like in ScanTask.</param>
	/// <param name="imageDataType">The type of image (diagnostic, raw laser on, raw laser off, unknown).</param>
	/// <returns>A list of images, with Count == count and each being from camera.</returns>
	public static IList<CameraImage> GetCameraImages (this ScanHead scanHead, uint count, Camera camera, uint cameraExposureUs, Laser laser, uint laserOnTimeUs, CancellationToken token, Action<CameraImage> imageCallback = null, DiagnosticImageType imageDataType = DiagnosticImageType.Diagnostic)
	{
		ArgumentNullException.ThrowIfNull (scanHead);

		// The cast is only a capacity hint; a count above int.MaxValue gives a negative capacity
		// and throws here.
		var images = new List<CameraImage> ((int)count);
		// A count of zero returns an empty list without capturing anything.
		for (int i = 0; i < count; ++i)
		{
			// Cancellation is checked once before each capture, so a capture already in progress
			// finishes first, and cancelling throws OperationCanceledException instead of
			// returning the images taken so far.
			token.ThrowIfCancellationRequested ();

			var image = scanHead.GetDiagnosticCameraImage (camera, cameraExposureUs, laser, laserOnTimeUs, imageDataType);

			if (imageCallback != null)
			{
				// The callback runs on the acquisition thread before the image is stored, so a
				// slow callback delays the next capture, and an exception from it ends the loop.
				imageCallback (image);
			}

			images.Add (image);
		}

		return images;
	}

	/// <summary>
	/// Retrieve the hardware data from the scan head.
	/// </summary>
	/// <param name="head">The scan head from which to fetch data.</param>
	/// <returns>A data structure containtin all scan head hardware information.</returns>
	/// <exception cref="ArgumentNullException"></exception>
	public static async Task<ScanHeadHardwareData> GetHardwareData (this ScanHead head)
	{
		ArgumentNullException.ThrowIfNull (head);

		ScanHeadHardwareData data = new ();

		// The blocking calls to the head run on a pool thread, and each group of calls has its own
		// try block, so one failed call leaves only its own fields unset and adds its message to
		// HardwareFetchErrors.
		await Task.Run (() =>
		{
			string errors = string.Empty;

			try
			{
				data.Model = head.Type;
				data.SerialNumber = head.SerialNumber;
				data.FwRevision = head.Version.ToString ();
				data.IpAddress = head.IpAddress;
			}
			catch (Exception e)
			{
				errors += "Unexpected error occurred getting basic head details: " + e.Message + "\n";
			}

			try
			{
				var powerData = head.GetPowerData ();

				data.VoltageRail = string.Join ("\n", powerData.VoltageRails.Select ((q, i) => $"({i}) {q:0.00} V"));
				data.CurrentRail = string.Join ("\n", powerData.CurrentRails.Select ((q, i) => $"({i}) {q:0.0000} A"));
				// Power below 0.1 W is shown in mW; for example 0.05 is shown as "50.0000 mW".
				data.Power = powerData.Power < 0.1 ? $"{powerData.Power * 1000:0.0000} mW" : $"{powerData.Power:0.0000} W";
			}
			catch (Exception e)
			{
				errors += "REST call to get power data from scan server failed: " + e.Message + "\n";
			}

			try
			{
				var temps = head.GetTemperatureData ();

				data.CameraTemps = string.Join ("\n", temps.Cameras.Select (q => $"{q:0.00} °C"));
				data.MainboardTemp = $"{temps.Mainboard:0.00} °C";
				data.PowerSupplyTemp = $"{temps.PS:0.00} °C";
				data.MainBoardHumidity = $"{temps.MainboardHumidity:0.00} %";

				// Cameras and temps.Cameras are paired by position, so the two lists must be in
				// the same order; a shorter temps.Cameras throws, and the temperature error is
				// recorded.
				foreach ((var sensor, var index) in head.Cameras.Select ((item, index) => (item, index)))
				{
					if (temps is not null)
					{
						data.SensorTemperatures[sensor] = temps.Cameras [index];
					}
				}
			}
			catch (Exception e)
			{
				errors += "REST call to get temperature data from scan server failed: " + e.Message + "\n";
			}

			try
			{
				var uuid = head.GetUuids ();
				data.CameraUuidsString = string.Join ("\n", uuid.Camera.Select (q => $"{q}"));
				data.MainboardUuid = uuid.Mainboard.ToString ();
			}
			catch (Exception e)
			{
				errors += "REST call to get UUIDs from scan server failed: " + e.Message + "\n";
			}

			try
			{
				var mapples = head.GetMappleList ();
				// Entries containing ENABLE_CORRECTION_SHIFT are left out of the list, so it shows
				// only the calibration files.
				data.MappleFileList = string.Join ("\n", mapples.Mapples.Where (q => !q.Contains ("ENABLE_CORRECTION_SHIFT")).Select (q => q ?? ""));
			}
			catch (Exception e)
			{
				errors += "REST call to get mapple files from scan server failed: " + e.Message + "\n";
			}

			// Intrinsic correction is queried only for JS50WX and JS50WSC heads with firmware
			// compatible with 16.2.3; otherwise IntrinsicCorrectionApplied keeps its default.
			var isEligibleForShift = head.Type is ProductType.JS50WX or ProductType.JS50WSC;
			var isCompatible = head.IsVersionCompatible (16, 2, 3);
			data.IsEligibleForIntrinsicCorrection = isEligibleForShift && isCompatible;

			if (data.IsEligibleForIntrinsicCorrection)
			{
				try
				{
					data.IntrinsicCorrectionApplied = head.GetIntrinsicCorrectionShift ().Enabled;
				}
				catch (Exception e)
				{
					errors += "REST call to get intrinsic correction shift from scan server failed: " + e.Message + "\n";
				}
			}

			// One line per failed call.
			data.HardwareFetchErrors = errors.TrimEnd ('\n');
		}).ConfigureAwait (true);

		return data;
	}

	/// <summary>
	/// This method gathers information about the head and returns it in text form, such as to be displayed in a GUI.
	/// </summary>
	/// <param name="head">The head for which to get text.</param>
	/// <param name="data">The hardware data structure for the specified head.</param>
	/// <returns>A text string containing information about the hardware status of the scan head.</returns>
	/// <exception cref="ArgumentNullException"></exception>
	public static string HwInfoToText (this ScanHead head, ScanHeadHardwareData data)
	{
		ArgumentNullException.ThrowIfNull (head);
		ArgumentNullException.ThrowIfNull (data);

		var str = new StringBuilder ();

		// Basic details are read live from the head, not from data, so they still show when the
		// hardware fetch failed on them.
		str.Append ($"Serial Number: {head.SerialNumber}\n");
		str.Append ($"Head Type: {head.Type.GetDescription ()}\n");
		str.Append ($"Firmware Revision: {head.Version.ToString ()}\n");
		str.Append ($"IP Address: {head.IpAddress}\n");
		str.Append ($"Voltage Rail: {data.VoltageRail}\n");
		str.Append ($"Current Rail: {data.CurrentRail}\n");
		str.Append ($"Power: {data.Power}\n");
		str.Append ($"Mainboard Temp: {data.MainboardTemp}\n");
		str.Append ($"Power Supply Temp: {data.PowerSupplyTemp}\n");
		str.Append ($"Camera Temps: {data.CameraTemps}\n");
		str.Append ($"Mainboard Humidity: {data.MainBoardHumidity}\n");
		str.Append ($"Mapple Correction Shift Enabled: {data.IntrinsicCorrectionApplied}\n");
		str.Append ($"Mapple Files: {data.MappleFileList}\n");
		str.Append ($"Camera UUIDs: {data.CameraUuidsString}\n");
		str.Append ($"Mainboard UUID: {data.MainboardUuid}\n");

		return str.ToString ();
	}
}
