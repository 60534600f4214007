/*
 * Code-behind for the updater view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace FirmwareUpdate.Views
{
    public partial class UpdaterView: UserControl {
        public UpdaterView()
        {
            InitializeComponent();
        }
    }
}
