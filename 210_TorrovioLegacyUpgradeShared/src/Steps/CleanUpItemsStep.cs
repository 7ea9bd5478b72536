/*
 * Strips obsolete blocks from design component project files, one file at a time. Automation files
 * lose their document position and scale blocks and every sub-graph group, while globals files
 * lose comparison operator blocks whose instance id is "EMPTY". Each file is loaded, parsed,
 * edited in memory and saved back through the persistence service. The per-file fields record the
 * current file and whether anything was removed, so LogMessage can print a one-time header and
 * UpgradeProcessCompleted can stay silent for files that needed no change. A failure on one file
 * is logged and marks the step as an error without stopping the remaining files.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
	[Service(typeof(ICleanUpItemsStep), ServiceType.InstanceService)]
	public class CleanUpItemsStep : BaseStep, ICleanUpItemsStep, IProjectUpgradeLogger
	{
		public CleanUpItemsStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
		{
			mProjectHelper = projectHelper;
			mPersistenceService = persistenceService;
		}

		public override string Name => "Remove DocumentPosition, DocumentScale & ComparisonOperators.";

		public override string RunDescription => "Remove DocumentPosition, DocumentScale & ComparisonOperators from DesignComponent ProjectFiles.";

		public override string OptionsFlag => nameof(UpgradeOptions.CleanUpItems);

		public override StepResult Run()
		{
			var projectFiles = mProjectHelper.GetDesignComponentProjectFiles();
			var isSuccess = true;

			foreach (var projectFile in projectFiles)
			{
				try
				{
					// Reset per file so the header and completion messages reflect only removals
					// made in this file.
					mIsMsgWritten = false;
					mIsDefaultMsg = false;
					mProjectFile = projectFile;
					var content = mPersistenceService.Load(projectFile);
					var doc = new XDocument().Parse(content);

					var xmlRoot = doc.Root;
					if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
					{
						XElement automatorBlock = xmlRoot.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
						if (automatorBlock == null)
						{
							// An automation file without an automator block is neither saved nor
							// reported as completed.
							continue;
						}
						RemoveDocumentInformation(automatorBlock, DesignCompXmlConsts.DOCUMENT_POSITION_BLOCK);
						RemoveDocumentInformation(automatorBlock, DesignCompXmlConsts.DOCUMENT_SCALE_BLOCK);
						RemoveGroup(automatorBlock, DesignCompXmlConsts.SUB_GRAPHS_BLOCK);
					}
					else if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
					{
						// Matches any element whose local name contains the operator block name,
						// not only an exact match. The results are copied to an array because
						// removing elements while lazily enumerating Descendants would disturb the
						// enumeration.
						var conditionCompBlocks = xmlRoot.Descendants().Where(n => n.Name.LocalName.Contains(DesignCompXmlConsts.COMPARISON_OPERATOR_BLOCK))
							.ToArray();

						foreach (var conditionCompBlock in conditionCompBlocks)
						{
							var instanceIdProperty = conditionCompBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);

							var instanceId = instanceIdProperty?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
							if (instanceId == "EMPTY")
							{
								conditionCompBlock.Remove();
								LogMessage("Removed ComparisonOperators block having UniqueId 'EMPTY' ");
							}
						}
					}
					// Reached for every file that did not skip above, so the file is rewritten
					// even when nothing was removed.
					var updatedContent = doc.Serialize();
					mPersistenceService.Save(projectFile, updatedContent);
				}
				catch (Exception x)
				{
					isSuccess = false;
					LogError<CleanUpItemsStep>(x, $"Error while removing DocumentPosition, DocumentScale & ComparisonOperators from '{projectFile}'.");
				}
				
				// Runs after a caught failure too, but it logs only if at least one removal was
				// reported for this file.
				UpgradeProcessCompleted($"Completed Cleanup Items from '{projectFile}'");
			}

			if (!isSuccess)
			{
				return StepResult.Error;
			}

			return StepResult.Success;
		}

		public void LogMessage(string message)
		{
			// Marks the file as changed so UpgradeProcessCompleted will log its summary line.
			mIsDefaultMsg = true;
			if (!mIsMsgWritten)
			{
				LogDebug<CleanUpItemsStep>($"Started Removing unwanted Items from '{mProjectFile}'");
				mIsMsgWritten = true;
			}

			LogInformation<CleanUpItemsStep>(message);
		}

		public void UpgradeProcessCompleted(string message)
		{
			if (mIsDefaultMsg)
			{
				LogInformation<CleanUpItemsStep>(message);
			}
		}

		private void RemoveDocumentInformation(XElement automatorBlock, string documentInformation)
		{
			XElement documentInformationBlock = automatorBlock.Descendants()
				.FirstOrDefault(n => n.Name.LocalName == documentInformation);

			if (documentInformationBlock == null)
			{
				return;
			}

			documentInformationBlock.Remove();
			LogMessage($"Removed '{documentInformation}' from {DesignCompXmlConsts.AUTOMATOR} block");
		}

		private void RemoveGroup(XElement automatorBlock, string subGraph)
		{
			XElement subGraphsBlock = automatorBlock.Descendants()
				.FirstOrDefault(n => n.Name.LocalName == subGraph);

			if (subGraphsBlock == null)
			{
				return;
			}

			var subGraphBlocks = subGraphsBlock.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.SUB_GRAPH_BLOCK)
				.ToArray();

			foreach (XElement subGraphBlock in subGraphBlocks)
			{
				subGraphBlock.Remove();
				// The attributes are still readable after Remove because the detached element
				// keeps them.
				LogMessage($"Removed 'Group' from '{DesignCompXmlConsts.AUTOMATOR} - SubGraphs' block having PartID = '{subGraphBlock.Attribute(DesignCompXmlConsts.PART_ID_ATTRIBUTE)?.Value}' and Text = '{subGraphBlock.Attribute(DesignCompXmlConsts.TEXT_ATTRIBUTE)?.Value}'");
			}
		}

		private readonly IProjectHelper mProjectHelper;
		private readonly IPersistenceService mPersistenceService;
		private bool mIsDefaultMsg;
		private bool mIsMsgWritten;

		private string mProjectFile = string.Empty;
	}
}
