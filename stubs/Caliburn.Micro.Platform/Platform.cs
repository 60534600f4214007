// Stand-in for the WPF part of Caliburn.Micro, which is not served: the dispatcher, the
// bootstrapper and the window manager, with only the members the programs call.
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro;

/// <summary>Runs Caliburn.Micro's UI-thread work on the WPF dispatcher.</summary>
public class XamlPlatformProvider : IPlatformProvider
{
    private readonly Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

    public bool InDesignMode => false;
    public bool PropertyChangeNotificationsOnUIThread => true;

    public void BeginOnUIThread(Action action) => dispatcher.BeginInvoke(action);

    public Task OnUIThreadAsync(Func<Task> action) =>
        dispatcher.CheckAccess() ? action() : dispatcher.InvokeAsync(action).Task.Unwrap();

    public void OnUIThread(Action action)
    {
        if (dispatcher.CheckAccess()) action();
        else dispatcher.Invoke(action);
    }

    public object GetFirstNonGeneratedView(object view) => view;

    public void ExecuteOnFirstLoad(object view, Action<object> handler)
    {
        if (view is FrameworkElement element && !element.IsLoaded)
        {
            RoutedEventHandler once = null;
            once = (_, _) => { element.Loaded -= once; handler(element); };
            element.Loaded += once;
        }
        else handler(view);
    }

    public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
    {
        if (view is FrameworkElement element)
        {
            EventHandler once = null;
            once = (_, _) => { element.LayoutUpdated -= once; handler(element); };
            element.LayoutUpdated += once;
        }
    }

    /// <summary>Closing a view model closes the window that shows it, with its dialog result.</summary>
    public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) => _ =>
    {
        foreach (var window in views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).Where(w => w != null))
        {
            try
            {
                // Setting the result of a dialog also closes it.
                if (dialogResult != null) window.DialogResult = dialogResult;
                else window.Close();
            }
            catch (InvalidOperationException)
            {
                // Not shown as a dialog.
                window.Close();
            }
        }
        return Task.CompletedTask;
    };
}

/// <summary>Starts a Caliburn.Micro program: set up in the constructor of a resource of App.xaml.</summary>
public abstract class BootstrapperBase
{
    /// <summary>Sets up the dispatcher, the container (<see cref="Configure"/>) and the start and exit events.</summary>
    protected void Initialize()
    {
        PlatformProvider.Current = new XamlPlatformProvider();
        Configure();
        IoC.GetInstance = GetInstance;
        IoC.GetAllInstances = GetAllInstances;
        IoC.BuildUp = BuildUp;
        Application.Current.Startup += OnStartup;
        Application.Current.Exit += OnExit;
    }

    protected virtual void Configure() { }

    protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

    protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { GetInstance(service, null) };

    protected virtual void BuildUp(object instance) { }

    protected virtual void OnStartup(object sender, StartupEventArgs e) { }

    protected virtual void OnExit(object sender, EventArgs e) { }

    /// <summary>Shows the view of <typeparamref name="TViewModel"/> as the main window.</summary>
    protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null) =>
        IoC.Get<IWindowManager>().ShowWindowAsync(IoC.GetInstance(typeof(TViewModel), null), null, settings);
}

/// <summary>Shows view models in windows.</summary>
public interface IWindowManager
{
    Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

    Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
}

/// <summary>Finds the view of a view model, binds it and shows it in a window.</summary>
public class WindowManager : IWindowManager
{
    public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, true, context, settings);
        return window.ShowDialog();
    }

    public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, false, context, settings);
        Application.Current.MainWindow ??= window;
        window.Show();
    }

    private static async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
    {
        var view = ViewLocator.LocateForModel(rootModel, context);
        var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
        if (isDialog && Application.Current.MainWindow != null && Application.Current.MainWindow != window)
        {
            window.Owner = Application.Current.MainWindow;
        }
        if (rootModel is IHaveDisplayName && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
        {
            window.SetBinding(Window.TitleProperty, nameof(IHaveDisplayName.DisplayName));
        }
        // The located view is what the view model is bound and attached to; a wrapping window
        // shares its data context.
        window.DataContext = rootModel;
        ViewModelBinder.Bind(rootModel, view, context);
        foreach (var (name, value) in settings ?? new Dictionary<string, object>())
        {
            window.GetType().GetProperty(name)?.SetValue(window, value);
        }
        if (rootModel is IActivate activate)
        {
            await activate.ActivateAsync();
        }
        if (rootModel is IDeactivate deactivate)
        {
            window.Closed += async (_, _) => await deactivate.DeactivateAsync(true);
        }
        return window;
    }
}
