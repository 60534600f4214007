using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FirmwareUpdate.Models;
using CyreTo.Tooling;
using CyreTo.Tooling.Services;
using JSUIComponents;

namespace FirmwareUpdate.ViewModels;

/// <summary>
/// Main window view model.
/// </summary>
public class ShellViewModel : Screen, IHandle<ProgressUpdate>
{
    private readonly AppLoggerService logger;
    /// <summary>
    /// Null means nothing is selected. The Can... and PanelEnabled properties test only for null,
    /// not for an empty list.
    /// </summary>
    private List<JSDeviceInfo> selectedResponses;

    #region Publics and accessors
    /// <summary>
    /// Collection of JS-50s responding to the Discovery message.
    /// </summary>
    public IObservableCollection<JSDeviceInfo> Responses { get; set; }
    = new BindableCollection<JSDeviceInfo>();

    /// <summary>
    /// The JS-50s responding to the Discovery message that are selected.
    /// </summary>
    public List<JSDeviceInfo> SelectedResponses
    {
        get => this.selectedResponses;
        set
        {
            this.selectedResponses = value;

            // A null value leaves Details holding the previous selection.
            if (this.selectedResponses != null)
            {
                Details.SelectedDevices = value;
                // The first selected device becomes the single selection; none for an empty list.
                Details.SingleSelection = value.FirstOrDefault();
            }
            
            // CanUpdate and PanelEnabled are derived from SelectedResponses, so their bindings must
            // be refreshed with it.
            this.NotifyOfPropertyChange(() => SelectedResponses);
            this.NotifyOfPropertyChange(() => CanUpdate);
            this.NotifyOfPropertyChange(() => PanelEnabled);
        }
    }

    /// <summary>
    /// Is there a long-running process active?
    /// </summary>
    bool isBusy;
    public bool IsBusy
    {
        get => this.isBusy;
        set
        {
            this.isBusy = value;
            this.NotifyOfPropertyChange(() => IsBusy);
        }
    }

    long numDone;
    public long NumDone
    {
        get => this.numDone;
        set
        {
            this.numDone = value;
            this.NotifyOfPropertyChange(() => NumDone);
        }

    }
    
    long toBeDone;
    public long ToBeDone
    {
        get => this.toBeDone;
        set
        {
            this.toBeDone = value;
            this.NotifyOfPropertyChange(() => ToBeDone);
        }
    }
    
    string busyMessage;
    public string BusyMessage
    {
        get => this.busyMessage;
        set
        {
            this.busyMessage = value;
            this.NotifyOfPropertyChange(() => BusyMessage);
        }
    }

    public UpdaterViewModel Details { get; }

    /// <summary>
    /// Caliburn uses the Can prefix as the guard for the matching action.
    /// </summary>
    public bool CanUpdate
    {
        get => this.SelectedResponses != null;
    }

    bool indeterminateLength;
    public bool IndeterminateLength
    {
        get => this.indeterminateLength;
        set
        {
            this.indeterminateLength = value;
            this.NotifyOfPropertyChange(() => IndeterminateLength);
        }
    }

    /// <summary>
    /// Left panel enablement.
    /// </summary>
    public bool PanelEnabled
    {
        get => this.SelectedResponses != null;
    }

    /// <summary>
    /// Window title string.
    /// </summary>
    public static string TitleString
    {
        get => $"JS-50 FirmwareUpdate - v{AssemblyVersionHelper.Version}";
    }

    /// <summary>
    /// Toolbar view model.
    /// </summary>
    public JsToolBarViewModel ToolBar { get; }

    public bool CanBootIntoRecoveryMode
    {
        get => this.SelectedResponses != null;
    }
    #endregion

    /// <summary>
    /// Initializes a new instance of the ShellViewModel class.
    /// </summary>
    /// <param name="loggerService">Logger instance.</param>
    public ShellViewModel(
        AppLoggerService loggerService,
        UpdaterViewModel details,
        JsToolBarViewModel toolBar,
        IEventAggregator eventAggregator)
    {
        this.logger = loggerService;
        this.Details = details;
        this.ToolBar = toolBar;
        
        // HandleAsync runs on the UI thread, so progress setters can raise change notifications
        // for bound controls directly.
        eventAggregator.SubscribeOnUIThread(this);

        logger.LogInfo($"{TitleString} launched.");
    }

    /// <summary>
    /// MainWindow only exists once the view has loaded, so the close handler is attached here
    /// rather than in the constructor.
    /// </summary>
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        
        // Program close handler.
        Application.Current.MainWindow.Closed += OnClose;
        
        // Unexpected runtime exceptions
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
    }

    /// <summary>
    /// Program close callback.
    /// </summary>
    private void OnClose(object sender, EventArgs e)
    {
        // Log last words.
        logger.LogInfo($"{TitleString} closed.");
    }

    /// <summary>
    /// Unhandled exception event handler.
    /// </summary>
    private void OnUnhandledException(
        object sender,
        UnhandledExceptionEventArgs e)
    {
        // sender is the AppDomain instance.
        // e.ExceptionObject is the exception thrown.
        if (e.ExceptionObject is Exception ex)
        {
            // The message and stack trace are shown to the user as well as logged.
            var exceptionDetails = ex.Message + ":\n" + ex.StackTrace;
            logger.LogException(ex, "Unhandled exception occurred.");
            // Only Exception objects are reported; any other thrown object is ignored.
            _ = MessageBox.Show(
                exceptionDetails,
                "Unhandled Exception");
        }
    }

    public void CancelClicked()
    {
        Details.Cancel();
    }

    /// <summary>
    /// Handles progress updates published on the event aggregator.
    /// </summary>
    /// <param name="message">Progress update message.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    public Task HandleAsync(
        ProgressUpdate message,
        CancellationToken cancellationToken)
    {
        // A null message leaves the progress state unchanged.
        if (message is not null)
        {
            this.IsBusy = message.Busy;
            this.NumDone = message.Current;
            this.ToBeDone = message.Goal;
            this.BusyMessage = message.Message;
            // Every update carries a Goal, so the progress bar is always switched to a determinate
            // length.
            this.IndeterminateLength = false;
        }
        
        return Task.CompletedTask;
    }
}
