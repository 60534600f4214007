/*
 * Holds one phase's state for binding: its ID, duration, warning flag and text, the table of
 * selectable entries and the keys chosen from it. Every setter raises a property-change
 * notification so bound views refresh.
 */
using System;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using CyreTo.Pinchot;
using SensorTester.Models;
using SensorTester.Utils;

namespace SensorTester.ViewModels;

public class PhaseViewModel : Screen
{
    private int phaseId;
    private bool hasWarning;
    private double phaseDuration;
    private string warningText;
    private ObservableDictionary<string, Tuple<uint, Camera, Laser>> phaseableItems = [];
    /// <summary>
    /// Holds keys into PhaseableItems; the editor subscribes to this collection instance, so
    /// replacing it through the setter leaves the new collection without that subscription.
    /// </summary>
    private ObservableCollection<string> selectedPhaseableItems = [];

    public PhaseViewModel()
    {
        // The flag starts false; WarningText has no starting value and stays null until set.
        HasWarning = false;
    }

    public bool HasWarning
    {
        get => hasWarning;
        set
        {
            hasWarning = value;
            NotifyOfPropertyChange(() => HasWarning);
        }
    }

    public string WarningText
    {
        get => warningText;
        set
        {
            warningText = value;
            NotifyOfPropertyChange(() => WarningText);
        }
    }

    public int PhaseId
    {
        get => phaseId;
        set
        {
            phaseId = value;
            NotifyOfPropertyChange(() => PhaseId);
        }
    }

    public ObservableDictionary<string, Tuple<uint, Camera, Laser>> PhaseableItems
    {
        get => phaseableItems;
        set
        {
            phaseableItems = value;
            NotifyOfPropertyChange(() => PhaseableItems);
        }
    }

    /// <summary>
    /// Milliseconds, written by the editor's Validate from the largest laser-on time in
    /// microseconds.
    /// </summary>
    public double PhaseDuration
    {
        get => phaseDuration;
        set
        {
            phaseDuration = value;
            NotifyOfPropertyChange(() => PhaseDuration);
        }
    }

    public ObservableCollection<string> SelectedPhaseableItems
    {
        get => selectedPhaseableItems;
        set
        {
            selectedPhaseableItems = value;
            NotifyOfPropertyChange(() => SelectedPhaseableItems);
        }
    }
}
