/*
 * Keeps RASL files in step with automation designers once Initialize hooks four events. When an
 * automation in RASL format is initialized, its .rasl syntax is loaded and replayed into the
 * designer through a creation session. When one is saved, it is serialized back to its path
 * through the component's DI container. Renaming or removing an automation designer file moves or
 * deletes the .rasl file beside it. Non-automation files, non-RASL formats, unparsable text and
 * unknown components are skipped silently.
 */
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Shared;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.IO;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// Object responsible for managing designer file instances when they are created, deleted, or saved.
/// </summary>
[ServiceAttribute(typeof(Torrovio.Design.Services.IAutomationDesignerMonitor), ServiceType.FactoryProxied, SupportedContainers.Studio | SupportedContainers.Designer)]
public class AutomationDesignerMonitor : Torrovio.Design.Services.IAutomationDesignerMonitor, IStartupInitialization
{
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IAutomationSyntaxLoader mAutomationSyntaxLoader;
    private readonly IAutomationCreationSessionFactory mAutomationCreationSessionFactory;
    private readonly Torrovio.Design.Services.IAutomationCapabilitiesService mAutomationCapabilitiesService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IAutomationCodeSerializer mAutomationCodeSerializer;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileService mFileService;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationDesignerMonitor"/> class with the specified parameters.
    /// </summary>
    /// <param name="designerIndexService">Object that manages the designer index.</param>
    /// <param name="automationSyntaxLoader">Object that will load a <see cref="Syntax.AutomationSyntax"/> from a file.</param>
    /// <param name="automationCreationSessionFactory">Object used to create instances of <see cref="IAutomationCreationSession"/>.</param>
    /// <param name="automationCapabilitiesService">Object used to determine RASL automation capabilities.</param>
    /// <param name="componentDictionaryService">Object used to retrieve components form the automation's dictionary.</param>
    /// <param name="automationCodeSerializer">Object used to serialize an automation to rasl.</param>
    /// <param name="workspaceIndexService">Object managing the workspace index.</param>
    /// <param name="fileService">Object used to interact with the file system.</param>
    public AutomationDesignerMonitor(IDesignerIndexService designerIndexService, IAutomationSyntaxLoader automationSyntaxLoader, IAutomationCreationSessionFactory automationCreationSessionFactory, Torrovio.Design.Services.IAutomationCapabilitiesService automationCapabilitiesService, IComponentDictionaryService componentDictionaryService, IAutomationCodeSerializer automationCodeSerializer, IWorkspaceIndexService workspaceIndexService, IFileService fileService)
    {
        mDesignerIndexService = designerIndexService;
        mAutomationSyntaxLoader = automationSyntaxLoader;
        mAutomationCreationSessionFactory = automationCreationSessionFactory;
        mAutomationCapabilitiesService = automationCapabilitiesService;
        mComponentDictionaryService = componentDictionaryService;
        mAutomationCodeSerializer = automationCodeSerializer;
        mWorkspaceIndexService = workspaceIndexService;
        mFileService = fileService;
    }

    /// <inheritdoc />
    public void Initialize()
    {
        mDesignerIndexService.DesignerInitialized += DesignerIndexService_DesignerInitialized;
        mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
        mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
        mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
    }

    /// <summary>
    /// Rebuilds the designer contents from RASL when a designer opens. Loading uses throwOnError
    /// false, so a missing .rasl file or a parse failure yields null. In that case the designer is
    /// left as it is instead of the event failing.
    /// </summary>
    private void DesignerIndexService_DesignerInitialized(object sender, DesignerInitializedFileInformationEventArgs e)
    {
        if (e.FileInfo == null || e.FileInfo.Type != Core.Shared.DesignerType.Automation)
        {
            return;
        }

        if (!mAutomationCapabilitiesService.IsRaslAutomationFormat(e.FileInfo.Path))
        {
            // This monitor does not do anything with raltarix format
            return;
        }

        Syntax.AutomationSyntax syntax = mAutomationSyntaxLoader.LoadSyntax(e.FileInfo.Path, throwOnError: false);
        if (syntax == null)
        {
            // The file content is not valid, couldn't be parsed
            return;
        }

        // The designer is resolved from the event's container, so the session fills the designer
        // that belongs to the file raising the event.
        IAutomationDesigner automationDesigner = e.Container.GetInstance<IAutomationDesigner>();
        IAutomationCreationSession session = mAutomationCreationSessionFactory.Create(syntax, automationDesigner);
        // The session runs at once. Unlike the queued path in AutomationCreationSessionQueue,
        // nothing waits here for a globals designer.
        session.Create();
    }

    /// <summary>
    /// Writes a saved designer back out as RASL. Only components found in the component dictionary
    /// are serialized. The serializer receives the IDIContainer taken from the component's site,
    /// which is requested with throwOnError true.
    /// </summary>
    private void DesignerIndexService_DesignerSaved(object sender, DesignerSavedFileInformationEventArgs e)
    {
        if (e.FileInfo == null || e.FileInfo.Type != Core.Shared.DesignerType.Automation)
        {
            return;
        }

        if (!mAutomationCapabilitiesService.IsRaslAutomationFormat(e.FileInfo.Path))
        {
            // This monitor does not do anything with raltarix format
            return;
        }

        if (!mComponentDictionaryService.TryGet(new ComponentIdentity(e.FileInfo.Id), out IDesignComponent designComponent))
        {
            return;
        }

        mAutomationCodeSerializer.Serialize(((System.ComponentModel.IComponent)designComponent).Site.GetService<IDIContainer>(throwOnError: true), e.FileInfo.Path);
    }

    /// <summary>
    /// Moves the companion .rasl file when an automation file is renamed. Both the old and new
    /// paths have their extension swapped to .rasl, so Main.dat renamed to Flow.dat moves Main.rasl
    /// to Flow.rasl. Nothing happens if no .rasl exists at the old path, and an existing file at
    /// the destination is overwritten.
    /// </summary>
    private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
    {
        if (e.FileInfo == null || e.FileInfo.Type != Core.Shared.DesignerType.Automation)
        {
            return;
        }

        string raslPath = Path.ChangeExtension(e.OldPath, ".rasl");
        string newRaslPath = Path.ChangeExtension(e.NewPath, ".rasl");
        if (!mFileService.FileExists(raslPath))
        {
            return;
        }

        mFileService.MoveFile(raslPath, newRaslPath, overwriteDestination: true, out _);
    }

    /// <summary>
    /// Deletes the companion .rasl file of a removed automation file, checking first that it
    /// exists.
    /// </summary>
    private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
    {
        if (e.FileInfo == null || e.FileInfo.Type != Core.Shared.DesignerType.Automation)
        {
            return;
        }

        string raslPath = Path.ChangeExtension(e.FileInfo.Path, ".rasl");
        if (!mFileService.FileExists(raslPath))
        {
            return;
        }

        mFileService.DeleteFile(raslPath);
    }
}
