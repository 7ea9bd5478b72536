using Torrovio.Shared;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Studio.Services
{
	/// <inheritdoc />
	[Registration(RegistrationType.Singleton, typeof(IWorkspaceSampleService))]
	public class WorkspaceSampleService : IWorkspaceSampleService
	{
		private readonly IDirectoryService mDirectoryService;
		private readonly IWorkspacePathService mWorkspacePathService;
		private readonly ISelectionDialogService mSelectionDialogService;
		private readonly IFileCompressionService mFileCompressionService;
		private readonly IMessageService mMessageService;

		/// <summary>Initializes a new instance of the WorkspaceSampleService class.</summary>
		/// <param name="directoryService">Service for interacting with directories</param>
		/// <param name="workspacePathService">Service for interacting with the workspace paths</param>
		public WorkspaceSampleService(IDirectoryService directoryService, IWorkspacePathService workspacePathService, ISelectionDialogService selectionDialogService, IFileCompressionService fileCompressionService, IMessageService messageService)
		{
			mDirectoryService = directoryService;
			mWorkspacePathService = workspacePathService;
			mSelectionDialogService = selectionDialogService;
			mFileCompressionService = fileCompressionService;
			mMessageService = messageService;
		}

		/// <summary>
		/// Resolved against the application base directory, not the working directory, so the
		/// samples are found wherever the app is started from.
		/// </summary>
		protected internal const string SAMPLE_PROJECTS_FOLDER_PATH = @"Extra Resources\Sample automation projects";

		/// <summary>
		/// Search pattern passed to GetFiles. The false argument there limits the search to the top
		/// folder.
		/// </summary>
		protected internal const string ZIP_FILE_EXTENSION = "*.zip";

		/// <inheritdoc />
		public IEnumerable<string> GetSampleProjects()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SAMPLE_PROJECTS_FOLDER_PATH);
			return mDirectoryService.GetFiles(path, ZIP_FILE_EXTENSION, false);
		}

		/// <inheritdoc />
		public string CopySampleProject(string path, string header)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				// A whitespace-only path is also rejected as null. These argument exceptions are
				// thrown before the try, so they reach the caller.
				throw new ArgumentNullException(nameof(path));
			}

			if (string.IsNullOrWhiteSpace(header))
			{
				throw new ArgumentNullException(nameof(header));
			}

			try
			{
				// Check that the destination is not null or empty.
				string destinationPath = Path.GetDirectoryName(mWorkspacePathService.GetNewWorkspacePath(mSelectionDialogService.DefaultPath, header));
				// GetDirectoryName returns null for a root or null path. That case returns null
				// without showing an error.
				if (string.IsNullOrWhiteSpace(destinationPath))
				{
					return null;
				}

				// Check that the destination directory doesn't already exist.
				if (mDirectoryService.DirectoryExists(destinationPath))
				{
					// This throw is caught below, so an existing directory ends as an error
					// message and null and is never extracted into.
					throw new ApplicationException("Directory already exist: " + destinationPath);
				}

				// Extract the sample project.
				mFileCompressionService.ExtractArchive(path, destinationPath);

				// Return the path to the torrovioProject file.
				return mDirectoryService.GetFiles(destinationPath, "*.torrovioProject", true)?.First();
			}
			catch
			{
				// Extraction failures and a project without any .torrovioProject file (First
				// throws) also end here. Callers only ever see null.
				mMessageService.ShowError("Failed to copy sample project.");
				return null;
			}
		}
	};
}
