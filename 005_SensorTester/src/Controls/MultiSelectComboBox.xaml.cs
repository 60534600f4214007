/*
 * Shows a drop-down of check boxes for picking several keys of a dictionary whose values are
 * Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>, and keeps the picked keys in the
 * SelectedItems string collection. Each dictionary entry becomes a Node in nodeList, which
 * MultiSelectCombo displays, and a node's IsSelected flag mirrors whether its key is in
 * SelectedItems. Changing or replacing either collection rebuilds or re-marks the nodes and then
 * refreshes Text. A check box click goes the other way and copies the node flags into
 * SelectedItems. Text joins the selected titles in node order and falls back to DefaultText when
 * it would be empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SensorTester.Utils;

namespace SensorTester.Controls;

/// <summary>
/// Interaction logic for MultiSelectComboBox.xaml
/// </summary>
public partial class MultiSelectComboBox
{
    /// <summary>
    /// Changes from code or a binding reach OnItemsSourceChanged, which moves the change
    /// subscription to the new dictionary and rebuilds the nodes.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
        typeof(ObservableDictionary<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>>), typeof(MultiSelectComboBox),
        new FrameworkPropertyMetadata(OnItemsSourceChanged));

    /// <summary>
    /// Changes reach OnSelectedItemsChanged, which moves the subscription to the new collection and
    /// re-marks the nodes and the text.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems),
        typeof(ObservableCollection<string>), typeof(MultiSelectComboBox),
        new FrameworkPropertyMetadata(OnSelectedItemsChanged));

    /// <summary>
    /// Holds the summary that SetText builds; it has no callback, so writing it directly does not
    /// change the selection.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
        typeof(string), typeof(MultiSelectComboBox), new UIPropertyMetadata(string.Empty));

    public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(nameof(DefaultText),
        typeof(string), typeof(MultiSelectComboBox), new UIPropertyMetadata(string.Empty));

    /// <summary>
    /// Holds one node per ItemsSource entry in enumeration order; this same instance stays assigned
    /// to MultiSelectCombo and is only cleared and refilled.
    /// </summary>
    private ObservableCollection<Node> nodeList;

    public MultiSelectComboBox()
    {
        this.InitializeComponent();
        this.nodeList = new ObservableCollection<Node>();
        // This is a local value, so a binding or a later assignment replaces it; SetText copies it
        // into Text when no title is selected.
        this.DefaultText = "Select Phase Elements";
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public ObservableDictionary<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>> ItemsSource
    {
        get => (ObservableDictionary<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>>)this.GetValue(ItemsSourceProperty);
        set
        {
            this.SetValue(ItemsSourceProperty, value);
            // OnItemsSourceChanged has already subscribed by this point, and this line adds a
            // second rebuild handler; a null value throws here.
            value.CollectionChanged += (_, _) => this.DisplayInControl();
        }
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public ObservableCollection<string> SelectedItems
    {
        get => (ObservableCollection<string>)this.GetValue(SelectedItemsProperty);
        set
        {
            this.SetValue(SelectedItemsProperty, value);
            // SetValue has already run OnSelectedItemsChanged, so the nodes are marked against the
            // new collection before this extra handler is attached.
            this.SelectNodes();
            value.CollectionChanged += (_, _) => this.UpdateSelection();
        }
    }

    public string Text
    {
        get => (string)this.GetValue(TextProperty);
        set => this.SetValue(TextProperty, value);
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public string DefaultText
    {
        get => (string)this.GetValue(DefaultTextProperty);
        set => this.SetValue(DefaultTextProperty, value);
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (MultiSelectComboBox)d;

        if (e.OldValue is ObservableDictionary<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>> oldValue)
        {
            oldValue.CollectionChanged -= control.ItemsSource_CollectionChanged;
        }

        if (e.NewValue is ObservableDictionary<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>> newValue)
        {
            newValue.CollectionChanged += control.ItemsSource_CollectionChanged;
        }

        // Runs even for a null new value, which leaves an empty node list.
        control.DisplayInControl();
    }

    private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (MultiSelectComboBox)d;

        if (e.OldValue is ObservableCollection<string> oldValue)
        {
            oldValue.CollectionChanged -= control.SelectedItems_CollectionChanged;
        }

        if (e.NewValue is ObservableCollection<string> newValue)
        {
            newValue.CollectionChanged += control.SelectedItems_CollectionChanged;
        }

        // With a null collection every node is cleared, and Text keeps its current value, or
        // becomes DefaultText if that value is empty.
        control.UpdateSelection();
    }

    private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => this.DisplayInControl();

    private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => this.UpdateSelection();

    private void UpdateSelection()
    {
        this.SelectNodes();
        this.SetText();
    }

    /// <summary>
    /// Writes the node flags into SelectedItems first, then builds the text from those same flags.
    /// </summary>
    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        this.SetSelectedItems();
        this.SetText();
    }

    private void SelectNodes()
    {
        // Each node is selected exactly when its title is in SelectedItems; with no collection none
        // is. Titles with no node are ignored.
        foreach (Node node in this.nodeList)
        {
            node.IsSelected = this.SelectedItems?.Contains(node.Title) == true;
        }
    }

    /// <summary>
    /// Rebuilt from the nodes in list order. Each Clear and Add raises CollectionChanged, so the
    /// subscribed handlers run once per change; the checked nodes are noted first, since those
    /// handlers mark the nodes from the collection.
    /// </summary>
    private void SetSelectedItems()
    {
        var selectedNodes = this.nodeList.Where(node => node.IsSelected).ToList();
        if (this.SelectedItems == null)
        {
            // Assigning through the property runs the setter and OnSelectedItemsChanged, which
            // unmark every node against the empty collection; the list captured above keeps the
            // clicked state.
            this.SelectedItems = new ObservableCollection<string>();
        }

        this.SelectedItems.Clear();
        foreach (Node node in selectedNodes)
        {
            this.SelectedItems.Add(node.Title);
        }
    }

    /// <summary>
    /// Creates fresh nodes and marks them from SelectedItems again, so a change of the items keeps
    /// the selection shown and a later click does not drop it.
    /// </summary>
    private void DisplayInControl()
    {
        // The old nodes and their flags are dropped until UpdateSelection marks the new ones.
        this.nodeList.Clear();
        // A null ItemsSource enumerates an empty dictionary, which gives no nodes.
        foreach (var item in this.ItemsSource ?? new ObservableDictionary<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>>())
        {
            var nodeItem = new Node(item);
            this.nodeList.Add(nodeItem);
        }
        
        this.MultiSelectCombo.ItemsSource = this.nodeList;
        this.UpdateSelection();
    }

    private void SetText()
    {
        // Builds from the node flags, not from SelectedItems, so the order follows the nodes and
        // titles that have no node are left out.
        if (this.SelectedItems != null)
        {
            var displayText = new StringBuilder();
            foreach (Node node in this.nodeList)
            {
                if (node.IsSelected)
                {
                    displayText.Append(node.Title);
                    displayText.Append(", ");
                }
            }

            // Example: for nodes A, B and C with A and C selected, the builder holds "A, C, " and
            // the trim leaves "A, C". A last title that ends in a comma or space loses those
            // characters too.
            this.Text = displayText.ToString().TrimEnd(',', ' ');
        }

        // This covers both an empty selection and a null SelectedItems with an empty Text.
        if (string.IsNullOrEmpty(this.Text))
        {
            this.Text = this.DefaultText;
        }
    }
}

/// <summary>
/// Wraps one dictionary entry for display. Title is the key that selection matches on, LongTitle
/// adds the tuple values, and IsSelected carries the check state; each setter raises
/// PropertyChanged.
/// </summary>
public class Node : System.ComponentModel.INotifyPropertyChanged
{
    private string title;
    private bool isSelected;
    private string longTitle;

    public Node(System.Collections.Generic.KeyValuePair<string, Tuple<uint, CyreTo.Pinchot.Camera, CyreTo.Pinchot.Laser>> kvp)
    {
        this.Title = kvp.Key ?? "";
        // Example: key "P1" with Item1 = 3 gives "P1 (ID 3, " followed by Item2 and Item3 as
        // interpolated text and a closing parenthesis.
        this.LongTitle = $"{kvp.Key} (ID {kvp.Value.Item1}, {kvp.Value.Item2}, {kvp.Value.Item3})";
    }

    public string Title
    {
        get => this.title;
        // init allows setting only during construction, so a node's match against SelectedItems is
        // fixed once it exists.
        init
        {
            this.title = value;
            this.NotifyPropertyChanged(nameof(this.Title));
        }
    }

    public string LongTitle
    {
        get => this.longTitle;
        set
        {
            this.longTitle = value;
            this.NotifyPropertyChanged(nameof(this.LongTitle));
        }
    }

    public bool IsSelected
    {
        get => this.isSelected;
        set
        {
            this.isSelected = value;
            this.NotifyPropertyChanged(nameof(this.IsSelected));
        }
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
