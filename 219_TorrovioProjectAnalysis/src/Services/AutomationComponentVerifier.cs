/*
 * Decides whether an automation file contains both a try block and a catch block, and optionally
 * whether they are linked into the flow. If the file is open in a designer, the model is built
 * from its live automator component; otherwise it is loaded from the file. The service keeps no
 * state beyond its four injected collaborators.
 */
using System;
using System.Linq;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using RaltaRix.Automation;
using TryHost = RaltaRix.Automation.TryHost;

namespace Torrovio.ProjectAnalysis.Services
{
	#region Services

	#region IAutomationComponentVerifier

	[Service(
		typeof(IAutomationComponentVerifier),
		ServiceType.Stateless,
		SupportedContainers.All
		)]
	public class AutomationComponentVerifier : IAutomationComponentVerifier
	{
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IAutomationModelCreator mAutomationModelCreator;
		private readonly IComponentDictionaryService mComponentDictionary;
		private readonly IFileSupportService mFileSupportService;

		public AutomationComponentVerifier(IDesignerIndexService designerIndexService,
			IAutomationModelCreator automationModelCreator, IComponentDictionaryService componentDictionary, IFileSupportService fileSupportService)
		{
			mDesignerIndexService = designerIndexService;
			mAutomationModelCreator = automationModelCreator;
			mComponentDictionary = componentDictionary;
			mFileSupportService = fileSupportService;
		}

		public bool ContainsTryCatchBlocks(FileInformation fileInfo, bool verifyLinks = true)
		{
			if (fileInfo == null)
			{
				throw new ArgumentNullException("fileInfo");
			}

			// Files that are not automations, or whose path does not map to the Open file type,
			// return false before any model is built.
			if (fileInfo.Type != DesignerType.Automation || mFileSupportService.GetFileType(fileInfo.Path) != KnownFileType.Open)
			{
				return false;
			}

			AutomationModel automationModel;

			// An open designer may hold unsaved edits, so its in-memory automator is used rather
			// than the file on disk.
			if (mDesignerIndexService.IsDesignerOpen(fileInfo.Id))
			{
				IAutomator automator = mComponentDictionary.GetDesignComponent<IAutomator>(new ComponentIdentity(fileInfo.Id), true);
				automationModel = mAutomationModelCreator.GetModel(automator);
			}
			else
			{
				automationModel = mAutomationModelCreator.GetModelFromFile(fileInfo);
			}

			// Deferred query: each Contains call below enumerates the blocks again.
			var blocksTypes = automationModel.Blocks.Select(block => block.ConnectableType);

			// Blocks are matched by comparing their type string with the full type name.
			var isValid = blocksTypes.Contains(typeof(TryHost).FullName) && blocksTypes.Contains(typeof(CatchHost).FullName);

			if (verifyLinks)
			{
				// Only the first try block and first catch block are checked. The try block needs
				// input and output links, and the catch block needs an input link.
				// Short-circuiting on isValid means First never runs when either block is missing,
				// so it cannot throw here.
				isValid = isValid && automationModel.Blocks.First(b => b.ConnectableType == typeof(TryHost).FullName).InputLinks.Any() 
					&& automationModel.Blocks.First(b => b.ConnectableType == typeof(TryHost).FullName).OutputLinks.Any()
					&& automationModel.Blocks.First(b => b.ConnectableType == typeof(CatchHost).FullName).InputLinks.Any();
			}

			return isValid;
		}
	}

	#endregion

	#endregion
}
