using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Models;
using TemplateService = Torrovio.Studio.Workspace.TemplateService;

namespace Torrovio.Design.Services;

/// <summary>
/// Saves an automation as a custom file template: in the save location (which may name environment variables), a
/// folder named after the template holds a copy of the automation beside the template's description
/// (<see cref="TemplateService.TEMPLATE_FILE"/>, a <see cref="TemplateModel"/> whose main item is that copy, the
/// comment its description). The template service lists it among the configured custom file templates and the
/// workspace creator makes new files from it. A template of that name already in the location is not overwritten.
/// </summary>
[Service(typeof(IAutomationTemplateSerializer), ServiceType.Singleton, SupportedContainers.Studio)]
public class AutomationTemplateSerializer : IAutomationTemplateSerializer
{
    private readonly IFileService mFileService;
    private readonly IDirectoryService mDirectoryService;
    private readonly IPersistenceService mPersistenceService;
    private readonly IEnvironmentVariableService mEnvironmentVariableService;
    private readonly ILogger mLogger;

    public AutomationTemplateSerializer(IFileService fileService, IDirectoryService directoryService, IPersistenceService persistenceService,
        IEnvironmentVariableService environmentVariableService, ILogger logger)
    {
        mFileService = fileService;
        mDirectoryService = directoryService;
        mPersistenceService = persistenceService;
        mEnvironmentVariableService = environmentVariableService;
        mLogger = logger;
    }

    public bool SaveAsTemplate(string automationPath, string templateLocation, string templateName, string templateComment, out string error)
    {
        if (string.IsNullOrWhiteSpace(automationPath))
        {
            throw new ArgumentNullException(nameof(automationPath));
        }

        if (string.IsNullOrWhiteSpace(templateLocation))
        {
            throw new ArgumentNullException(nameof(templateLocation));
        }

        if (string.IsNullOrWhiteSpace(templateName))
        {
            throw new ArgumentNullException(nameof(templateName));
        }

        error = null;
        if (!mFileService.FileExists(automationPath))
        {
            error = $"The automation '{automationPath}' was not found.";
            return false;
        }

        if (templateName.IndexOfAny(mFileService.GetInvalidFileNameChars()) >= 0)
        {
            error = $"'{templateName}' is not a valid template name.";
            return false;
        }

        string folder = Path.Combine(mEnvironmentVariableService.ExpandEnvironmentVariables(templateLocation), templateName);
        if (mDirectoryService.DirectoryExists(folder))
        {
            error = $"A template named '{templateName}' already exists in '{templateLocation}'.";
            return false;
        }

        string fileName = Path.GetFileName(automationPath);
        var template = new TemplateModel { Id = Guid.NewGuid().ToString(), Type = TemplateType.CustomFile, Name = templateName, TargetName = fileName, Description = templateComment };
        template.Items.Add(new TemplateItemModel { Name = templateName, Type = TemplateItemType.CustomFile, Main = true, Path = fileName, TargetName = fileName });

        try
        {
            if (mDirectoryService.CreateDirectory(folder)
                && mFileService.CopyFile(automationPath, Path.Combine(folder, fileName), false)
                && mPersistenceService.Save(Path.Combine(folder, TemplateService.TEMPLATE_FILE), template))
            {
                return true;
            }

            error = $"Failed to save the template '{templateName}' in '{templateLocation}'.";
        }
        catch (Exception ex)
        {
            mLogger.LogError<AutomationTemplateSerializer>(StudioLoggerConsts.DESIGN, ex, $"Failed to save '{automationPath}' as the template '{templateName}'.");
            error = ex.Message;
        }

        // A half-made template would hold its name: what was made of it goes.
        if (mDirectoryService.DirectoryExists(folder))
        {
            mDirectoryService.DeleteDirectory(folder);
        }

        return false;
    }
}
