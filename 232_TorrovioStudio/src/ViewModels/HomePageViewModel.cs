#nullable enable

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels;

/// <summary>
/// Home page view model.
/// </summary>
public class HomePageViewModel : BindableBase, IDisposable
{
    /// <summary>
    /// Workspace service.
    /// </summary>
    private readonly IWorkspaceService mWorkspaceService;

    /// <summary>
    /// Recent workspace service.
    /// </summary>
    private readonly IRecentWorkspaceService mRecentWorkspaceService;

    /// <summary>
    /// Message service.
    /// </summary>
    private readonly IMessageService mMessageService;

    /// <summary>
    /// Workspace creator dialog.
    /// </summary>
    private readonly IWorkspaceCreatorDialog mWorkspaceCreatorDialog;

    /// <summary>
    /// Directory service.
    /// </summary>
    private readonly IDirectoryService mDirectoryService;

    /// <summary>
    /// File service.
    /// </summary>
    private readonly IFileService mFileService;

    /// <summary>
    /// UI thread invoker.
    /// </summary>
    private readonly IUIThreadInvoker mUIThreadInvoker;

    /// <summary>
    /// Recent projects paged collection.
    /// </summary>
    private DisposableCollectionView? mRecentProjects;

    /// <summary>
    /// Initializes a new instance of the <see cref="HomePageViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public HomePageViewModel()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HomePageViewModel"/> class.
    /// </summary>
    /// <param name="serviceProvider">Service provider.</param>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="workspaceService">Workspace service.</param>
    /// <param name="recentWorkspaceService">Recent workspace service.</param>
    /// <param name="messageService">Message service.</param>
    /// <param name="workspaceCreatorDialog">Workspace creator dialog.</param>
    /// <param name="directoryService">Directory service.</param>
    /// <param name="fileService">File service.</param>
    /// <param name="uiThreadInvoker">UI thread invoker.</param>
    public HomePageViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IWorkspaceService workspaceService, IRecentWorkspaceService recentWorkspaceService, IMessageService messageService, IWorkspaceCreatorDialog workspaceCreatorDialog, IDirectoryService directoryService, IFileService fileService, IUIThreadInvoker uiThreadInvoker) : base(serviceProvider)
    {
        mWorkspaceService = workspaceService;
        mRecentWorkspaceService = recentWorkspaceService;
        mMessageService = messageService;
        mWorkspaceCreatorDialog = workspaceCreatorDialog;
        mDirectoryService = directoryService;
        mFileService = fileService;
        mUIThreadInvoker = uiThreadInvoker;

        // Initialized before Model.Items is read, since the collection view below wraps that item
        // list.
        mRecentWorkspaceService.Initialize();

        // The view wraps the service's items and is disposed in Dispose; RecentProjects returns
        // null afterwards.
        mRecentProjects = new DisposableCollectionView(mRecentWorkspaceService.Model.Items);

        OpenWorkspaceCommand = commandFactory.CreateCommand(OpenWorkspaceExecute, OpenWorkspaceCanExecute);
        OpenRecentWorkspaceCommand = commandFactory.CreateCommand(OpenRecentWorkspaceExecute);
        CreateNewCommand = commandFactory.CreateCommand(CreateNewExecute);
        QuickStartCommand = commandFactory.CreateCommand(QuickStartExecute);
        DragOverCommand = commandFactory.CreateCommand(DragOverExecute);
        DragDropCommand = commandFactory.CreateCommand(DragDropExecute);
    }

    #region properties

    /// <summary>
    /// Gets the recent projects.
    /// </summary>
    public ICollectionView? RecentProjects => mRecentProjects;

    /// <summary>
    /// Gets the open workspace command.
    /// </summary>
    public ICommand OpenWorkspaceCommand { get; }

    /// <summary>
    /// Gets the open recent workspace command.
    /// </summary>
    public ICommand OpenRecentWorkspaceCommand { get; }

    /// <summary>
    /// Gets the create new command.
    /// </summary>
    public ICommand CreateNewCommand { get; }

    /// <summary>
    /// Gets the quick start command.
    /// </summary>
    public ICommand QuickStartCommand { get; }

    /// <summary>
    /// Gets the drag over command.
    /// </summary>
    public ICommand DragOverCommand { get; }

    /// <summary>
    /// Gets the drag drop command.
    /// </summary>
    public ICommand DragDropCommand { get; }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Disposes the instance.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing after the first, since the field is nulled.
        if (mRecentProjects != null)
        {
            mRecentProjects.Dispose();
            mRecentProjects = null;
        }
    }

    #endregion

    #region methods

    /// <summary>
    /// Determines whether a workspace can be opened.
    /// </summary>
    /// <param name="parameter">Parameter (unused).</param>
    protected internal bool OpenWorkspaceCanExecute(object parameter) => mWorkspaceService.CanOpen();

    /// <summary>
    /// Execute open workspace.
    /// </summary>
    /// <param name="parameter">Parameter.</param>
    protected internal void OpenWorkspaceExecute(object parameter) => mWorkspaceService.Open();

    /// <summary>
    /// Execute open recent workspace.
    /// </summary>
    /// <param name="parameter">Parameter (file name).</param>
    protected internal void OpenRecentWorkspaceExecute(object parameter)
    {
        // A non-string parameter gives null, which is passed on to CanOpen; the message then shows
        // an empty name.
        var fileName = parameter as string;
        if (!mWorkspaceService.CanOpen(fileName))
        {
            mMessageService.ShowError("Project '" + fileName + "' cannot be opened.");
            return;
        }

        mWorkspaceService.Open(fileName);
    }

    /// <summary>
    /// Execute create new.
    /// </summary>
    /// <param name="parameter">Parameter.</param>
    protected internal void CreateNewExecute(object parameter) => mWorkspaceCreatorDialog.CreateDefaultWorkspace();

    /// <summary>
    /// Execute quick start.
    /// </summary>
    /// <param name="parameter">Parameter.</param>
    protected internal void QuickStartExecute(object parameter) => mWorkspaceCreatorDialog.CreateWizardWorkspace();

    /// <summary>
    /// Gets the workspace file if able from the drag data.
    /// </summary>
    /// <param name="data">Data.</param>
    protected internal string? GetWorkspaceFile(IDataObject data)
    {
        // Only file drops are considered; text or other formats are rejected.
        if (!data.GetDataPresent(DataFormats.FileDrop))
        {
            return null;
        }

        // Exactly one dropped item is accepted; several files or folders at once are refused.
        if (data.GetData(DataFormats.FileDrop) is not string[] dataValue || dataValue.Length != 1 || string.IsNullOrEmpty(dataValue[0]))
        {
            return null;
        }

        string itemPath = dataValue[0];
        // A folder is accepted when it holds a project file named after it: "C:\Work\Cell" looks
        // for "C:\Work\Cell\Cell.torrovioProject".
        if (mDirectoryService.DirectoryExists(itemPath))
        {
            var filePath = Path.Combine(itemPath, Path.GetFileName(itemPath) + ".torrovioProject");
            return mFileService.FileExists(filePath)
                ? filePath
                : null;
        }

        // A dropped file is accepted by extension alone, ignoring case; its existence is not
        // checked here.
        return !Path.GetExtension(itemPath).Equals(".torrovioProject", StringComparison.OrdinalIgnoreCase)
            ? null
            : itemPath;
    }

    /// <summary>
    /// Drag over.
    /// </summary>
    /// <param name="parameter">Event arguments.</param>
    protected internal void DragOverExecute(object parameter)
    {
        if (parameter is not DragEventArgs dragEventArgs)
        {
            // The binding must pass the raw DragEventArgs; any other parameter throws.
            throw new ArgumentException($"{nameof(parameter)} must be of {typeof(DragEventArgs)} type.");
        }

        // Runs repeatedly while dragging; None shows the no-drop cursor, and Handled stops the
        // routed event from travelling further.
        if (string.IsNullOrEmpty(GetWorkspaceFile(dragEventArgs.Data)))
        {
            dragEventArgs.Effects = DragDropEffects.None;
            dragEventArgs.Handled = true;

            return;
        }

        // Copy signals the drop will be accepted without moving the dragged item.
        dragEventArgs.Effects = DragDropEffects.Copy;
    }

    /// <summary>
    /// Drag drop.
    /// </summary>
    /// <param name="parameter">Event arguments.</param>
    protected internal void DragDropExecute(object parameter)
    {
        if (parameter is not DragEventArgs dragEventArgs)
        {
            throw new ArgumentException($"{nameof(parameter)} must be of {typeof(DragEventArgs)} type.");
        }

        // The file is resolved again from the drop data; it is null when the dropped item is
        // unsupported and is passed on as is.
        var workspaceFile = GetWorkspaceFile(dragEventArgs.Data);
        // Opening is handed to the UI thread invoker rather than run directly inside the drop
        // handler.
        mUIThreadInvoker.ScheduleInvoke(() => mWorkspaceService.Open(workspaceFile));
    }

    #endregion
}
