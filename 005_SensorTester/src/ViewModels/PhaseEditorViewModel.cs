/*
 * Maintains the ordered phases for the connected scan heads: each head adds camera and laser
 * entries keyed by "headId.suffix", and each phase holds a set of those keys. HeadAdded and
 * HeadRemoved keep the key table, the head list and the phase selections in step, creating default
 * phases on add and deleting emptied phases on remove. For phases made by AddPhase, any change to
 * the selection reruns Validate, which recomputes every phase's duration. Phase IDs stay numbered
 * 1..n in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Caliburn.Micro;
using CyreTo.Pinchot;
using SensorTester.Utils;

namespace SensorTester.ViewModels;

public class PhaseEditorViewModel : Screen
{
    /// <summary>
    /// Heads currently known, searched by ID in Validate to read each head's configured laser-on
    /// time.
    /// </summary>
    private readonly List<ScanHead> scanHeads = [];
    public IObservableCollection<PhaseViewModel> Phases { get; } = new BindableCollection<PhaseViewModel>();

    /// <summary>
    /// Every selectable entry across all heads, keyed by "headId.suffix"; the tuple holds the head
    /// ID, camera and laser.
    /// </summary>
    public ObservableDictionary<string, Tuple<uint, Camera, Laser>> PhaseableItems { get; } =
        new ObservableDictionary<string, Tuple<uint, Camera, Laser>>();


    public int NumPhases => Phases.Count;

    /// <summary>
    /// Removing a phase renumbers the rest so IDs stay contiguous from 1, e.g. deleting phase 2 of
    /// 1,2,3 leaves 1,2.
    /// </summary>
    public void DeletePhase(object item)
    {
        if (item is PhaseViewModel phaseViewModel)
        {
            Phases.Remove(phaseViewModel);
            for (int i = 0; i < Phases.Count; i++)
            {
                Phases[i].PhaseId = i + 1;
            }
        }
    }

    /// <summary>
    /// The new phase takes the next ID after the current count, so IDs match list positions plus
    /// one.
    /// </summary>
    public PhaseViewModel AddPhase()
    {
        PhaseViewModel newPhase = new PhaseViewModel()
        {
            PhaseId = Phases.Count + 1,
            PhaseableItems = PhaseableItems
        };
        // Subscribing here ties every selection change in this phase back to Validate.
        newPhase.SelectedPhaseableItems.CollectionChanged += CollectionChangedHandler;
        Phases.Add(newPhase);
        return newPhase;
    }

    /// <summary>
    /// Duration is the largest MaxLaserOnTimeUs among the phase's heads, in microseconds, divided
    /// by 1000 to give milliseconds; e.g. heads at 500 and 1200 give 1.2.
    /// </summary>
    public void Validate()
    {
        foreach (PhaseViewModel phase in Phases)
        {
            // Each phase lasts as long as the longest laser-on time of its own heads.
            uint maxLaserOnTimeUs = 0;
            foreach (string item in phase.SelectedPhaseableItems)
            {
                // Keys missing from the table, or whose head is no longer listed, add nothing, so
                // a phase with no usable entries gets 0.
                if (PhaseableItems.ContainsKey(item))
                {
                    Tuple<uint, Camera, Laser> entry = PhaseableItems[item];
                    ScanHead? head = scanHeads.FirstOrDefault(q => q.ID == entry.Item1);
                    if (head != null)
                    {
                        maxLaserOnTimeUs = Math.Max(head.Configuration.MaxLaserOnTimeUs, maxLaserOnTimeUs);
                    }
                }
            }

            phase.PhaseDuration = maxLaserOnTimeUs / 1000.0;
        }
    }

    private void CollectionChangedHandler(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Validate();
    }

    internal void MaxLaserOnChanged(object sender, EventArgs e)
    {
        Validate();
    }

    /// <summary>
    /// If no phase has this ID, a new one is appended with ID Count+1, not phaseId, so callers must
    /// ask for IDs in order to get the number they asked for.
    /// </summary>
    public PhaseViewModel GetPhase(int phaseId)
    {
        var phaseViewModel = Phases.FirstOrDefault(q => q.PhaseId == phaseId);
        return phaseViewModel ?? AddPhase();
    }

    public void ClearPhases()
    {
        Phases.Clear();
    }

    /// <summary>
    /// Clears phases, heads and keys; the default phases come back only as heads are added again.
    /// </summary>
    public void Reset()
    {
        ClearPhases();
        scanHeads.Clear();
        PhaseableItems.Clear();
    }

    /// <summary>
    /// The head and its keys are registered before default selections are made, because each
    /// selection triggers Validate, which needs both to find the head.
    /// </summary>
    internal void HeadAdded(object sender, ScanSystemViewModel.ScanHeadEventArgs e)
    {
        scanHeads.Add(e.Head);
        UpdatePhaseableItems(e.Head);
        CreateDefaultPhaseEntries(e.Head);
    }

    /// <summary>
    /// Product type decides which entries a head offers; Unknown offers none and so gets no default
    /// phases either.
    /// </summary>
    private void UpdatePhaseableItems(ScanHead head)
    {
        switch (head.Type)
        {
            case ProductType.Unknown:
                break;
            case ProductType.JS50WX:
                PhaseableItems.Add($"{head.ID}.A", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser1));
                PhaseableItems.Add($"{head.ID}.B", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser1));
                break;
            case ProductType.JS50WSC:
            case ProductType.JS50MX:
                PhaseableItems.Add($"{head.ID}.A", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser1));
                break;
            // Six-laser heads split lasers 1 to 3 onto camera B and 4 to 6 onto camera A.
            case ProductType.JS50X6B20:
            case ProductType.JS50X6B30:
                PhaseableItems.Add($"{head.ID}.1", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser1));
                PhaseableItems.Add($"{head.ID}.2", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser2));
                PhaseableItems.Add($"{head.ID}.3", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser3));
                PhaseableItems.Add($"{head.ID}.4", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser4));
                PhaseableItems.Add($"{head.ID}.5", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser5));
                PhaseableItems.Add($"{head.ID}.6", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser6));
                break;
            case ProductType.JS50Z820:
            case ProductType.JS50Z830:
                PhaseableItems.Add($"{head.ID}.1", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser1));
                PhaseableItems.Add($"{head.ID}.2", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser2));
                PhaseableItems.Add($"{head.ID}.3", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser3));
                PhaseableItems.Add($"{head.ID}.4", new Tuple<uint, Camera, Laser>(head.ID, Camera.B, Laser.Laser4));
                PhaseableItems.Add($"{head.ID}.5", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser5));
                PhaseableItems.Add($"{head.ID}.6", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser6));
                PhaseableItems.Add($"{head.ID}.7", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser7));
                PhaseableItems.Add($"{head.ID}.8", new Tuple<uint, Camera, Laser>(head.ID, Camera.A, Laser.Laser8));
                break;
        }
    }

    /// <summary>
    /// ToList snapshots the matches so items can be removed while looping.
    /// </summary>
    internal void HeadRemoved(object sender, ScanSystemViewModel.ScanHeadEventArgs e)
    {
        foreach (var kvp in PhaseableItems.Where(kvp => kvp.Value.Item1 == e.Head.ID).ToList())
        {
            PhaseableItems.Remove(kvp.Key);
        }

        foreach (var phase in Phases)
        {
            // The trailing dot keeps head 1 from matching keys of head 12, such as "12.A".
            foreach (var item in phase.SelectedPhaseableItems.Where(q => q.StartsWith($"{e.Head.ID}.")).ToList())
            {
                phase.SelectedPhaseableItems.Remove(item);
            }
        }

        // Phases left with no selection are deleted and the rest renumbered.
        ClearEmptyPhases();

        scanHeads.Remove(e.Head);
    }

    private void ClearEmptyPhases()
    {
        foreach (var phase in Phases.Where(q => q.SelectedPhaseableItems.Count == 0).ToList())
        {
            DeletePhase(phase);
        }
    }

    /// <summary>
    /// Heads share phase numbers: with two JS50WX heads 1 and 2, phase 1 gets "1.A" and "2.A",
    /// phase 2 gets "1.B" and "2.B".
    /// </summary>
    private void CreateDefaultPhaseEntries(ScanHead head)
    {
        switch (head.Type)
        {
            case ProductType.Unknown:
                break;

            case ProductType.JS50WX:
                SetSelected(1, $"{head.ID}.A");
                SetSelected(2, $"{head.ID}.B");
                break;

            case ProductType.JS50WSC:
            case ProductType.JS50MX:
                SetSelected(1, $"{head.ID}.A");
                break;

            // Defaults alternate between camera B and camera A entries across phases: laser 1, 4,
            // 2, 5, 3, 6.
            case ProductType.JS50X6B20:
            case ProductType.JS50X6B30:
                SetSelected(1, $"{head.ID}.1");
                SetSelected(2, $"{head.ID}.4");
                SetSelected(3, $"{head.ID}.2");
                SetSelected(4, $"{head.ID}.5");
                SetSelected(5, $"{head.ID}.3");
                SetSelected(6, $"{head.ID}.6");
                break;
            case ProductType.JS50Z820:
            case ProductType.JS50Z830:
                SetSelected(1, $"{head.ID}.1");
                SetSelected(2, $"{head.ID}.5");
                SetSelected(3, $"{head.ID}.2");
                SetSelected(4, $"{head.ID}.6");
                SetSelected(5, $"{head.ID}.3");
                SetSelected(6, $"{head.ID}.7");
                SetSelected(7, $"{head.ID}.4");
                SetSelected(8, $"{head.ID}.8");
                break;
        }
    }

    /// <summary>
    /// Creates the phase through GetPhase when it does not exist yet, which relies on phaseNr being
    /// the next free ID.
    /// </summary>
    public void SetSelected(int phaseNr, string title)
    {
        GetPhase(phaseNr).SelectedPhaseableItems.Add(title);
    }

    /// <summary>
    /// Rebuilds only the default phases, in head order; the key table is left as it is.
    /// </summary>
    public void Repopulate()
    {
        ClearPhases();
        foreach (var head in scanHeads)
        {
            CreateDefaultPhaseEntries(head);
        }
    }

    /// <summary>
    /// The argument is a zero-based list index, so it is one less than the phase's PhaseId.
    /// </summary>
    public List<Tuple<uint, Camera, Laser>> GetSelectedPhaseableItemsForPhase(int phase)
    {
        PhaseViewModel selectedPhase = Phases[phase];
        List<Tuple<uint, Camera, Laser>> infoList = [];
        foreach (var phaseableItem in selectedPhase.SelectedPhaseableItems)
        {
            infoList.Add(PhaseableItems[phaseableItem]);
        }
        return infoList;
    }
}
