/*
 * Creates adapter files in the current project from autopilot models, then opens and interrogates
 * them depending on the model's init mode. Each public method follows the same path. It validates
 * the model and derives a file name and a template parameter dictionary. It creates the file
 * through the workspace file creator on the UI thread, then looks the file up in the workspace
 * index to build a ComponentIdentity from its id. Finally it steps through the DoNotOpen,
 * open-only and OpenAndInterrogate cases. The Text adapter path also picks its template id and
 * parameter set from the HLL API function name and serializes an optional window startup
 * configuration.
 */
using System;
using System.Collections.Generic;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix.Services;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Design.Services;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.ComponentServices;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Helper class providing common operations for Autopilot designer components.
/// </summary>
[Service(typeof(IAutopilotHelper), ServiceType.ScopeBound, SupportedContainers.RaltaRixDesigner)]
public class AutopilotHelper : IAutopilotHelper
{
#pragma warning disable IDE0290 // Use primary constructor
    /// <summary>
    /// Stores the injected services for the adapter creation methods; none of them is checked for
    /// null here.
    /// </summary>
    public AutopilotHelper(
        IWorkspaceIndexService workspaceIndexService,
        IWorkspaceFileCreator workspaceFileCreator,
        IProjectInformationService projectInfoService,
        IDesignerIndexService designerIndexService,
        IGlobalInterrogationController interrogationController,
        IComponentInfoService compInfoService,
        IUIThreadInvoker uiThreadInvoker,
        IFileSupportService fileSupportService,
        INamingService namingService,
        ISerializerService serializerService)
    {
        this.mWorkspaceIndexService = workspaceIndexService;
        this.mWorkspaceFileCreator = workspaceFileCreator; 
        this.mProjectInfoService = projectInfoService;
        this.mDesignerIndexService = designerIndexService;
        this.mInterrogationController = interrogationController;
        this.mCompInfoService = compInfoService;
        this.mUIThreadInvoker = uiThreadInvoker;
        this.mFileSupportService = fileSupportService;
        this.mNamingService = namingService;
        this.mSerializerService = serializerService;
    }
#pragma warning restore IDE0290 // Use primary constructor

    /// <summary>
    /// Services assigned once by the constructor and only read afterwards.
    /// </summary>
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IWorkspaceFileCreator mWorkspaceFileCreator;
    private readonly IProjectInformationService mProjectInfoService;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IGlobalInterrogationController mInterrogationController;
    private readonly IComponentInfoService mCompInfoService;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly IFileSupportService mFileSupportService;
    private readonly INamingService mNamingService;
    private readonly ISerializerService mSerializerService;

    /// <summary>
    /// Creates a new Windows adapter based on the provided model parameters.
    /// </summary>
    /// <param name="createAdapterModel">The model containing adapter creation parameters.</param>
    /// <param name="createdAdapterName">Output parameter containing the created adapter's name.</param>
    /// <returns>The component identity of the created adapter.</returns>
    /// <exception cref="ArgumentNullException">Thrown when createAdapterModel is null.</exception>
    /// <exception cref="ArgumentException">Thrown when Path is null or empty.</exception>
    public ComponentIdentity CreateOrGetWindowsAdapter(CreateWindowsAdapterModel createAdapterModel, out string createdAdapterName)
    {
        // Both checks run before anything touches the workspace, so a missing model or a blank
        // Path never leaves a partly created file behind.
        ArgumentNullException.ThrowIfNull(createAdapterModel);
        ArgumentException.ThrowIfNullOrWhiteSpace(createAdapterModel.Path, nameof(createAdapterModel.Path));
        
        // The adapter file is always written into the folder that holds the project file, not next
        // to the target executable.
        var projectDir = Path.GetDirectoryName(this.mProjectInfoService.ProjectPath)!;

        string? adapterPath = null;
        // A missing target path is passed to the template as an empty string rather than left out,
        // so the target_path key is always present.
        var targetPath = createAdapterModel.TargetPath ?? string.Empty;
        // With no working directory given, the folder of the executable path is used; for example
        // a Path of tools\app.exe yields tools.
        var workingDirectory = string.IsNullOrEmpty(createAdapterModel.WorkingDirectory)
            ? Path.GetDirectoryName(createAdapterModel.Path)!
            : createAdapterModel.WorkingDirectory;
        // An empty start mode falls back to the literal "Start", the same value the web adapter
        // method always passes.
        var startMode = string.IsNullOrEmpty(createAdapterModel.StartMode) ? "Start" : createAdapterModel.StartMode;
        var createName = createAdapterModel.CreateName;
        // Without an explicit name, the executable's base name is used and run through
        // StripInvalidChars, so app.exe starts from "app"; an explicit CreateName is used exactly
        // as given, without stripping.
        if (string.IsNullOrEmpty(createName))
        {
            createName = Path.GetFileNameWithoutExtension(createAdapterModel.Path);
            createName = this.mNamingService.StripInvalidChars(createName);
        }
        // The boolean is passed as "True" or "False" because every template parameter is a string.
        var hookChildProcesses = createAdapterModel.HookChildProcesses.ToString();
        // Create the adapter file using the UI-thread helper
        this.mUIThreadInvoker.Invoke(() =>
        {
            // File creation runs through the UI-thread invoker and adapterPath is captured from
            // the lambda, so it is only read after Invoke returns. An empty dictionary is passed
            // before the named parameters argument.
            adapterPath = this.mWorkspaceFileCreator.CreateFile("3000"/*Windows template id*/,
                                            createName + this.mFileSupportService.GetFileTypeExtension(Torrovio.Core.KnownFileType.Adapter),
                                            projectDir,
                                            true, true, new Dictionary<string, string>(),
                                            parameters: new Dictionary<string, string>()
                                            {
                                                {"path",  createAdapterModel.Path},
                                                {"start_method", startMode},
                                                {"target_path", targetPath},
                                                {"working_directory", workingDirectory},
                                                {"hook_child_processes", hookChildProcesses},
                                                {"is_created_by_autopilot", "True"}
                                            })!;
        });
        // Get the newly created file information
        var createdFile = this.mWorkspaceIndexService.GetFile(adapterPath!);
        // Create the component identity for the new adapter using the file id
        var createdAdapterId = new ComponentIdentity(createdFile.Id);

        // The first name reported is taken from the path the creator returned rather than from
        // createName.
        createdAdapterName = Path.GetFileNameWithoutExtension(adapterPath!);
        // DoNotOpen stops here: the file exists and is indexed, but no designer is opened and the
        // out name stays the file base name.
        if (createAdapterModel.InitMode == AdapterInitMode.DoNotOpen)
        {
            return createdAdapterId;
        }
        
        // Open the adapter designer using the UI-thread helper
        this.mUIThreadInvoker.Invoke(() => this.mDesignerIndexService.OpenDesignerByFilePath(adapterPath!, activate: true));
        // Modes other than DoNotOpen and OpenAndInterrogate only open the designer, and the
        // reported name then comes from the component info service instead of the file name.
        if (createAdapterModel.InitMode != AdapterInitMode.OpenAndInterrogate)
        {
            createdAdapterName = this.mCompInfoService.GetName(createdAdapterId);
            return createdAdapterId;
        }
        // OpenAndInterrogate also reports the component info name, and it starts interrogation
        // only when StartInterrogation is set as well.
        createdAdapterName = this.mCompInfoService.GetName(createdAdapterId);

        // Interrogation is requested with false as the second argument and the returned design
        // component is discarded; without StartInterrogation the adapter is left open but not
        // interrogating.
        if (createAdapterModel.StartInterrogation)
        {
            // Ensure the adapter is interrogating
            this.mInterrogationController.EnsureInterrogating(createdAdapterId, false, out _);
        }

        return createdAdapterId;
    }

    /// <summary>
    /// Creates a new Universal Web adapter based on the provided model parameters.
    /// </summary>
    /// <param name="createAdapterModel">The model containing adapter creation parameters.</param>
    /// <param name="createdAdapterName">Output parameter containing the created adapter's name.</param>
    /// <returns>The component identity of the created adapter.</returns>
    /// <exception cref="ArgumentNullException">Thrown when createAdapterModel is null.</exception>
    /// <exception cref="ArgumentException">Thrown when StartPage is null or empty.</exception>
    public ComponentIdentity CreateOrGetUniversalWebAdapter(CreateWebAdapterModel createAdapterModel, out string createdAdapterName)
    {
        // Only StartPage is required here; CreateName is neither validated nor stripped and goes
        // straight into the file name.
        ArgumentNullException.ThrowIfNull(createAdapterModel);
        ArgumentException.ThrowIfNullOrWhiteSpace(createAdapterModel.StartPage, nameof(createAdapterModel.StartPage));

        var projectDir = Path.GetDirectoryName(this.mProjectInfoService.ProjectPath)!;
        var createName = createAdapterModel.CreateName;
        // The out name starts as the requested name, not the created file's base name as in the
        // other two methods, and DoNotOpen returns it unchanged.
        createdAdapterName = createName;
        string? adapterPath = null;
        this.mUIThreadInvoker.Invoke(() =>
        {
            // The template id is taken from the model instead of a constant, and the start method
            // is fixed to "Start"; here the parameter dictionary is passed positionally.
            adapterPath = this.mWorkspaceFileCreator.CreateFile(createAdapterModel.TemplateItemId,
                                            createName + this.mFileSupportService.GetFileTypeExtension(Torrovio.Core.KnownFileType.Adapter),
                                            projectDir,
                                            true, true, new Dictionary<string, string>(), new Dictionary<string, string>()
                                                                                           {
                                                                                               {"page", createAdapterModel.StartPage},
                                                                                               {"start_method", "Start"},
                                                                                               {"is_created_by_autopilot", "True"}
                                                                                           })!;
        });
        // Get the newly created file information
        var createdFile = this.mWorkspaceIndexService.GetFile(adapterPath!);
        // Create the component identity for the new adapter using the file id
        var createdAdapterId = new ComponentIdentity(createdFile.Id);

        // DoNotOpen returns right after indexing, without opening a designer.
        if (createAdapterModel.InitMode == AdapterInitMode.DoNotOpen)
        {
            return createdAdapterId;
        }
        
        // Open the adapter designer using the UI-thread helper
        this.mUIThreadInvoker.Invoke(() => this.mDesignerIndexService.OpenDesignerByFilePath(adapterPath!, activate: true));
        // The name is refreshed from the component info service for every opening mode, before the
        // interrogation check.
        createdAdapterName = this.mCompInfoService.GetName(createdAdapterId);
        if (createAdapterModel.InitMode != AdapterInitMode.OpenAndInterrogate)
        {
            return createdAdapterId;
        }

        // Interrogation starts only for OpenAndInterrogate combined with StartInterrogation; the
        // design component from EnsureInterrogating is discarded.
        if (createAdapterModel.StartInterrogation)
        {
            // Ensure the adapter is interrogating
            this.mInterrogationController.EnsureInterrogating(createdAdapterId, false, out _);
        }

        return createdAdapterId;
    }

    /// <summary>
    /// Creates a new Text adapter based on the provided model parameters.
    /// </summary>
    /// <param name="createAdapterModel">
    /// DLL path, session identifier, whether the adapter should be initialized, and the window startup configuration.
    /// </param>
    /// <param name="createdAdapterName">Output parameter containing the created adapter's name.</param>
    /// <returns>The component identity of the created adapter.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="createAdapterModel"/> is null, or when <see cref="CreateTextAdapterModel.WindowStartupConfig"/>
    /// is enabled and its <c>ExePath</c> is empty.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Thrown when <see cref="CreateTextAdapterModel.DllPath"/> or <see cref="CreateTextAdapterModel.CreateName"/> is null or empty.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown when the adapter file could not be created.</exception>
    public ComponentIdentity CreateOrGetTextAdapter(
        CreateTextAdapterModel createAdapterModel,
        out string createdAdapterName)
    {
        // DllPath and CreateName must both be non-blank. An enabled startup config without ExePath
        // also throws, from SerializeStartupConfig, before any file is created.
        ArgumentNullException.ThrowIfNull(createAdapterModel);
        ArgumentException.ThrowIfNullOrWhiteSpace(createAdapterModel.DllPath, nameof(createAdapterModel.DllPath));
        ArgumentException.ThrowIfNullOrWhiteSpace(createAdapterModel.CreateName, nameof(createAdapterModel.CreateName));
        
        // Invalid characters are stripped from the requested name before it is reported and used
        // as the file name.
        var createName = this.mNamingService.StripInvalidChars(createAdapterModel.CreateName);
        createdAdapterName = createName;
        string? adapterPath = null;
        // Serialization, template choice and parameters are all computed before the UI-thread
        // call, so a bad startup config fails before the file creator runs.
        var serializedStartupConfig = this.SerializeStartupConfig(createAdapterModel.WindowStartupConfig);
        var templateId = GetTextAdapterTemplateId(createAdapterModel.HllApiFunctionName);
        var parameters = GetTextAdapterParameters(createAdapterModel, serializedStartupConfig);

        this.mUIThreadInvoker.Invoke(() =>
        {
            // The file gets the TextAdapter extension rather than the Adapter extension the other
            // two methods use.
            adapterPath = this.mWorkspaceFileCreator.CreateFile(
                templateId,
                $"{createName}{this.mFileSupportService.GetFileTypeExtension(Torrovio.Core.KnownFileType.TextAdapter)}",
                Path.GetDirectoryName(this.mProjectInfoService.ProjectPath)!,
                true,
                true,
                new Dictionary<string, string>(),
                parameters!);
        });

        // Only this method checks the creator's result; a null path becomes an
        // InvalidOperationException before the workspace index lookup.
        if (adapterPath == null)
        {
            throw new InvalidOperationException("Failed to create the Text adapter file.");
        }

        var createdFile = this.mWorkspaceIndexService.GetFile(adapterPath);
        var createdAdapterId = new ComponentIdentity(createdFile.Id);
        // The stripped name is replaced by the base name of the file actually created.
        createdAdapterName = Path.GetFileNameWithoutExtension(adapterPath);

        if (createAdapterModel.InitMode == AdapterInitMode.DoNotOpen)
        {
            return createdAdapterId;
        }

        // The designer is opened on the UI thread; afterwards the reported name comes from the
        // component info service.
        this.mUIThreadInvoker.Invoke(() => this.mDesignerIndexService.OpenDesignerByFilePath(adapterPath, activate: true));
        createdAdapterName = this.mCompInfoService.GetName(createdAdapterId);

        // Only OpenAndInterrogate continues past this point; the other open modes return after the
        // name refresh.
        if (createAdapterModel.InitMode != AdapterInitMode.OpenAndInterrogate)
        {
            return createdAdapterId;
        }

        if (createAdapterModel.StartInterrogation)
        {
            // Ensure the adapter is interrogating
            this.mInterrogationController.EnsureInterrogating(createdAdapterId, false, out _);
        }

        return createdAdapterId;
    }

    /// <summary>
    /// Returns an empty string when no config is given or it is disabled, so window_startup_config
    /// is always present. An enabled config with a blank ExePath throws ArgumentNullException
    /// instead of being serialized.
    /// </summary>
    private string SerializeStartupConfig(WindowStartupConfigModel? startupConfig)
    {
        if (startupConfig is null || !startupConfig.Enabled)
        {
            return string.Empty;
        }

        if (string.IsNullOrWhiteSpace(startupConfig.ExePath))
        {
            throw new ArgumentNullException(nameof(startupConfig.ExePath));
        }

        return this.mSerializerService.Serialize(startupConfig);
    }

    /// <summary>
    /// Chooses between two template ids by an ordinal, case-insensitive match with "_thllapi@16";
    /// any other name, null included, selects "3300".
    /// </summary>
    private static string GetTextAdapterTemplateId(string hllApiFunctionName)
    {
        return string.Equals(hllApiFunctionName, "_thllapi@16", StringComparison.OrdinalIgnoreCase)
            ? "3350"
            : "3300";
    }

    private static Dictionary<string, string> GetTextAdapterParameters(
        CreateTextAdapterModel createAdapterModel,
        string serializedStartupConfig)
    {
        // Base parameters shared by every text template: the session id is always "Dynamic", and
        // the startup config is passed even when it is empty.
        Dictionary<string, string> parameters = new()
        {
            {"dll_path", createAdapterModel.DllPath},
            {"sessionid", "Dynamic"},
            {"is_created_by_autopilot", "True"},
            {"window_startup_config", serializedStartupConfig}
        };

        // The "_thllapi@16" name, which also picks the other template, gets no
        // use_extended_functions key at all.
        if (string.Equals(createAdapterModel.HllApiFunctionName, "_thllapi@16", StringComparison.OrdinalIgnoreCase))
        {
            return parameters;
        }

        // Only "hllapi" in any letter case sets the flag to "False"; every other name, null or
        // empty included, sets "True". For example "HLLAPI" gives False and "hllapi32" gives True.
        if (string.Equals(createAdapterModel.HllApiFunctionName, "hllapi", StringComparison.OrdinalIgnoreCase))
        {
            parameters["use_extended_functions"] = "False";
        }
        else
        {
            parameters["use_extended_functions"] = "True";
        }

        return parameters;
    }
}
