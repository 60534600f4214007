/*
 * Backs a device discovery dialog. Once the view attaches, the model listens to the view's device
 * list and keeps the selected device, and Select closes the dialog with a true result. Caliburn's
 * Can-prefix convention lets CanSelect enable or disable Select.
 */
using Caliburn.Micro;
using CyreTo.Pinchot;
using CyreTo.Tooling;
using JSUIComponents;
using SensorTester.Views;
using System;
using System.Linq;

namespace SensorTester.ViewModels
{
    public sealed class DiscoveryDialogViewModel : Screen
    {
        private DeviceListControl Devices { get; set; }

        public bool CanSelect => Devices != null && SelectedDevice != null;

        public JSDeviceInfo SelectedDevice { get; set; }

        public DiscoveryDialogViewModel()
        {
            DisplayName = "Discover and Add";
        }

        public void Select()
        {
            TryCloseAsync(true);
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            if (view is DiscoveryDialogView v)
            {
                Devices = v.Devices;
                // The model subscribes only when the attached view is a DiscoveryDialogView.
                // Otherwise Devices stays null and CanSelect stays false.
                Devices.SelectionChanged += Devices_SelectionChanged;
            }
        }

        private void Devices_SelectionChanged(object sender, EventArgs e)
        {
            // With several responses selected, only the first is kept. With none selected,
            // SelectedDevice becomes null and Select is disabled again.
            SelectedDevice = Devices.SelectedResponses.FirstOrDefault();
            // Refresh raises change notice for every property, so CanSelect is re-read along with
            // SelectedDevice.
            Refresh();
        }
    }
}
