// Stand-in for MvvmDialogs, which is not served: message boxes and file dialogs opened from view
// models, shown with WPF's own MessageBox and the Microsoft.Win32 file dialogs.
using System.ComponentModel;
using System.Windows;
using MvvmDialogs.FrameworkDialogs.MessageBox;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;

namespace MvvmDialogs
{
    /// <summary>Opens dialogs on behalf of view models.</summary>
    public interface IDialogService
    {
        MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None);

        MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, MessageBoxSettings settings);

        bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings);

        bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings);
    }

    /// <summary>Shows the dialogs over the window whose data context is the owner view model.</summary>
    public class DialogService : IDialogService
    {
        private static Window Owner(INotifyPropertyChanged viewModel) =>
            Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == viewModel) ?? Application.Current?.MainWindow;

        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None) =>
            ShowMessageBox(ownerViewModel, new MessageBoxSettings { MessageBoxText = messageBoxText, Caption = caption, Button = button, Icon = icon, DefaultResult = defaultResult });

        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, MessageBoxSettings settings)
        {
            var owner = Owner(ownerViewModel);
            return owner == null
                ? MessageBox.Show(settings.MessageBoxText, settings.Caption, settings.Button, settings.Icon, settings.DefaultResult)
                : MessageBox.Show(owner, settings.MessageBoxText, settings.Caption, settings.Button, settings.Icon, settings.DefaultResult);
        }

        public bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = settings.Title, InitialDirectory = settings.InitialDirectory, Filter = settings.Filter,
                FilterIndex = settings.FilterIndex, CheckFileExists = settings.CheckFileExists, FileName = settings.FileName
            };
            bool? result = dialog.ShowDialog(Owner(ownerViewModel));
            settings.FileName = dialog.FileName;
            return result;
        }

        public bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = settings.Title, InitialDirectory = settings.InitialDirectory, Filter = settings.Filter,
                FilterIndex = settings.FilterIndex, FileName = settings.FileName, DefaultExt = settings.DefaultExt,
                CheckFileExists = settings.CheckFileExists
            };
            bool? result = dialog.ShowDialog(Owner(ownerViewModel));
            settings.FileName = dialog.FileName;
            return result;
        }
    }
}

namespace MvvmDialogs.FrameworkDialogs.MessageBox
{
    /// <summary>What a message box shows.</summary>
    public class MessageBoxSettings
    {
        public string MessageBoxText { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public MessageBoxButton Button { get; set; } = MessageBoxButton.OK;
        public MessageBoxImage Icon { get; set; } = MessageBoxImage.None;
        public MessageBoxResult DefaultResult { get; set; } = MessageBoxResult.None;
    }
}

namespace MvvmDialogs.FrameworkDialogs.OpenFile
{
    /// <summary>What an open file dialog shows, and the file picked.</summary>
    public class OpenFileDialogSettings
    {
        public string Title { get; set; } = string.Empty;
        public string InitialDirectory { get; set; } = string.Empty;
        public string Filter { get; set; } = string.Empty;
        public int FilterIndex { get; set; } = 1;
        public bool CheckFileExists { get; set; } = true;
        public string FileName { get; set; } = string.Empty;
    }
}

namespace MvvmDialogs.FrameworkDialogs.SaveFile
{
    /// <summary>What a save file dialog shows, and the file named.</summary>
    public class SaveFileDialogSettings
    {
        public string Title { get; set; } = string.Empty;
        public string InitialDirectory { get; set; } = string.Empty;
        public string Filter { get; set; } = string.Empty;
        public int FilterIndex { get; set; } = 1;
        public string FileName { get; set; } = string.Empty;
        public string DefaultExt { get; set; } = string.Empty;
        public bool CheckFileExists { get; set; }
    }
}
