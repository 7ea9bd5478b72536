/*
 * Builds an external automator component from an automation's .rasl file. LoadAutomation looks up
 * the file by id in the workspace index and parses its syntax. It then checks that every include
 * names an automation file in the workspace. Only after that does it create an Automator through
 * the component creator, name it after the file, record each include as a dependency, mark it
 * external and run only its deserialization callback. Failures return false with a message in
 * error, and null or empty arguments throw.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Serialization;
using ComponentIdentity = RaltaRix.Design.ComponentIdentity;
using IDesignComponent = RaltaRix.Design.IDesignComponent;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// Object responsible for loading an automation from a *.rasl file and building an <see cref="IAutomator"/> from it.
/// </summary>
[ServiceAttribute(typeof(IAutomationLoader), ServiceType.Singleton)]
public class AutomationLoader : IAutomationLoader
{
    private readonly ILogger mLogger;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IAutomationSyntaxLoader mSyntaxLoader;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationLoader"/> class with the specified parameters.
    /// </summary>
    /// <param name="logger">Object used for logging messages.</param>
    /// <param name="workspaceIndexService">Object managing the workspace index.</param>
    /// <param name="syntaxLoader">Object that will load a <see cref="AutomationSyntax"/> from a file.</param>
    public AutomationLoader(ILogger logger, IWorkspaceIndexService workspaceIndexService, IAutomationSyntaxLoader syntaxLoader)
    {
        mLogger = logger;
        mWorkspaceIndexService = workspaceIndexService;
        mSyntaxLoader = syntaxLoader;
    }

    /// <inheritdoc />
    public bool LoadAutomation(string automationId, IComponentCreator compCreator, out IDesignComponent designComponent, out string error)
    {
        if (string.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (compCreator == null)
        {
            throw new ArgumentNullException(nameof(compCreator));
        }

        // error starts null. Because the syntax loader returns null without throwing when the
        // .rasl file is missing, that case returns false with error still null.
        error = null;
        FileInformation file = mWorkspaceIndexService.GetFileById(automationId);
        AutomationSyntax syntax;
        try
        {
            // throwOnError true makes parse errors surface here as exceptions, so their message
            // can be reported through error and logged.
            syntax = mSyntaxLoader.LoadSyntax(file.Path, throwOnError: true);
        }
        catch (Exception exc)
        {
            syntax = null;
            error = exc.Message;
            mLogger.LogError<AutomationLoader>(StudioLoggerConsts.DESIGNER, exc, $"Failed to load RASL from {file.Path}");
        }

        if (syntax == null)
        {
            designComponent = null;
            return false;
        }

        // Every include is checked before the automator is created, so an unresolved include
        // leaves no half-built component behind. The first missing include is the one named in the
        // error.
        IncludeSyntax missingInclude = syntax.SyntaxParts.OfType<IncludeSyntax>().FirstOrDefault(i => GetIdForName(i.IncludeIdentifier.Value) == null);
        if (missingInclude != null)
        {
            designComponent = null;
            error = $"Included automation '{missingInclude.IncludeIdentifier.Value}' could not be found in the workspace.";
            return false;
        }

        IAutomator automator = compCreator.CreateComponent(typeof(Automator)) as IAutomator;
        automator.Id = new ComponentIdentity(automationId);
        ((IDesignComponent)automator).Name = Path.GetFileNameWithoutExtension(file.Path);
        automator.Site.Name = Path.GetFileNameWithoutExtension(file.Path);

        // save the includes on the automator for Project usages ui to get dependencies of automation
        IEnumerable<IncludeSyntax> includes = syntax.SyntaxParts.Where(s => s is IncludeSyntax).Cast<IncludeSyntax>();
        foreach (IncludeSyntax include in includes)
        {
            string includeName = include.IncludeIdentifier.Value;
            string includeId = GetIdForName(includeName);
            // includeId is never null here because the earlier check already rejected any syntax
            // with an unresolvable include.
            DesignComponentDependency includeDependency = new DesignComponentDependency(new ComponentIdentity(includeId), true);
            automator.ComponentInfo.Dependencies.Add(includeDependency);
        }

        // some code relies on this flag to properly handle externalized automation and the fix is not yet known, so having this line is a workaround.
        ((Automator)automator).IsExternal = true;

        // run OnDeserialization ONLY. The registration steps must NOT be executed for externals since they don't live inside a designer system
        // and can end up getting executed multiple times causing a potential name conflicts in the container.
        designComponent = (IDesignComponent)automator;
        ((System.Runtime.Serialization.IDeserializationCallback)designComponent).OnDeserialization(this);

        return true;
    }

    /// <summary>
    /// Maps an include identifier to an automation file id. It compares the identifier, ignoring
    /// case, with each automation file name after its spaces become underscores, so an include of
    /// my_flow matches a file named My Flow. It returns null when nothing matches, and the first
    /// match wins if several names collide.
    /// </summary>
    private string GetIdForName(string name)
    {
        FileInformation inc = mWorkspaceIndexService.GetAllFiles().FirstOrDefault(f => f.Type == DesignerType.Automation && Path.GetFileNameWithoutExtension(f.Path).Replace(" ", "_").Equals(name, StringComparison.OrdinalIgnoreCase));
        return inc?.Id;
    }
}
