/*
 * Wraps one AutoAlignmentValues instance for binding, tracks unsaved edits, and stores the values
 * as JSON per serial number under the common application data folder. Setting SerialNumber loads
 * the matching file at once if it exists. Save writes a one-element array named after the serial,
 * and Load copies the first element back into the same instance. Any change on the wrapped values
 * marks the view model dirty, which FileNameLabel shows with a trailing asterisk.
 */
using Caliburn.Micro;
using CyreTo.Pinchot;
using JSUIComponents;
using MvvmDialogs;
using NLog;
using SensorTester.Models.AutoAlignment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;


namespace SensorTester.ViewModels
{
    public class AutoAlignmentValuesViewModel : PropertyChangedBase
    {
        private readonly IDialogService dialogService = IoC.Get<IDialogService>();
        private readonly IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
        private bool isDirty = false;
        private uint serialNumber;
        private string displayName;

        public AutoAlignmentValues AutoAlignmentValues { get; }

        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
                NotifyOfPropertyChange(() => FileNameLabel);
            }
        }
        public string FileNameLabel
        {
            // Shows only the file name part, with an asterisk when dirty: DisplayName "1234" gives
            // "1234", or "1234*" if dirty; a null or empty DisplayName gives "unsaved".
            get => !string.IsNullOrEmpty(DisplayName) ? (IsDirty ? $"{Path.GetFileName(DisplayName)}*" : Path.GetFileName(DisplayName)) : "unsaved";
        }

        public bool IsDirty
        {
            get => isDirty;
            set
            {
                isDirty = value;
                NotifyOfPropertyChange(() => IsDirty);
                NotifyOfPropertyChange(() => FileNameLabel);
            }
        }
        public uint SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                // Loading happens before SerialNumber's change notification, so observers see the
                // loaded values; if no file exists the values stay unchanged.
                Load(SerialNumber);
                NotifyOfPropertyChange(() => SerialNumber);
            }
        }

        public AutoAlignmentValuesViewModel(AutoAlignmentValues autoAlignmentValues)
        {
            AutoAlignmentValues = autoAlignmentValues;
            // Every property change on the wrapped values sets IsDirty, including changes made by
            // Load.
            AutoAlignmentValues.PropertyChanged += (sender, args) => { IsDirty = true; };
        }

        public void Save()
        {
            var commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var cyreToDataPath = Path.Combine(commonAppDataPath, "CyreTo", "Pinchot");
            var alignmentsPath = Path.Combine(cyreToDataPath, "Alignments");

            if (!Directory.Exists(alignmentsPath)) Directory.CreateDirectory(alignmentsPath);

            // Serial 1234 gives Alignments\1234.txt; CreateText replaces any existing file.
            using (var file = File.CreateText(Path.Combine(alignmentsPath, serialNumber.ToString()) + ".txt"))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                // Wrapped in an array so Load can read it back as a list.
                serializer.Serialize(file, new[] { AutoAlignmentValues });
                DisplayName = serialNumber.ToString();
                IsDirty = false;
            }
        }
        public void Load()
        {
            Load(SerialNumber);
        }
        public void Load(uint serial)
        {
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var cyreToDataPath = Path.Combine(commonAppData, "CyreTo", "Pinchot");
            var alignmentsPath = Path.Combine(cyreToDataPath, "Alignments");

            if (File.Exists(Path.Combine(alignmentsPath, serial.ToString()) + ".txt"))
            {
                var loadedList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AutoAlignmentValues>>(
                    File.ReadAllText(Path.Combine(alignmentsPath, serial.ToString()) + ".txt"));
                // Only X, Y, Roll and Orientation are copied, into the existing instance, so
                // bindings and the dirty subscription stay attached.
                AutoAlignmentValues.X = loadedList[0].X;
                AutoAlignmentValues.Y = loadedList[0].Y;
                AutoAlignmentValues.Roll = loadedList[0].Roll;
                AutoAlignmentValues.Orientation = loadedList[0].Orientation;
                // Publishes the updated values and then the value true through the event
                // aggregator on the UI thread.
                eventAggregator.PublishOnUIThreadAsync(AutoAlignmentValues);
                eventAggregator.PublishOnUIThreadAsync(true);
                DisplayName = serial.ToString();
            }
            // Cleared last because the field copies above may have set IsDirty; this also runs
            // when no file was found.
            IsDirty = false;
        }
    }
}
