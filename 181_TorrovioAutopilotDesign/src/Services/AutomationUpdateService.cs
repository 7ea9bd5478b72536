/*
 * Rewrites an automation's blocks from RASL text. The public entry points either ask the RASL
 * generator for new text or take supplied text. For generated text they first read the
 * automation's current RASL and collect its automation-kind dependencies. Every path that applies
 * RASL goes through ApplyNewRasl, which runs ApplyNewRaslProc through the UI thread invoker. That
 * procedure parses the text, adds workspace dependencies named by include statements, clears the
 * existing blocks and rebuilds them. It can then save, raise Updated and rename the file. Failures
 * are caught there and reported through IsValidRasl, the log and a message, not rethrown.
 */
namespace Torrovio.Autopilot.Design.Services;

using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.Services;
using global::RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Parser.Services;
using Torrovio.Studio.Exports;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;

using IAutomator = global::RaltaRix.Automation.IAutomator;
using Path = System.IO.Path;
using ParameterInfo = global::RaltaRix.DynamicMembers.DynamicParameterInfo;
using RASL.Syntax;

/// <summary>
/// Registered as a singleton, so handlers attached to Updated stay attached for as long as the
/// container keeps this instance.
/// </summary>
[Service(typeof(IAutomationUpdateService), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
public class AutomationUpdateService : IAutomationUpdateService
{
    /// <summary>
    /// Raised after the blocks have been rebuilt and the optional save, and before the optional
    /// rename; the file information is null when the call came through ApplyRaslToAutomator.
    /// </summary>
    public event AutomationUpdateFileInformationEventHandler Updated;

    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IAutomationCreationSessionFactory mCreationSessionFactory;
    private readonly IRaslGenerator mRaslGenerator;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly IParser mParser;
    private readonly ICapabilitiesService mCapabilitiesService;
    private readonly IRaslAutomationHelperService mRaslAutomationHelperService;
    private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
    private readonly IMessageService mMessageService;

    private readonly ILogger mLogger;

    public AutomationUpdateService(IDesignerIndexService designerIndexService,
        IAutomationCreationSessionFactory creationSessionFactory,
        IRaslGenerator raslGenerator,
        IWorkspaceIndexService workspaceIndexService,
        IComponentInfoService componentInfoService,
        IUIThreadInvoker uiThreadInvoker,
        IParser parser,
        ICapabilitiesService capabilitiesService,
        IRaslAutomationHelperService raslAutomationHelperService,
        IDesignComponentDependenciesService designComponentDependenciesService,
        IMessageService messageService,
        ILogger logger)
    {
        this.mDesignerIndexService = designerIndexService;
        this.mCreationSessionFactory = creationSessionFactory;
        this.mRaslGenerator = raslGenerator;
        this.mWorkspaceIndexService = workspaceIndexService;
        this.mComponentInfoService = componentInfoService;
        this.mUIThreadInvoker = uiThreadInvoker;
        this.mParser = parser;
        this.mCapabilitiesService = capabilitiesService;
        this.mRaslAutomationHelperService = raslAutomationHelperService;
        this.mDesignComponentDependenciesService = designComponentDependenciesService;
        this.mMessageService = messageService;
        this.mLogger = logger;
    }

    /// <summary>
    /// Requires a non-empty identity, a non-null automator, and text in at least one of
    /// newDescription or newDetails. The generated response is returned whether or not applying it
    /// succeeded; the outcome is recorded in its IsValidRasl flag.
    /// </summary>
    public UpdateRaslResponse UpdateAutomation(ComponentIdentity automationId,
        IAutomator automator,
        string oldDescription,
        string newDescription,
        string newDetails)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (automator == null)
        {
            throw new ArgumentNullException(nameof(automator));
        }

        if (string.IsNullOrWhiteSpace(newDescription) && string.IsNullOrWhiteSpace(newDetails))
        {
            throw new ApplicationException("Description or details must contain text.");
        }

        // The designer is opened only if it is not already open, and before the current RASL is
        // read.
        if (!this.mDesignerIndexService.IsDesignerOpen(automationId.ToString()))
        {
            this.mDesignerIndexService.OpenDesigner(automationId.ToString());
        }

        // The automator returned by GetRasl is discarded; the blocks rebuilt are those of the
        // automator passed in by the caller.
        var userRasl = this.mRaslAutomationHelperService.GetRasl(
            automationId, out _, out var fileInformation);

        var designComponent = this.mComponentInfoService.GetDesignComponent(automationId);
        // Only dependencies that are themselves automations reach the generator; a dependency of
        // any other kind is filtered out.
        var dependencies = mDesignComponentDependenciesService.GetDependencies(designComponent)
            .Select(c => new ComponentIdentity(c))
            .Where(c => this.mComponentInfoService.IsDesignComponentKind(c, DesignComponentKind.Automation))
            .ToArray();

        var raslResponse = this.mRaslGenerator.UpdateRasl(
            dependencies, userRasl, oldDescription, newDescription, newDetails);

        // No new name is given and both save and rename are off, so the rebuilt automation keeps
        // its name and stays unsaved.
        this.ApplyNewRasl(raslResponse, null, automator, fileInformation,
            new AutomationUpdate(AutomationUpdateType.Updated)
            {
                SaveAutomation = false,
                RenameAutomation = false
            });

        return raslResponse;
    }

    /// <summary>
    /// Takes finished RASL rather than generating it. The designer is opened without checking
    /// whether it is already open, and the automator is the designer's Data.
    /// </summary>
    public void AddAutomation(ComponentIdentity automationId, string rasl)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (string.IsNullOrEmpty(rasl))
        {
            throw new ArgumentNullException(nameof(rasl));
        }

        this.mDesignerIndexService.OpenDesigner(automationId.ToString());
        var designer = this.mDesignerIndexService.GetDesigner(automationId.ToString());
        var automator = (IAutomator)designer.Data;

        // The response is built locally because no generator is involved; it carries the
        // automator's current name.
        var raslResponse = new UpdateRaslResponse
        {
            AutomationName = automator.Name,
            Rasl = rasl
        };

        // Unlike the other entry points this one saves the designer after the blocks are created.
        // The name passed in is ignored because RenameAutomation is false.
        ApplyNewRasl(raslResponse, automator.Name, automator,
            this.mWorkspaceIndexService.GetFileById(automationId.ToString()),
            new AutomationUpdate(AutomationUpdateType.Added)
            {
                SaveAutomation = true,
                RenameAutomation = false
            });
    }

    /// <summary>
    /// Replaces the current automation with a new RASL content from an existing response.
    /// </summary>
    /// <param name="automationId">The automation identity.</param>
    /// <param name="raslResponse">The existing response containing the new RASL content.</param>
    public void ReplaceAutomation(ComponentIdentity automationId,
        UpdateRaslResponse raslResponse)
    {
        // Applies a response produced earlier, for example one returned by
        // UpdateAutomationFromContext.
        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (raslResponse == null)
        {
            throw new ArgumentNullException(nameof(raslResponse));
        }

        // No designer is opened here, unlike UpdateAutomation and AddAutomation; the designer for
        // the identity is fetched directly.
        var designer = this.mDesignerIndexService.GetDesigner(automationId.ToString());
        var automator = (IAutomator)designer.Data;

        ApplyNewRasl(raslResponse, automator.Name, automator,
            this.mWorkspaceIndexService.GetFileById(automationId.ToString()),
            new AutomationUpdate(AutomationUpdateType.Replaced)
            {
                SaveAutomation = false,
                RenameAutomation = false
            });
    }

    /// <summary>
    /// Only generates new RASL from the user's selection and request; nothing is applied to the
    /// automation. The caller gets the response and can apply it later, for example through
    /// ReplaceAutomation.
    /// </summary>
    public UpdateAutomationResponse UpdateAutomationFromContext(ComponentIdentity automationId,
        IEnumerable<int> selectedBlockPartIds,
        string userRequest,
        CancellationToken cancellationToken)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (selectedBlockPartIds == null)
        {
            throw new ArgumentNullException(nameof(selectedBlockPartIds));
        }

        if (string.IsNullOrWhiteSpace(userRequest))
        {
            throw new ApplicationException("User request must contain text.");
        }

        if (!this.mDesignerIndexService.IsDesignerOpen(automationId.ToString()))
        {
            this.mDesignerIndexService.OpenDesigner(automationId.ToString());
        }

        // selectedLines holds zero-based line indices into the returned RASL text.
        var userRasl = this.mRaslAutomationHelperService.GetRasl(
            automationId, selectedBlockPartIds, out var selectedLines);

        // Stays empty when nothing maps to a line, so the generator then receives an empty
        // selection string.
        var userSelectionRasl = string.Empty;
        if (selectedLines.Count > 0)
        {
            var raslLines = userRasl.Split(["\r\n", "\n"], StringSplitOptions.None);
            userSelectionRasl = string.Join(Environment.NewLine,
                selectedLines.Where(i => i < raslLines.Length).Select(i => raslLines[i]));
        }

        var designComponent = this.mComponentInfoService.GetDesignComponent(automationId);
        var dependencies = mDesignComponentDependenciesService.GetDependencies(designComponent)
            .Select(c => new ComponentIdentity(c))
            .Where(c => this.mComponentInfoService.IsDesignComponentKind(c, DesignComponentKind.Automation))
            .ToArray();

        // The cancellation token is used only by the generator call; the earlier designer and RASL
        // steps do not observe it.
        var raslResponse = this.mRaslGenerator.UpdateRaslFromContext(
            dependencies, userRasl, userSelectionRasl, userRequest, cancellationToken);

        return raslResponse;
    }

    /// <summary>
    /// Applies a response to an automator without workspace file information, so Updated reports a
    /// null file. No save and no rename are performed.
    /// </summary>
    public void ApplyRaslToAutomator(UpdateRaslResponse response, IAutomator automator)
    {
        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }

        if (automator == null)
        {
            throw new ArgumentNullException(nameof(automator));
        }

        this.ApplyNewRasl(response, null, automator, null,
            new AutomationUpdate(AutomationUpdateType.Updated)
            {
                SaveAutomation = false,
                RenameAutomation = false
            });
    }

    /// <summary>
    /// Merges the second automation's RASL into the first automation and renames the first
    /// automation's file to newName.
    /// </summary>
    public void CombineAutomations(ComponentIdentity firstAutomationId, ComponentIdentity secondAutomationId,
        string newName)
    {
        if (ComponentIdentity.IsNullOrEmpty(firstAutomationId))
        {
            throw new ArgumentNullException(nameof(firstAutomationId));
        }

        if (ComponentIdentity.IsNullOrEmpty(secondAutomationId))
        {
            throw new ArgumentNullException(nameof(secondAutomationId));
        }

        if (string.IsNullOrEmpty(newName))
        {
            throw new ArgumentNullException(nameof(newName));
        }

        this.mDesignerIndexService.OpenDesigner(firstAutomationId.ToString(), false);
        this.mDesignerIndexService.OpenDesigner(secondAutomationId.ToString(), false);

        // Only the first automator is kept, because the combined blocks are rebuilt into it; the
        // second automation supplies only its RASL and its file path.
        var firstRasl = this.mRaslAutomationHelperService.GetRasl(
            firstAutomationId, out var firstAutomator, out var firstFileInfo);
        var secondRasl = this.mRaslAutomationHelperService.GetRasl(
            secondAutomationId, out _, out var secondFileInfo);

        var raslResponse = this.mRaslGenerator.CombineRasl(firstRasl, secondRasl);

        // Rename is on here. ApplyNewRaslProc uses firstFileInfo's path to build the new file name
        // in the same folder.
        this.ApplyNewRasl(raslResponse, newName, firstAutomator, firstFileInfo,
            new AutomationUpdate(AutomationUpdateType.Combined)
            {
                SaveAutomation = false,
                RenameAutomation = true
            });

        // The second automation's file is removed only when applying the combined RASL set
        // IsValidRasl to true. If applying failed, both files stay as they were.
        if (raslResponse != null && raslResponse.IsValidRasl)
        {
            this.mUIThreadInvoker.Invoke(
                () => this.mWorkspaceIndexService.RemoveFile(secondFileInfo.Path, false));
        }
    }

    /// <summary>
    /// Every change to blocks, dependencies and files is routed through the UI thread invoker.
    /// </summary>
    private void ApplyNewRasl(RaslResponse raslResponse, string newAutomationName,
        IAutomator automator, FileInformation fileInfo, AutomationUpdate automationUpdate)
    {
        this.mUIThreadInvoker.Invoke(() =>
        {
            ApplyNewRaslProc(raslResponse, newAutomationName, automator, fileInfo, automationUpdate);
        });
    }

    /// <summary>
    /// The order of steps matters: dependencies are added before blocks are created, the old blocks
    /// are cleared before the new ones are built, and the rename comes last. Any exception,
    /// including the empty-RASL check, lands in the catch below.
    /// </summary>
    private void ApplyNewRaslProc(RaslResponse raslResponse, string newAutomationName,
        IAutomator automator, FileInformation fileInfo,
        AutomationUpdate automationUpdate)
    {
        try
        {
            // Thrown on purpose so that an empty response takes the same failure path: IsValidRasl
            // set to false, an error logged and a message shown.
            if (raslResponse == null || string.IsNullOrWhiteSpace(raslResponse.Rasl))
            {
                throw new ArgumentException("RASL response or RASL content is null");
            }

            var syntax = this.mParser.Parse(raslResponse.Rasl);
            var includes = syntax.SyntaxParts.OfType<IncludeSyntax>();
            var files = this.mWorkspaceIndexService.GetAllFiles();

            // Find any referenced workspace files and use them as a dependency
            var dependencyAdded = false;
            // Each include identifier is matched case-insensitively to a workspace file name
            // without its extension; "login" would match a file named Login with any extension,
            // and the first match wins. Includes with no matching file are skipped. Files already
            // listed as dependencies are not added twice.
            foreach (var includeSyntax in includes)
            {
                var file = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f.Path)
                    .Equals(includeSyntax.IncludeIdentifier.ToString(), StringComparison.OrdinalIgnoreCase));
                if (file == null)
                {
                    continue;
                }

                var id = new ComponentIdentity(file.Id);
                if (!automator.ComponentInfo.Dependencies.Any(d => d.Id == id))
                {
                    automator.ComponentInfo.Dependencies.Add(new global::RaltaRix.DesignComponentDependency(id));
                    dependencyAdded = true;
                }
            }

            // A single change notification is sent after all new dependencies are added, passing
            // ComponentInfo as both the old and the new value.
            if (dependencyAdded)
            {
                var changeService = automator.Site.GetService<IComponentChangeService>(true);
                var prop = TypeDescriptor.GetProperties(automator)["ComponentInfo"];
                changeService.OnComponentChanged(automator, prop, automator.ComponentInfo,
                    automator.ComponentInfo);
            }

            // If the response is not an UpdateRaslResponse, the cast gives null and no parameter
            // renames are applied while clearing.
            ClearAutomation(automator, raslResponse as UpdateRaslResponse);

            // Use designer service to create blocks
            var designer = automator.Site.GetService<IAutomationDesigner>(true);
            // The creation session builds the new blocks from the parsed syntax through the
            // automation's designer.
            var session = this.mCreationSessionFactory.Create(syntax, designer);
            session.Create();

            automator.AIGenerationStatus = AIGenerated.NewlyGenerated;

            if (automationUpdate.SaveAutomation)
            {
                this.mDesignerIndexService.SaveDesigner(automator.Id.ToString());
            }

            // A handler that throws here sends control to the catch, which marks the response
            // invalid even though the blocks were already rebuilt.
            this.Updated?.Invoke(this, new AutomationUpdateFileInformationEventArgs(automationUpdate.Type, fileInfo));

            raslResponse.IsValidRasl = true;

            // The rename is skipped when no name is given or the name matches the current one
            // ignoring case. The new path keeps the old folder and uses the capabilities service's
            // automation extension.
            if (automationUpdate.RenameAutomation)
            {
                if (string.IsNullOrEmpty(newAutomationName))
                {
                    return;
                }

                if (automator.Name.Equals(newAutomationName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                var folder = Path.GetDirectoryName(fileInfo.Path);
                var newPath = Path.Combine(folder, newAutomationName + this.mCapabilitiesService.GetAutomationExtension());
                this.mWorkspaceIndexService.RenameFile(fileInfo.Path, newPath);
            }
        }
        catch (Exception exception)
        {
            if (raslResponse != null)
            {
                raslResponse.IsValidRasl = false;
            }

            this.mLogger.LogError<AutomationUpdateService>(Torrovio.Design.StudioLoggerConsts.AI_RASL, "Error applying new RASL to automation: " + exception.Message);
            this.mMessageService.ShowMessage("Something went wrong while generating automation. Check the log for more details.");
        }
    }

    [ExcludeFromCodeCoverage]
    private class AutomationUpdate
    {
        public AutomationUpdate(AutomationUpdateType type)
        {
            this.Type = type;
        }

        public AutomationUpdateType Type { get; }

        public bool SaveAutomation { get; set; }

        public bool RenameAutomation { get; set; }
    }

    /// <summary>
    /// Removes all comment blocks and every block except those hosted by entry or exit points.
    /// Those blocks are kept so the automation's parameters survive, and the renames in
    /// RenamedParameters are applied to them. It then removes any remaining container component
    /// other than the automator, entry and exit points, HiddenTypeProxy instances and connection
    /// blocks.
    /// </summary>
    private void ClearAutomation(IAutomator automator, UpdateRaslResponse raslResponse)
    {
        var initialComponents = new IComponent[automator.Container.Components.Count];
        automator.Container.Components.CopyTo(initialComponents, 0);

        // Remove all blocks from the automation
        var automationDocument = (IDesignAutomationDocument)automator.AutomationDocument;
        var commentBlocks = automationDocument.GetCommentBlocks();
        foreach (var commentBlock in commentBlocks)
        {
            automationDocument.RemoveCommentBlock(commentBlock);
        }

        // The block list is copied first because RemoveBlock changes the document while the loop
        // runs.
        var automatorBlocks = automationDocument.GetBlocks().ToList();
        foreach (var block in automatorBlocks)
        {
            if (block.ConnectableHost is EntryPoint)
            {
                if (raslResponse?.RenamedParameters != null)
                {
                    if (block is global::RaltaRix.Automation.Design.ConnectionBlocks.IParamBlock paramBlock)
                    {
                        foreach (var kvp in raslResponse.RenamedParameters)
                        {
                            UpdateParamName(paramBlock, kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            else if (block.ConnectableHost is ExitPoint)
            {
                if (raslResponse?.RenamedParameters != null)
                {
                    if (block is global::RaltaRix.Automation.Design.ConnectionBlocks.IParamBlock paramBlock)
                    {
                        foreach (var kvp in raslResponse.RenamedParameters)
                        {
                            UpdateParamName(paramBlock, kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            else
            {
                automationDocument.RemoveBlock(block);
            }
        }

        // Remove any remaining components other than blocks, automator, and entry/exit points
        initialComponents = new IComponent[automator.Container.Components.Count];
        // Iterating a copied array lets components be removed from the container without
        // disturbing the enumeration.
        automator.Container.Components.CopyTo(initialComponents, 0);
        foreach (var component in initialComponents)
        {
            if (component != automator && component is not EntryPoint && component is not ExitPoint &&
                component is not HiddenTypeProxy and not IConnectionBlock)
            {
                automator.Container.Remove(component);
            }
        }
    }


    /// <summary>
    /// A fitting matches when its alias is empty and its name equals oldParamName, or when its
    /// alias is set and equals oldParamName. Comparisons are ordinal and case-sensitive. Only the
    /// first matching fitting is renamed. For example, a fitting named Amount with alias Total is
    /// not renamed for old name Amount.
    /// </summary>
    private void UpdateParamName(global::RaltaRix.Automation.Design.ConnectionBlocks.IParamBlock paramBlock,
        string oldParamName, string newParamName)
    {
        foreach (var paramFitting in paramBlock.GetFittings())
        {
            var info = (ParameterInfo)((global::RaltaRix.Automation.Design.ConnectionBlocks.IParamFitting)paramFitting).ParamInfo;
            if (string.IsNullOrEmpty(info.AliasName) && !oldParamName.Equals(info.Name))
            {
                continue;
            }

            if (!string.IsNullOrEmpty(info.AliasName) && !oldParamName.Equals(info.AliasName))
            {
                continue;
            }

            // Rename the parameter taking the AliasName into account
            ((global::RaltaRix.Automation.Design.ConnectionBlocks.IParamFitting)paramFitting).Rename(newParamName);
            break;
        }
    }
}
