// Stand-in for the WPF part of Caliburn.Micro: view location by name and the name conventions that
// the views rely on, plus Message.Attach for "[Event E] = [Action M($eventArgs)]".
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro;

/// <summary>Finds the view of a view model: X.ViewModels.FooViewModel shows as X.Views.FooView.</summary>
public static class ViewLocator
{
    /// <summary>The view type's full name for a view model type's full name.</summary>
    public static string ViewTypeName(string viewModelTypeName) =>
        Regex.Replace(viewModelTypeName.Replace(".ViewModels.", ".Views."), "ViewModel$", "View");

    /// <summary>Makes the view of <paramref name="model"/>, or a text block saying none was found.</summary>
    public static UIElement LocateForModel(object model, object context = null)
    {
        if (model is IViewAware aware && aware.GetView(context) is UIElement cached && cached is not Window && VisualParentOf(cached) == null)
        {
            return cached;
        }
        Type type = model.GetType();
        Type viewType = type.Assembly.GetType(ViewTypeName(type.FullName));
        return viewType == null
            ? new TextBlock { Text = "Cannot find view for " + type.FullName }
            : (UIElement)Activator.CreateInstance(viewType);
    }

    private static DependencyObject VisualParentOf(UIElement element) =>
        LogicalTreeHelper.GetParent(element) ?? System.Windows.Media.VisualTreeHelper.GetParent(element);
}

/// <summary>Shows a view model as its bound view, wherever a view model is the content.</summary>
public class ViewModelToViewConverter : IValueConverter
{
    public static readonly ViewModelToViewConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || value is string || value.GetType().IsPrimitive || value is UIElement) return value;
        var view = ViewLocator.LocateForModel(value);
        ViewModelBinder.Bind(value, view, null);
        return view;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}

/// <summary>Binds a view to its view model by the names of the view's elements.</summary>
public static class ViewModelBinder
{
    /// <summary>
    /// Sets the view's data context and joins its named elements: a button X calls method X,
    /// enabled by CanX; a content control X shows property X's view; a text box, text block,
    /// toggle button, slider or progress bar X shows property X; an items control X lists
    /// collection X and a selector selects SelectedX.
    /// </summary>
    public static void Bind(object viewModel, DependencyObject view, object context)
    {
        if (view is FrameworkElement root)
        {
            root.DataContext = viewModel;
            foreach (var element in NamedElements(root))
            {
                ApplyConvention(element, viewModel);
            }
        }
        // Attaching also calls the view model's OnViewAttached now and OnViewLoaded on first load.
        (viewModel as IViewAware)?.AttachView(view, context);
    }

    /// <summary>The named elements of the view, not those inside nested user controls or windows.</summary>
    private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<FrameworkElement>())
        {
            if (!string.IsNullOrEmpty(child.Name)) yield return child;
            if (child is UserControl or Window) continue;
            foreach (var inner in NamedElements(child)) yield return inner;
        }
    }

    private static void ApplyConvention(FrameworkElement element, object viewModel)
    {
        Type type = viewModel.GetType();
        string name = element.Name;
        PropertyInfo property = type.GetProperty(name);
        void BindTo(DependencyProperty target, string path, BindingMode mode = BindingMode.OneWay)
        {
            if (BindingOperations.GetBinding(element, target) == null && element.ReadLocalValue(target) == DependencyProperty.UnsetValue)
            {
                element.SetBinding(target, new Binding(path) { Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            }
        }

        switch (element)
        {
            case ButtonBase button when type.GetMethod(name, Type.EmptyTypes) != null:
                button.Click += (_, _) => Invoke(viewModel, name, Array.Empty<object>());
                if (type.GetProperty("Can" + name) != null) BindTo(UIElement.IsEnabledProperty, "Can" + name);
                break;
            case ToggleButton when property != null:
                BindTo(ToggleButton.IsCheckedProperty, name, BindingMode.TwoWay);
                break;
            case TextBox when property != null:
                BindTo(TextBox.TextProperty, name, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                break;
            case TextBlock when property != null:
                BindTo(TextBlock.TextProperty, name);
                break;
            case RangeBase when property != null:
                BindTo(RangeBase.ValueProperty, name, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                break;
            case ItemsControl items when property != null && typeof(IEnumerable).IsAssignableFrom(property.PropertyType):
                BindTo(ItemsControl.ItemsSourceProperty, name);
                string selected = new[] { "Selected" + Singular(name), "Active" + Singular(name), "Current" + Singular(name) }
                    .FirstOrDefault(n => type.GetProperty(n) != null);
                if (items is Selector && selected != null)
                {
                    BindTo(Selector.SelectedItemProperty, selected, BindingMode.TwoWay);
                }
                if (items is TabControl tabs && tabs.ContentTemplate == null)
                {
                    tabs.ContentTemplate = ViewTemplate();
                    tabs.ItemTemplate ??= HeaderTemplate();
                }
                else if (items.ItemTemplate == null && items.DisplayMemberPath == "" && !IsPlainItem(property.PropertyType))
                {
                    items.ItemTemplate = ViewTemplate();
                }
                break;
            case ContentControl when property != null:
                element.SetBinding(ContentControl.ContentProperty, new Binding(name) { Converter = ViewModelToViewConverter.Instance });
                break;
        }
    }

    private static string Singular(string name) =>
        name.EndsWith("ies") ? name[..^3] + "y" : name.EndsWith("s") ? name[..^1] : name;

    /// <summary>Whether a collection's items are plain values (enums, strings, numbers) that have no view.</summary>
    private static bool IsPlainItem(Type collectionType)
    {
        Type item = collectionType.GetInterfaces().Append(collectionType)
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
        return item != null && (item.IsEnum || item.IsPrimitive || item == typeof(string) || item == typeof(decimal));
    }

    private static DataTemplate ViewTemplate()
    {
        var content = new FrameworkElementFactory(typeof(ContentControl));
        content.SetBinding(ContentControl.ContentProperty, new Binding { Converter = ViewModelToViewConverter.Instance });
        return new DataTemplate { VisualTree = content };
    }

    private static DataTemplate HeaderTemplate()
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
        return new DataTemplate { VisualTree = text };
    }

    /// <summary>Calls the view model's method <paramref name="name"/> with the arguments it takes.</summary>
    internal static void Invoke(object viewModel, string name, object[] args)
    {
        var method = viewModel.GetType().GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length);
        method.Invoke(viewModel, args);
    }
}

/// <summary>
/// Attaches view events to view model actions: <c>[Event KeyDown] = [Action Add($eventArgs)]</c>;
/// several may be joined with ';'.
/// </summary>
public static class Message
{
    public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
        "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

    public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

    public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

    private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element || e.NewValue is not string text) return;
        foreach (Match m in Regex.Matches(text, @"\[Event\s+(\w+)\]\s*=\s*\[Action\s+(\w+)(?:\(([^)]*)\))?\]"))
        {
            string action = m.Groups[2].Value;
            string[] parameters = m.Groups[3].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            EventInfo info = element.GetType().GetEvent(m.Groups[1].Value);
            var handler = new RoutedEventHandler((sender, args) =>
            {
                object[] values = parameters.Select(p => p switch
                {
                    "$eventArgs" => args,
                    "$source" => sender,
                    "$dataContext" => element.DataContext,
                    _ => (object)p.Trim('\'')
                }).ToArray();
                // The action runs on the nearest data context up the tree that has it.
                object target = element.DataContext;
                for (DependencyObject node = element; node != null; node = LogicalTreeHelper.GetParent(node) ?? (node is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(node) : null))
                {
                    if (node is FrameworkElement { DataContext: { } context } && context.GetType().GetMethods().Any(x => x.Name == action && x.GetParameters().Length == values.Length))
                    {
                        target = context;
                        break;
                    }
                }
                ViewModelBinder.Invoke(target, action, values);
            });
            info.AddEventHandler(element, Delegate.CreateDelegate(info.EventHandlerType, handler.Target, handler.Method));
        }
    }
}
