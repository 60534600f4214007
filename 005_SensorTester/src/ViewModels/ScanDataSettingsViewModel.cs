/*
 * Holds scan data settings for binding: the scan period in microseconds and the selected data
 * format, each raising a change notification when set. A static list pairs each offered format
 * with its display label, and the constructor sets the defaults.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using CyreTo.Pinchot;
using SensorTester.Models;

namespace SensorTester.ViewModels;

public class ScanDataSettingsViewModel : Screen
{
    private uint scanPeriodUs;

    private DataFormat activeResolution;

    public uint ScanPeriodUs
    {
        get => scanPeriodUs;
        set
        {
            scanPeriodUs = value;
            NotifyOfPropertyChange(() => ScanPeriodUs);
        }
    }

    public DataFormat ActiveResolution
    {
        get => activeResolution;
        set
        {
            activeResolution = value;
            NotifyOfPropertyChange(() => ActiveResolution);
        }
    }

    /// <summary>
    /// Static, so every instance offers the same format and label pairs to selection lists.
    /// </summary>
    public static ObservableCollection<KeyValuePair<DataFormat, string>> ResolutionList { get; } =
    [
        new(DataFormat.XYBrightnessFull, "XY & Brightness Full Resolution"),
        new(DataFormat.XYBrightnessHalf, "XY & Brightness Half Resolution"),
        new(DataFormat.XYBrightnessQuarter, "XY & Brightness Quarter Resolution"),
        new(DataFormat.XYFull, "XY Full Resolution"),
        new(DataFormat.XYHalf, "XY Half Resolution"),
        new(DataFormat.XYQuarter, "XY Quarter Resolution"),
    ];

    public ScanDataSettingsViewModel()
    {
        // 10000 microseconds is a 10 ms scan period.
        ScanPeriodUs = 10000;
        ActiveResolution = DataFormat.XYBrightnessHalf;
    }
}
