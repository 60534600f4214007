// Stand-in for the maker's WPF component library (JSUIComponents): the list of the scan heads and
// scan syncs that JSDeviceFinder finds on the network.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CyreTo.Tooling;

namespace JSUIComponents;

/// <summary>Finds the devices on the network when loaded (and on Refresh) and lists them for selection.</summary>
public class DeviceListControl : UserControl
{
    public static readonly DependencyProperty ResponsesProperty = DependencyProperty.Register(
        nameof(Responses), typeof(IList), typeof(DeviceListControl));

    public static readonly DependencyProperty SelectedResponsesProperty = DependencyProperty.Register(
        nameof(SelectedResponses), typeof(List<JSDeviceInfo>), typeof(DeviceListControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    private readonly ListView list = new() { SelectionMode = SelectionMode.Extended };

    public DeviceListControl()
    {
        var view = new GridView();
        foreach (var (header, path) in new[] { ("Serial", "SerialNumber"), ("Type", "DeviceType"), ("Product", "Product"), ("Firmware", "FwRevision"), ("IP", "IpAddress") })
        {
            view.Columns.Add(new GridViewColumn { Header = header, DisplayMemberBinding = new Binding(path) });
        }
        list.View = view;
        list.SelectionChanged += (_, _) =>
        {
            var selected = list.SelectedItems.Cast<JSDeviceInfo>().ToList();
            SelectedResponses = selected.Count == 0 ? null : selected;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        };
        var refresh = new Button { Content = "Refresh", Margin = new Thickness(2) };
        refresh.Click += async (_, _) => await RefreshAsync();
        var panel = new DockPanel();
        DockPanel.SetDock(refresh, Dock.Top);
        panel.Children.Add(refresh);
        panel.Children.Add(list);
        Content = panel;
        Loaded += async (_, _) => await RefreshAsync();
    }

    /// <summary>Which kinds of device to list.</summary>
    public DeviceFinderOptions Options { get; set; } = new();

    /// <summary>The devices found; a bound collection is filled with them.</summary>
    public IList Responses
    {
        get => (IList)GetValue(ResponsesProperty);
        set => SetValue(ResponsesProperty, value);
    }

    /// <summary>The selected devices; null when none is selected.</summary>
    public List<JSDeviceInfo> SelectedResponses
    {
        get => (List<JSDeviceInfo>)GetValue(SelectedResponsesProperty) ?? new List<JSDeviceInfo>();
        set => SetValue(SelectedResponsesProperty, value);
    }

    /// <summary>Raised when the selection changes.</summary>
    public event EventHandler SelectionChanged;

    /// <summary>Searches the network again.</summary>
    public async Task RefreshAsync()
    {
        var found = (await JSDeviceFinder.FindDevicesOnNetworkAsync(Options)).ToList();
        var target = Responses ?? new List<JSDeviceInfo>();
        target.Clear();
        foreach (var device in found) target.Add(device);
        list.ItemsSource = null;
        list.ItemsSource = target;
    }
}
