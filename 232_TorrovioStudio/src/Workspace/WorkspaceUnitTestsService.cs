/*
 * Opens the unit-tests container in the designer when the workspace already has one at the
 * unit-tests special path. Otherwise it creates a test explorer workspace item that is not added
 * to any container. All four dependencies come in through the constructor and are not changed
 * afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Services;
using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.Workspace {
	[Registration()]
	public class WorkspaceUnitTestsService : IWorkspaceUnitTestsService {

		public WorkspaceUnitTestsService (IWorkspaceItemCreator workspaceItemCreator, IDesignerService designerService,
			IWorkspaceSpecialPathService specialPathService, IWorkspaceContainerService workspaceContainerService) {
				
			mWorkspaceItemCreator = workspaceItemCreator;
			mDesignerService = designerService;
			mSpecialPathService = specialPathService;
			mWorkspaceContainerService = workspaceContainerService;
		}

		public void OpenUnitTests () {

			string unitTestsSpecialPath = mSpecialPathService.GetSpecialPath(SpecialPathType.UnitTests);
			// A null result means no container exists at that special path, which leads to the
			// creation branch below.
			FileInformation unitTestContainer = mWorkspaceContainerService.GetContainerFileByPath(unitTestsSpecialPath);

			if (unitTestContainer != null) {

				// The early return keeps an existing container from being created a second time.
				mDesignerService.Open(unitTestContainer.Path, true);
				return;
			}

			// The output argument is discarded, so any message from the item creator is ignored
			// here.
			mWorkspaceItemCreator.AddWorkspaceItem(AddType.TestExplorer, AddToContainerType.DoNotAdd, out string _);
		}

		private readonly IDesignerService mDesignerService;
		private readonly IWorkspaceSpecialPathService mSpecialPathService;
		private readonly IWorkspaceContainerService mWorkspaceContainerService;
		private readonly IWorkspaceItemCreator mWorkspaceItemCreator;
	}
}
