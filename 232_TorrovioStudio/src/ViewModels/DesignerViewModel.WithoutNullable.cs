using System;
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

namespace Torrovio.Studio.ViewModels
{
  /// <summary>
  /// Hosts the editor content for one opened file and releases it when the designer service reports
  /// that file closing.
  /// </summary>
  public class DesignerViewModel : BindableBase, IDesignerEvents
  {
    private readonly ILogger mLogger;
    private readonly IServiceProvider mServiceProvider;
    private readonly IContentProvider mContentProvider;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IDesignerService mDesignerService;
    private readonly IMessageService mMessageService;
    private readonly IWorkspaceAssetCapabilitiesService mAssetCapabilitiesService;

    private ContentControl mContentControl;
    private bool mLoaded;

    /// <summary>Initializes a new instance of the <see cref="DesignerViewModel"/> class.</summary>
    [ExcludeFromCodeCoverage]
    public DesignerViewModel()
      : base()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="DesignerViewModel"/> class.</summary>
    /// <param name="logger">The logger.</param>
    /// <param name="serviceProvider">Service provider.</param>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="contentProvider">Content provider.</param>
    /// <param name="workspaceIndexService">Workspace index service.</param>
    /// <param name="designerService">Designer service.</param>
    /// <param name="messageService">Message service.</param>
    /// <param name="assetCapabilitiesService">Asset capabilities service.</param>
    /// <exception cref="ArgumentNullException"><paramref name="logger"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="commandFactory"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="contentProvider"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="workspaceIndexService"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="designerService"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="messageService"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="assetCapabilitiesService"/> is <see langword="null"/>.</exception>
    public DesignerViewModel(ILogger logger, IDIProvider serviceProvider, ICommandFactory commandFactory, IContentProvider contentProvider, IWorkspaceIndexService workspaceIndexService, IDesignerService designerService, IMessageService messageService, IWorkspaceAssetCapabilitiesService assetCapabilitiesService)
        : base(serviceProvider)
    {
      mLogger = logger;
      mServiceProvider = serviceProvider;
      mContentProvider = contentProvider;
      mWorkspaceIndexService = workspaceIndexService;
      mDesignerService = designerService;
      mMessageService = messageService;
      mAssetCapabilitiesService = assetCapabilitiesService;

      LoadedCommand = commandFactory.CreateCommand(LoadedExecute);

      // The constructor subscribes so it gets closing notices; the subscription is removed only
      // when its own file closes.
      mDesignerService.Subscription.SubscribeEvents(this);
    }

    /// <summary>Gets or sets the loaded command.</summary>
    /// <value>The loaded command.</value>
    public ICommand LoadedCommand { get; private set; }

    /// <summary>Gets or sets the content control of the designer.</summary>
    /// <value>The content control of the designer.</value>
    public ContentControl ContentControl
    {
      get => mContentControl;
      set
      {
        mContentControl = value;
        this.RaisePropertyChanged(nameof(ContentControl));
      }
    }

    /// <summary>Gets the content provider view model.</summary>
    /// <value>The content provider view model.</value>
    protected internal IContentProviderViewModel ContentProviderViewModel { get; private set; }

    /// <summary>Gets the ID of this designer's file.</summary>
    /// <value>The ID of this designer's file.</value>
    protected internal string Id { get; private set; }

    /// <summary>Gets a value indicating whether this designer is for an asset item.</summary>
    /// <value>A value indicating whether this designer is for an asset item.</value>
    protected internal bool IsAssetItem { get; private set; }

    /// <summary>Gets the file path of this designer's asset item, if any.</summary>
    /// <value>The file path of this designer's asset item, if any.</value>
    protected internal string AssetItemPath { get; private set; }

    /// <summary>
    /// Switching the active designer needs no action here.
    /// </summary>
    public void NotifyActiveDesignerChanged(string oldFileName, string newFileName)
    {
    }

    /// <inheritdoc/>
    public void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public bool NotifyDesignerCanClose(string fileName)
    {
      return true;
    }

    /// <inheritdoc/>
    public void NotifyDesignerClosing(string fileName)
    {
      // Every open designer gets every closing notice, so each instance must tell whether the
      // notice is meant for its own file.
      var file = mWorkspaceIndexService.GetFile(fileName);
      if (file == null)
      {
        mLogger.LogError<DesignerViewModel>(ShellLoggerConsts.SHELL, "Failed to retrieve design file information: " + fileName);
        return;
      }

      // Id stays null until a load succeeds, so an instance that never loaded content matches no
      // file with an ID.
      if (file.Id != Id)
      {
        return;
      }

      if (IsAssetItem && !file.Path.Equals(AssetItemPath, StringComparison.OrdinalIgnoreCase))
      {
        // user might change the asset item for excel addon content item - in this case, both content items have the same ID, but we close only the one for the selected asset item
        // otherwise, if excel addon in not associated with an asset item, we can safely compare only by file ID - avoiding client remote file system checks
        return;
      }

      // Unsubscribing before disposal means no further notices reach an instance whose content is
      // gone.
      mDesignerService.Subscription.UnsubscribeEvents(this);

      // State is reset so a later closing notice with the same ID does not match again.
      ContentProviderViewModel?.Dispose();
      ContentProviderViewModel = null;
      Id = null;
      IsAssetItem = false;
      AssetItemPath = null;
    }

    /// <inheritdoc/>
    public void NotifyDesignerClosed(string fileName)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public void NotifyDesignerChanged(string fileName)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public void NotifyDesignerSaved(string fileName)
    {
      // not used by this viewmodel
    }

    /// <summary>Executes the loaded command.</summary>
    /// <param name="parameter">The command parameter.</param>
    protected internal void LoadedExecute(object parameter)
    {
      // Loaded can fire more than once, for example when a view is re-attached; only the first
      // call loads content. The flag is set before the checks, so a failed load is not retried.
      if (mLoaded)
      {
        return;
      }

      mLoaded = true;

      if (!(parameter is string filePath) || string.IsNullOrEmpty(filePath))
      {
        return;
      }

      var file = mWorkspaceIndexService.GetFile(filePath);
      if (file == null)
      {
        mLogger.LogError<DesignerViewModel>(ShellLoggerConsts.SHELL, "Failed to retrieve design file information: " + filePath);
        return;
      }

      // The file must be in the index before content is requested; a missing content control is
      // shown to the user, not just logged.
      ContentControl = mContentProvider.GetContentControl(mServiceProvider, filePath);
      if (ContentControl == null)
      {
        mMessageService.ShowError("Failed to retrieve designer content:\r\n\r\n" + filePath);
        return;
      }

      // Id and the asset fields are set only after content exists, so closing matches only
      // designers that really loaded.
      Id = file.Id;
      if (mAssetCapabilitiesService.IsAssetItem(file.Path))
      {
        IsAssetItem = true;
        AssetItemPath = file.Path;
      }

      // The service is notified with the content's DataContext before it is stored as the
      // disposable provider view model.
      mDesignerService.NotifyOpened(file.Path, ContentControl.DataContext);
      ContentProviderViewModel = ContentControl.DataContext as IContentProviderViewModel;

      mLogger.LogInformation<DesignerViewModel>(ShellLoggerConsts.SHELL, "Loaded '" + filePath + "' designer");
    }
  }
}
