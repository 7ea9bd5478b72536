/*
 * Drives the dialogs for creating workspace files: it looks up templates, shows a window through
 * the dialog service, and turns the result into a file name or a created file.
 * PromptForNewFileName uses a test-batch template chosen by id and returns the dialog's answer, or
 * null on cancel. PromptForMoreFiles offers custom-item templates and builds a full path from the
 * chosen name and the template's extension. PromptForApplicationWizard shows the project wizard
 * and hands its result to the workspace creator.
 */
using System;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents new file dialog service.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Singleton)]
	public class NewFileDialogService : INewFileDialogService
	{
		private readonly ITemplateService mTemplateService;
		private readonly IDialogService mDialogService;
		private readonly IWorkspaceCreator mWorkspaceItemCreator;

		public NewFileDialogService(ITemplateService templateService, IDialogService dialogService, IWorkspaceCreator workspaceItemCreator)
		{
			this.mTemplateService = templateService;
			this.mDialogService = dialogService;
			this.mWorkspaceItemCreator = workspaceItemCreator;
		}

		public string PromptForNewFileName(string id, string directory)
		{
			// This overload prompts without scoping.
			return this.PromptForNewFileName(id, directory, false);
		}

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

			// Only test-batch templates are searched, so an id of any other template type is
			// reported as not found.
			TemplateModel item = this.mTemplateService.GetWorkspaceTemplates(TemplateType.TestBatch).FirstOrDefault(t => t.Id == id);
			if (item == null)
			{
				// NOTE: workspace template is not found
				throw new ArgumentException($"Workspace template is not found: {id}");
			}
			// The template with id "2000" is refused even though it was found.
			if (item.Id == "2000")
			{
				throw new ArgumentException($"Workspace template cannot be used: {id}");
			}

			// The dialog opens with the template's main target name as the suggested name.
			NewFileModel model = new NewFileModel
			{
				TemplateId = item.Id,
				Name = item.MainItem.TargetName,
				Path = directory,
				Scoped = scoped
			};

			string response = this.mDialogService.ShowDialog<NewFileWindow, string>(model);
			// A blank answer counts as a cancel and becomes null.
			if (string.IsNullOrWhiteSpace(response))
			{
				return null;
			}

			return response;
		}

		public string PromptForMoreFiles(string directory, out string id)
		{
			if (string.IsNullOrEmpty(directory))
			{
				throw new ArgumentNullException(nameof(directory));
			}

			var templates = this.mTemplateService.GetWorkspaceTemplates( TemplateType.CustomItem );
			// With no custom templates, the dialog is skipped and the method returns an empty
			// string and a null id, the same result as a cancel.
			if( templates != null &&
				templates.Count() == 0 )
			{
				id = null;
				return string.Empty;
			}

			NewFileModel response = this.mDialogService.ShowDialog<NewCustomFileWindow, NewFileModel>( new object[]
			{
				directory,						
				templates
			} );
			if( response == null )
			{
				id = null;
				return string.Empty;
			}

			// First throws if the returned template id is not in the offered list.
			var template = templates.First( t => t.Id == response.TemplateId );

			id = response.TemplateId;
			// For example, the name report with target name x.json in C:\Proj gives
			// C:\Proj\report.json.
			return Path.Combine( directory, response.Name + Path.GetExtension( template.MainItem.TargetName ) );
		}

		public string PromptForApplicationWizard()
		{
			TemplateModel model = this.mTemplateService.GetTemplate( "200" );
			if( model == null )
			{
				// NOTE: do not allow a missing wizard template
				throw new ApplicationException( "Failed to retrieve wizard project template." );
			}

			var response = mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>( new object[]
			{
				model,
				NewProjectType.Application
			} );
			if( response == null ||
				string.IsNullOrWhiteSpace( response.FileName ) )
			{
				// NOTE: dialog was cancelled
				return null;
			}

			// A blank created name throws rather than returning null, because null here means the
			// dialog was cancelled.
			string createdFileName = mWorkspaceItemCreator.CreateFile( response.Model, response.FileName );
			if( string.IsNullOrWhiteSpace( createdFileName ) )
			{
				// NOTE: failed to generate a new file
				throw new ApplicationException( $"Failed to create a new file from {response.Model.Type} template." );
			}

			return createdFileName;
		}
	}
}
