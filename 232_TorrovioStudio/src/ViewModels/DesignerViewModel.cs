#nullable enable

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;

using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.ViewModels;

/// <summary>
/// Designer view model.
/// </summary>
public class DesignerViewModel : BindableBase, IDesignerEvents
{
    /// <summary>
    /// Logger.
    /// </summary>
    private readonly ILogger mLogger;

    /// <summary>
    /// Service provider.
    /// </summary>
    private readonly IServiceProvider mServiceProvider;

    /// <summary>
    /// Content provider.
    /// </summary>
    private readonly IContentProvider mContentProvider;

    /// <summary>
    /// Workspace index service provider.
    /// </summary>
    private readonly IWorkspaceIndexService mWorkspaceIndexService;

    /// <summary>
    /// Designer service.
    /// </summary>
    private readonly IDesignerService mDesignerService;

    /// <summary>
    /// Message service.
    /// </summary>
    private readonly IMessageService mMessageService;

    /// <summary>
    /// Capabilities service.
    /// </summary>
    private readonly IWorkspaceAssetCapabilitiesService mAssetCapabilitiesService;

    /// <summary>
    /// Content control.
    /// </summary>
    private ContentControl? mContentControl;

    /// <summary>
    /// Loaded flag.
    /// </summary>
    private bool mLoaded;

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public DesignerViewModel()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerViewModel"/> class.
    /// </summary>
    /// <param name="logger">Logger.</param>
    /// <param name="serviceProvider">Service provider.</param>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="contentProvider">Content provider.</param>
    /// <param name="workspaceIndexService">Workspace index service.</param>
    /// <param name="designerService">Designer service.</param>
    /// <param name="messageService">Message service.</param>
    /// <param name="assetCapabilitiesService">Asset capabilities service.</param>
    public DesignerViewModel(ILogger logger, IDIProvider serviceProvider, ICommandFactory commandFactory, IContentProvider contentProvider, IWorkspaceIndexService workspaceIndexService, IDesignerService designerService, IMessageService messageService, IWorkspaceAssetCapabilitiesService assetCapabilitiesService) : base(serviceProvider)
    {
        mLogger = logger;
        mServiceProvider = serviceProvider;
        mContentProvider = contentProvider;
        mWorkspaceIndexService = workspaceIndexService;
        mDesignerService = designerService;
        mMessageService = messageService;
        mAssetCapabilitiesService = assetCapabilitiesService;

        LoadedCommand = commandFactory.CreateCommand(LoadedExecute);

        // Stays subscribed until NotifyDesignerClosing matches this designer's file; that is the
        // only place that unsubscribes.
        mDesignerService.Subscription.SubscribeEvents(this);
    }

    #region properties

    /// <summary>
    /// Gets the loaded command.
    /// </summary>
    public ICommand LoadedCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the content control.
    /// </summary>
    public ContentControl? ContentControl
    {
        get => mContentControl;
        set
        {
            mContentControl = value;
            RaisePropertyChanged(nameof(ContentControl));
        }
    }

    /// <summary>
    /// Gets the designer content provider view model.
    /// </summary>
    protected internal IContentProviderViewModel? ContentProviderViewModel
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the Id.
    /// </summary>
    protected internal string? Id
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the asset item flag.
    /// </summary>
    protected internal bool IsAssetItem
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the FileSystemAsset path.
    /// </summary>
    protected internal string? AssetItemPath
    {
        get;
        private set;
    }

    #endregion

    #region methods

    /// <summary>
    /// Notify active designer changed.
    /// </summary>
    /// <param name="oldFileName">Old file name.</param>
    /// <param name="newFileName">New file name.</param>
    public void NotifyActiveDesignerChanged(string? oldFileName, string? newFileName)
    {
    }

    /// <summary>
    /// Not implemented.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="isReadOnly">Read-only flag.</param>
    /// <param name="activate">Activate flag.</param>
    public void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate)
    {
    }

    /// <summary>
    /// Not implemented.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="isReadOnly">Read-only flag.</param>
    /// <param name="activate">Activate flag.</param>
    public void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate)
    {
    }

    /// <summary>
    /// Not implemented.
    /// </summary>
    /// <param name="fileName">File name.</param>
    public bool NotifyDesignerCanClose(string fileName) => true;

    /// <summary>
    /// Notify designer closing event.
    /// </summary>
    /// <param name="fileName">File name.</param>
    public void NotifyDesignerClosing(string fileName)
    {
        // The checks below make an instance act only on its own file.
        var fileInformation = mWorkspaceIndexService.GetFile(fileName);
        if (fileInformation is null)
        {
            mLogger.LogError<DesignerViewModel>(ShellLoggerConsts.SHELL, "Failed to retrieve design file information: " + fileName);
            return;
        }

        // Id is null until a load succeeds, so before that only a file with a null Id would match.
        if (fileInformation.Id != Id)
        {
            return;
        }

        // Asset items must also match on path, ignoring case; for other files the Id alone
        // decides.
        if (IsAssetItem && !fileInformation.Path.Equals(AssetItemPath, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Unsubscribed before disposal so no further designer events reach this instance once it
        // is torn down.
        mDesignerService.Subscription.UnsubscribeEvents(this);

        if (ContentProviderViewModel != null)
        {
            // Set to null after disposing so a repeated closing call cannot dispose it twice.
            ContentProviderViewModel.Dispose();
            ContentProviderViewModel = null;
        }

        // Clearing the identity means later closing notifications no longer match this instance.
        Id = null;
        IsAssetItem = false;
        AssetItemPath = null;
    }

    /// <summary>
    /// Not implemented.
    /// </summary>
    /// <param name="fileName">File name.</param>
    public void NotifyDesignerClosed(string fileName)
    {
    }

    /// <summary>
    /// Not implemented.
    /// </summary>
    /// <param name="fileName">File name.</param>
    public void NotifyDesignerChanged(string fileName)
    {
    }

    /// <summary>
    /// Not implemented.
    /// </summary>
    /// <param name="fileName">File name.</param>
    public void NotifyDesignerSaved(string fileName)
    {
    }

    /// <summary>
    /// Execute loaded.
    /// </summary>
    /// <param name="parameter">Parameter.</param>
    protected internal void LoadedExecute(object parameter)
    {
        // WPF can raise Loaded more than once, for example when a tab's content is re-attached;
        // only the first call does any work.
        if (mLoaded)
        {
            return;
        }

        // Set before the checks below, so a failed load is not retried on a later Loaded.
        mLoaded = true;

        // The command parameter must be the designer's file name; anything else leaves the
        // designer empty.
        if (parameter is not string fileName || string.IsNullOrEmpty(fileName))
        {
            return;
        }

        var designInformation = mWorkspaceIndexService.GetFile(fileName);
        if (designInformation is null)
        {
            mLogger.LogError<DesignerViewModel>(ShellLoggerConsts.SHELL, "Failed to retrieve design file information: " + fileName);
            return;
        }

        // Assigned before the null check, so bindings see null when no content is available.
        ContentControl = mContentProvider.GetContentControl(mServiceProvider, fileName);
        if (ContentControl is null)
        {
            mMessageService.ShowError("Failed to retrieve designer content:\r\n\r\n" + fileName);
            return;
        }

        // Identity is recorded only after content exists, so a failed load leaves Id null.
        Id = designInformation.Id;

        if (mAssetCapabilitiesService.IsAssetItem(designInformation.Path))
        {
            IsAssetItem = true;
            AssetItemPath = designInformation.Path;
        }

        // Listeners are told before ContentProviderViewModel is taken; a DataContext that is not
        // an IContentProviderViewModel leaves it null and nothing is disposed on close.
        mDesignerService.NotifyOpened(designInformation.Path, ContentControl.DataContext);
        ContentProviderViewModel = ContentControl.DataContext as IContentProviderViewModel;

        mLogger.LogInformation<DesignerViewModel>(ShellLoggerConsts.SHELL, "Loaded '" + fileName + "' designer");
    }

    #endregion
}
