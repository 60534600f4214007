// Stand-in for the maker's WPF component library (JSUIComponents): the bootstrapper that the
// programs derive from. It fills the container and resolves the view models' constructors.
using System.Reflection;
using Caliburn.Micro;
using CyreTo.Tooling.Services;
using MvvmDialogs;

namespace JSUIComponents.Bootstrappers;

/// <summary>
/// Registers the window manager, event aggregator, dialog service, the CyreToTooling services
/// and the entry program's view models (dialogs one per request, all others shared).
/// </summary>
public class JSBootstrapper : BootstrapperBase
{
    /// <summary>The container that resolves the view models.</summary>
    protected SimpleContainer Container { get; } = new();

    public JSBootstrapper()
    {
        Initialize();
    }

    protected override void Configure()
    {
        Container.Instance(Container);
        Container.Singleton<IWindowManager, WindowManager>();
        Container.Singleton<IEventAggregator, EventAggregator>();
        Container.Singleton<IDialogService, DialogService>();
        Container.Singleton<AppLoggerService>();
        Container.Singleton<ScanServerLogService>();
        Container.Singleton<JsToolBarViewModel>();
        // Building the logger configures NLog before any view model logs or reads its rules.
        Container.GetInstance<AppLoggerService>();
        var viewModels = (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel", StringComparison.Ordinal));
        foreach (var type in viewModels)
        {
            if (type.Name.EndsWith("DialogViewModel", StringComparison.Ordinal))
                Container.RegisterPerRequest(type, null, type);
            else
                Container.RegisterSingleton(type, null, type);
        }
    }

    protected override object GetInstance(Type service, string key) =>
        Container.GetInstance(service, key) ?? throw new InvalidOperationException($"Nothing is registered for {service}.");

    protected override IEnumerable<object> GetAllInstances(Type service) => Container.GetAllInstances(service);

    protected override void BuildUp(object instance) => Container.BuildUp(instance);
}
