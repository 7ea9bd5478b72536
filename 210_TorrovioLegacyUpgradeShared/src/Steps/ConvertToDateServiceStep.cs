/*
 * Upgrades design-component project files by moving connectable methods and properties that target
 * the DateTimeUtil component onto a date-time service, then deleting the old component blocks. Run
 * loads and parses each file. For automation files it runs four passes in a fixed order: the
 * method and property passes rewrite blocks and collect the original ids they touched, the
 * connection pass uses those ids to fix connections that still reference them, and the component
 * blocks are removed last. Globals files only have their components removed. LogMessage and
 * UpgradeProcessCompleted share per-file flags, so the start and completion lines are logged only
 * for files where something changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
	/// <summary>
	/// Implements IProjectUpgradeLogger itself, so every rewrite helper reports through LogMessage
	/// and updates the per-file flags that Run resets.
	/// </summary>
	public class ConvertToDateServiceStep : BaseStep, IProjectUpgradeLogger
	{
		private readonly IProjectHelper mProjectHelper;
		private readonly IPersistenceService mPersistenceService;
		/// <summary>
		/// Path of the file being processed, used only in the debug start line written by
		/// LogMessage.
		/// </summary>
		private string mProjectFile = string.Empty;
		/// <summary>
		/// Set by any LogMessage call for the current file; UpgradeProcessCompleted logs only when
		/// it is true.
		/// </summary>
		private bool mIsDefaultMsg;
		/// <summary>
		/// Ensures the debug start line is written at most once per file, before that file's first
		/// change message.
		/// </summary>
		private bool mIsMsgWritten;
		private const string DATETIME_SERVICE = "Torrovio.Controls.Services.IDateTimeService";
		private const string RALTARIX_CONTROL_ELEMENT = "RaltaRix.Controls";
		private const string TORROVIO_CONTROL_ELEMENT = "Torrovio.Controls";
		private const string DATETIME_UTILS_BLOCK = "RaltaRix.Controls.DateTimeUtil";
		private const string TYPE_NAME = "System.DateTime";
		private const string INSTANCE_NAME = "IDateTimeService";
		/// <summary>
		/// Local name of the element that holds a connectable method's ReturnType, read only in the
		/// CompareTo case.
		/// </summary>
		private const string METHOD_SIGHNATURE = "RaltaRix.Automation.MethodSignature";
		private const string LEGACY_DATE_SERVICE = "Torrovio.Controls.Services.ILegacyDateTimeService";

		/// <summary>
		/// Names of DateTime members. A display name that exactly matches one of these, checked
		/// case-sensitively through Enum.IsDefined, is mapped to LEGACY_DATE_SERVICE; any other
		/// display name is mapped to DATETIME_SERVICE.
		/// </summary>
		public enum LegacyDateTimeService
		{
			CompareTo,
			Date,
			Equals,
			Day,
			DayOfWeek,
			DayOfYear,
			Hour,
			Millisecond,
			Minute,
			Month,
			Second,
			Ticks,
			TimeOfDay,
			Year,
			Add,
			AddDays,
			AddHours,
			AddMilliseconds,
			AddMinutes,
			AddMonths,
			AddYears,
			AddSeconds,
			AddTicks,
			Compare,
			IsDaylightSavingTime,
			Parse,
			Subtract,
			ToLongDateString,
			ToLongTimeString,
			ToShortDateString,
			ToShortTimeString,
			ToString,
			TryParse
		}

		public ConvertToDateServiceStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
		{
			mProjectHelper = projectHelper;
			mPersistenceService = persistenceService;
		}

		public override string Name => "Convert DateTimeUtils to DateTimeService.";

		public override string RunDescription => "Convert DateTimeUtils to DateTimeService of design component files.";

		public override string OptionsFlag => "UpdateDateTimeUtils";

		public override StepResult Run()
		{
			IEnumerable<string> projectFiles = mProjectHelper.GetDesignComponentProjectFiles();
			// Becomes false after any failed file but never stops the loop, so the remaining files
			// are still converted and the step reports Error at the end.
			bool nextProjectFile = true;
			foreach (string projectFile in projectFiles)
			{
				try
				{
					// The log flags and current path are per file and must be reset before
					// anything can call LogMessage.
					mIsMsgWritten = false;
					mIsDefaultMsg = false;
					mProjectFile = projectFile;
					string projectXmlContent = mPersistenceService.Load(projectFile);
					XDocument document = new XDocument().Parse(projectXmlContent, false);
					XElement rootElement = document.Root;
					// The extension check is case-insensitive, so names such as X.AUTOMATION and
					// x.automation take the same branch.
					if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
					{
						List<string> connectableMethodCollection = new List<string>();
						List<string> connectablePropertiesCollection = new List<string>();
						// Order matters: the two collecting passes must fill the id lists before
						// UpdateConnectionBlock reads them, and component removal runs last.
						UpdateConnectableMethod(rootElement, connectableMethodCollection);
						DeprecatedThisPropertiesBlock(rootElement, connectablePropertiesCollection);
						UpdateConnectionBlock(rootElement, connectableMethodCollection,connectablePropertiesCollection);
						RemoveDateTimeUtilsBlock(rootElement, projectFile);
					}
					if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
					{
						RemoveDateTimeUtilsFromGlobals(rootElement, projectFile);
					}
					// Every file that parsed is serialized and saved, whether or not any pass
					// changed it.
					string processedContent = document.Serialize();
					mPersistenceService.Save(projectFile, processedContent);
				}
				catch (Exception e)
				{
					// A failure skips the Save call, so a file whose processing threw is left as
					// it was on disk.
					nextProjectFile = false;
					this.LogError(e, $"Error while converting DateTimeUtils to DateTimeService for '{projectFile}'.");
				}
				// Runs after both success and a caught failure, but prints only if LogMessage ran
				// for this file.
				UpgradeProcessCompleted($"Completed Converting DateTimeUtils to DateTimeService for '{projectFile}'");
			}
			if (!nextProjectFile)
			{
				return StepResult.Error;
			}
			return StepResult.Success;
		}

		/// <summary>
		/// Every change message sets mIsDefaultMsg. The first one for a file is preceded by a debug
		/// line that names mProjectFile.
		/// </summary>
		public void LogMessage(string message)
		{
			mIsDefaultMsg = true;
			if (!mIsMsgWritten)
			{
				this.LogDebug($"Started Converting DateTimeUtils to DateTimeService for '{mProjectFile}'");
				mIsMsgWritten = true;
			}
			this.LogInformation(message);
		}

		public void UpgradeProcessCompleted(string message)
		{
			if (mIsDefaultMsg)
			{
				this.LogInformation(message);
			}
		}

		/// <summary>
		/// Handles connectable-properties blocks whose instance type contains the DateTimeUtil
		/// block name and whose member details contain "This". Each one's original id is recorded
		/// for UpdateConnectionBlock, and its id attribute is rewritten by swapping the
		/// CONNECTABLE_PROPERTIES_NODE token for the DEPRECATED_NODE token. Blocks missing either
		/// value are skipped.
		/// </summary>
		private void DeprecatedThisPropertiesBlock(XElement rootNode,List<string> connectablePropertiesCollection) 
		{
			XElement[] connectableProperties = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
			foreach (XElement connectableUniqueIds in connectableProperties)
			{
				XElement instanceTypeNode = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
				string instanceType = instanceTypeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
				XElement memmberDetailsNode = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
				string memmberDetails = memmberDetailsNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
				if (instanceType != null && memmberDetails != null && instanceType.Contains(DATETIME_UTILS_BLOCK) && memmberDetails.Contains("This"))
				{
					string uniqueId = connectableUniqueIds.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
					if (uniqueId != null)
					{
						//Update ConnectableProperties Block
						LogMessage($"Updating Deprecated Id for 'This properties' ConnectableProperties Block'");
						// The original id is stored, not the rewritten one, because connection
						// blocks still carry the original id.
						connectablePropertiesCollection.Add(uniqueId);
						string deprecatedUniqueId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
						connectableUniqueIds?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedUniqueId);
					}
				}
			}
		}

		/// <summary>
		/// Looks only inside the first automator element. Each connection's connectable id is
		/// matched by substring against the ids collected earlier. Method ids get the instance name
		/// set to INSTANCE_NAME, or are deprecated when the display name is ResetState. Property
		/// ids are deprecated.
		/// </summary>
		private void UpdateConnectionBlock(XContainer rootNode,List<string> connectableMethodCollection,List<string> connectablePropertiesCollection)
		{
			XElement automatorNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
			if (automatorNode == null)
			{
				return;
			}
			XElement[] connectionNodes = automatorNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
			foreach (XElement connectionNode in connectionNodes)
			{
				XElement connectableIdNode = connectionNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
				if (connectableIdNode != null)
				{
					string connectableUniqueId = connectableIdNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
					if (!string.IsNullOrEmpty(connectableUniqueId))
					{
						XElement displayNameNode = connectionNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
						string displayNameValue = displayNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
						// Uses else-if, so an id that contains both the method token and the
						// properties token is handled only as a method connection.
						if (connectableUniqueId.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
						{
							//Update ConnectionBlock When ConnectableMethodBlock is updated
							foreach (string connectableMethodId in connectableMethodCollection)
							{
								// The match is a substring test, so a collected id matches any
								// connection id that embeds it. The break stops after the first
								// match, so each connection is changed at most once.
								if (connectableUniqueId.Contains(connectableMethodId))
								{
									XElement instanceNameNode = connectionNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
									if (displayNameValue == "ResetState")
									{
										//ResetState() ConnectionBlock properties set to deprecated.
										SetDeprecationConnectionBlock(displayNameValue, connectableUniqueId, connectableIdNode);
									}
									else
									{
										LogMessage($"Updating InstanceName for '{displayNameValue}()' ConnectionBlock to '{INSTANCE_NAME}'");
										// If the connection has no instance-name element, nothing
										// is set, but the message above is still logged.
										instanceNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
									}
									break;
								}
							}
						}
						else if (connectableUniqueId.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
						{
							//Update ConnectionBlock When ConnectableProperties is updated
							foreach (string connectablePropertyId in connectablePropertiesCollection)
							{
								if(connectableUniqueId.Contains(connectablePropertyId))
								{
									LogMessage($"Updating Deprecated Id for 'This {displayNameValue}' ConnectionBlock");
									string deprecatedConnectableUniqueId = connectableUniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
									connectableIdNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecatedConnectableUniqueId);
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike RemoveDateTimeUtilsBlock, this searches only under the first component element.
		/// If there is no such element, the null-conditional chain yields null and the method
		/// returns without changes.
		/// </summary>
		private void RemoveDateTimeUtilsFromGlobals(XElement rootNode, string projectFile)
		{
			XElement componentsNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
			// ToArray captures the matches before any Remove call, so removing elements does not
			// disturb the query being enumerated.
			XElement[] dateTimeComponents = componentsNode?.Descendants().Where(n => n.Name.LocalName == DATETIME_UTILS_BLOCK).ToArray();
			if(dateTimeComponents == null || !dateTimeComponents.Any())
			{
				return;
			}
			foreach (XElement dateTimeComponent in dateTimeComponents)
			{ 
				string dateTimeUtilsName = dateTimeComponent.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
				LogMessage($"Removing DateTimeUtils block - '{dateTimeUtilsName}' from '{projectFile}'");
				dateTimeComponent.Remove();
			}
		}

		/// <summary>
		/// Rewrites the connectable id value of a connection by replacing the
		/// CONNECTABLE_METHOD_NODE token with DEPRECATED_NODE. It mirrors
		/// SetDeprecatedConnectableMethod, so both sides of the link carry the deprecated form.
		/// </summary>
		private void SetDeprecationConnectionBlock(string displayNameValue, string uniqueId,XElement connectableUniqueId)
		{
			LogMessage($"Updating Deprecated Id for '{displayNameValue}()' ConnectionBlock");
			string deprecatedUniqueId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
			connectableUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecatedUniqueId);
		}

		/// <summary>
		/// Handles connectable-method blocks whose instance type equals the DateTimeUtil block name
		/// exactly, unlike the Contains test used for properties. Blocks with an empty or missing
		/// display name are skipped and never recorded.
		/// </summary>
		private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
		{ 
			XElement[] connectableMethodBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();
			foreach (XElement connectableUniqueIds in connectableMethodBlocks)
			{
				XElement instanceTypeNode = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
				string instanceType = instanceTypeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
				if (instanceType != null && instanceType == DATETIME_UTILS_BLOCK)
				{
					string connectableMethodId = connectableUniqueIds.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
					XElement componentNameNode = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
					XElement instanceUniqueIdNode = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
					XElement displayNameNode = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
					string displayNameValue = displayNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
					if (!string.IsNullOrEmpty(displayNameValue))
					{
						if (displayNameValue == "ResetState")
						{
							//ResetState() ConnectableMethod block properties set to deprecated.
							SetDeprecatedConnectableMethod(connectableMethodCollection, connectableMethodId, connectableUniqueIds, displayNameValue);

						}
						else
						{
							// Only display names that are LegacyDateTimeService members get the
							// CompareTo and Equals special cases. All non-ResetState names fall
							// through to UpdateConnectableMethodBlock.
							if(Enum.IsDefined(typeof(LegacyDateTimeService), displayNameValue))
							{
								if(displayNameValue == nameof(LegacyDateTimeService.CompareTo))
								{
									XElement methodSignature = connectableUniqueIds.Descendants().FirstOrDefault(n => n.Name.LocalName == METHOD_SIGHNATURE);
									XElement returnType = methodSignature.Descendants().FirstOrDefault(n => n.Name.LocalName == "ReturnType");
									string returnTypeValue = returnType.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
									// A CompareTo that does not return System.Int32 is rewritten
									// as text. A CompareTo that does return System.Int32 skips
									// this branch and is handled by the common update below.
									if(returnTypeValue != "System.Int32")
									{
										//Update ConnectableMethodBlock
										UpdateConnectableMethodBlock(connectableMethodCollection, connectableMethodId, instanceUniqueIdNode, displayNameValue, componentNameNode, instanceTypeNode);
										string connectableMethod = connectableUniqueIds.ToString();
										connectableMethod = connectableMethod.Replace(RALTARIX_CONTROL_ELEMENT, TORROVIO_CONTROL_ELEMENT);
										connectableMethod = connectableMethod.Replace(DATETIME_UTILS_BLOCK, LEGACY_DATE_SERVICE);
										// After the first Replace turns a block name into
										// Torrovio.Controls.DateTimeUtil, this bare replacement
										// yields Torrovio.Controls.Services.LegacyDateTimeService.
										connectableMethod = connectableMethod.Replace("DateTimeUtil", "Services.LegacyDateTimeService");
										XElement element = new XDocument().Parse(connectableMethod, false).Root;
										// The loop walks an array taken beforehand, so replacing
										// the current element does not disturb iteration. The
										// continue prevents the common update from running on the
										// now-detached element.
										connectableUniqueIds.ReplaceWith(element);
										LogMessage($"For ReturnType-'{returnTypeValue}', Updating '{displayNameValue}()' ConnectableMethod properties to '{LEGACY_DATE_SERVICE}' ");
										continue;
									}
								}
								if (displayNameValue == nameof(LegacyDateTimeService.Equals))
								{
									// Every TypeName found under a parameter prototype is set to
									// System.DateTime, and one message is logged per prototype.
									IEnumerable<XElement> parameterPrototypes = connectableUniqueIds.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE);
									foreach (XElement parameterPrototype in parameterPrototypes)
									{
										XElement typenameNode = parameterPrototype.Descendants().FirstOrDefault(n => n.Name.LocalName == "TypeName");
										typenameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, TYPE_NAME);
										LogMessage($"Updating TypeName for '{displayNameValue}()' to '{TYPE_NAME}' ConnectableMethod");
									}
								}
							}
							 
							//Update ConnectableMethodBlock
							UpdateConnectableMethodBlock(connectableMethodCollection, connectableMethodId, instanceUniqueIdNode, displayNameValue, componentNameNode, instanceTypeNode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Records the method id and points the block at the service: InstanceUniqueId becomes
		/// "EMPTY", ComponentName becomes INSTANCE_NAME, and InstanceTypeName is chosen by enum
		/// membership. For example, AddDays maps to LEGACY_DATE_SERVICE, while any name outside the
		/// enum maps to DATETIME_SERVICE. Callers only pass non-empty display names.
		/// </summary>
		private void UpdateConnectableMethodBlock(List<string> connectableMethodCollection, string connectableMethodId, XElement instanceUniqueId, string displayNameValue, XElement componentName,XElement instanceTypeName)
		{
			if (connectableMethodId != null)
			{
				connectableMethodCollection.Add(connectableMethodId);
			}
			instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
			componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
			LogMessage($"Updating ComponentName for '{displayNameValue}()' Connectable Method block to '{INSTANCE_NAME}' and InstanceUniqueId to 'EMPTY'");
			if (Enum.IsDefined(typeof(LegacyDateTimeService), displayNameValue))
			{
				instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, LEGACY_DATE_SERVICE);
				LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' Connectable Method block to '{LEGACY_DATE_SERVICE}' ");
			}
			else
			{
				instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DATETIME_SERVICE);
				LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' Connectable Method block to '{DATETIME_SERVICE}' ");
			}
		}

		/// <summary>
		/// Marks a ResetState method block as deprecated by rewriting its id. If the id is null,
		/// SetAttributeValue with null removes the attribute, and nothing is recorded.
		/// </summary>
		private void SetDeprecatedConnectableMethod(List<string> connectableMethodCollection, string connectableMethodId,XElement connectableMethod, string displayNameValue)
		{
			string deprecatedConnectableMethodId = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
			connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedConnectableMethodId);
			if (connectableMethodId != null)
			{
				// The original id is recorded so that UpdateConnectionBlock can find connections
				// that still use it and deprecate them through SetDeprecationConnectionBlock.
				connectableMethodCollection.Add(connectableMethodId);
			}
			LogMessage($"Updating Deprecated Id for '{displayNameValue}' ConnectableMethod block");
		}

		/// <summary>
		/// Searches the whole automation document for elements whose local name is the DateTimeUtil
		/// block name and removes them, logging each one's name attribute. It runs after the other
		/// passes in Run.
		/// </summary>
		private void RemoveDateTimeUtilsBlock(XElement rootNode, string projectFile)
		{
			XElement[] dateTimeComponents = rootNode.Descendants().Where(n => n.Name.LocalName == DATETIME_UTILS_BLOCK).ToArray();
			if (!dateTimeComponents.Any())
			{
				return;
			}
			foreach (XElement dateTimeComponent in dateTimeComponents)
			{ 
				string dateTimeUtilsName = dateTimeComponent.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
				LogMessage($"Removing DateTimeUtils block - '{dateTimeUtilsName}' from '{projectFile}'");
				dateTimeComponent.Remove();
			}
			
		}
	}
}
