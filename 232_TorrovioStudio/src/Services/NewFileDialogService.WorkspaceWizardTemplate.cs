/*
 * Shows the dialogs used to create workspace files. Templates come from the template service, and
 * the dialog service receives a model or an argument array for each window. One flow asks for a
 * name for a known file template, another lets the user pick a custom file template, and the third
 * runs the application wizard and then creates the file through the workspace creator. Cancelling
 * gives null from the named-file and wizard flows and an empty string from the custom-file flow.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Templates;
using System;
using System.IO;
using System.Linq;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Singleton)]
  public class NewFileDialogService : INewFileDialogService
  {
    #region Fields

    private readonly ITemplateService mTemplateService;
    private readonly IDialogService mDialogService;
    private readonly IWorkspaceCreator mWorkspaceItemCreator;

    #endregion

    #region Constructors

    public NewFileDialogService(ITemplateService templateService, IDialogService dialogService, IWorkspaceCreator workspaceItemCreator)
    {
      mTemplateService = templateService;
      mDialogService = dialogService;
      mWorkspaceItemCreator = workspaceItemCreator;
    }

    #endregion

    #region Methods

    /// <summary>
    /// method that shows the new file dialog for the given template id and directory.
    /// </summary>
    /// <param name="id">File Id</param>
    /// <param name="directory">File Directory</param>
    /// <returns>Path of the selected file</returns>
    public string PromptForNewFileName(string id, string directory)
    {
      // Defaults to a file that is not scoped.
      return PromptForNewFileName(id, directory, false);
    }

    /// <summary>
    /// method that shows the new file dialog for the given template id and directory.
    /// </summary>
    /// <param name="id">File Id</param>
    /// <param name="directory">File Directory</param>
    /// <param name="scoped">whether the new file is scoped</param>
    /// <returns>Path of the selected file</returns>
    public string PromptForNewFileName(string id, string directory, bool scoped)
    {
      if (string.IsNullOrEmpty(id))
      {
        throw new ArgumentNullException(nameof(id));
      }

      if (string.IsNullOrEmpty(directory))
      {
        throw new ArgumentNullException(nameof(directory));
      }

      // Only File-type templates are searched, and an unknown id throws rather than returning
      // null.
      TemplateModel template = mTemplateService.GetWorkspaceTemplates(TemplateType.File).FirstOrDefault(t => t.Id == id);
      if (template == null)
      {
        throw new ArgumentException("Workspace template is not found: " + id);
      }
      // This template id is rejected even though the lookup found it.
      if (template.Id == "2000")
      {
        throw new ArgumentException("Workspace template cannot be used: " + id);
      }

      // The template's main item target name is the name the dialog starts with.
      var model = new NewFileModel
      {
        TemplateId = template.Id,
        Name = template.MainItem.TargetName,
        Path = directory,
        Scoped = scoped
      };

      string name = mDialogService.ShowDialog<NewFileWindow, string>(model);
      // A blank answer from the dialog, such as a cancel, is turned into null.
      if (string.IsNullOrWhiteSpace(name))
      {
        return null;
      }

      return name;
    }


    public string PromptForMoreFiles(string directory, out string id)
    {
      if (string.IsNullOrEmpty(directory))
      {
        throw new ArgumentNullException(nameof(directory));
      }

      var templates = mTemplateService.GetWorkspaceTemplates(TemplateType.CustomFile);
      // An empty list returns straight away without opening the dialog. The id is null and the
      // result is an empty string, the same as when the user cancels.
      if (templates != null && templates.Count() == 0)
      {
        id = null;
        return string.Empty;
      }

      // NewCustomFileWindow is given the directory and the template list as positional arguments
      // and returns the chosen template id and name.
      NewFileModel result = mDialogService.ShowDialog<NewCustomFileWindow, NewFileModel>(new object[]
      {
          directory,
          templates
      });
      if (result == null)
      {
        id = null;
        return string.Empty;
      }

      // Only the extension is taken from the chosen template. Directory "C:\P", name "Report" and
      // target name "Template.xlsx" give "C:\P\Report.xlsx".
      TemplateModel template = templates.First(t => t.Id == result.TemplateId);
      id = result.TemplateId;
      return Path.Combine(directory, result.Name + Path.GetExtension(template.MainItem.TargetName));
    }

    public string PromptForApplicationWizard()
    {
      TemplateModel workspaceWizard = mTemplateService.GetWorkspaceWizardTemplate();
      if (workspaceWizard == null)
      {
        // Without a wizard template the dialog cannot be shown, so this throws instead of
        // returning null.
        throw new ApplicationException("Failed to retrieve wizard project template.");
      }

      var result = mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>(new object[]
      {
          workspaceWizard,
          NewProjectType.Application
      });

      // A cancelled wizard, or one that ends with no file name, returns null and creates nothing.
      if (result == null || (string.IsNullOrWhiteSpace(result.FileName)))
      {
        return null;
      }

      // The file is created here, after the dialog, from the model the wizard returned. An empty
      // path means creation failed and raises an exception naming the model's type.
      string filePath = mWorkspaceItemCreator.CreateFile(result.Model, result.FileName);
      if (string.IsNullOrWhiteSpace(filePath))
      {
        throw new ApplicationException($"Failed to create a new file from {result.Model.Type} template.");
      }

      return filePath;
    }

    #endregion
  }

}
