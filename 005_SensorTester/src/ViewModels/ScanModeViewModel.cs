/*
 * Holds the selected scan mode and the scan data settings; setting the mode notifies bound views
 * and publishes the new mode through the event aggregator.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using SensorTester.Models;

namespace SensorTester.ViewModels;

public class ScanModeViewModel : Screen
{
    private ScanMode currentMode;
    public IEventAggregator EventAggregator { get; }

    public ScanDataSettingsViewModel ScanDataSettings { get; }

    public ScanMode CurrentMode
    {
        get => currentMode;
        set
        {
            currentMode = value;
            NotifyOfPropertyChange(nameof(CurrentMode));
            // Publishing is started but not awaited, so the setter returns before handlers run.
            EventAggregator.PublishOnUIThreadAsync(currentMode);
        }
    }

    public static ObservableCollection<KeyValuePair<ScanMode, string>> ModeList { get; } =
    [
        new(ScanMode.Image, "Image"),
        new(ScanMode.Data, "Point / Brightness"),
        new(ScanMode.AutoAlignment, "Alignment"),
    ];

    /// <summary>
    /// The aggregator is stored before CurrentMode is set, because the setter publishes through it.
    /// </summary>
    public ScanModeViewModel(IEventAggregator eventAggregator, ScanDataSettingsViewModel scanDataSettingsViewModel)
    {
        EventAggregator = eventAggregator;
        ScanDataSettings = scanDataSettingsViewModel;
        CurrentMode = ScanMode.Data;
    }
}
