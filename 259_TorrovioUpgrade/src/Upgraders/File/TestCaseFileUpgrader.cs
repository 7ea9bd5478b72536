/*
 * Rewrites test case resource files, recognised by name, so that each outcome condition's
 * Relationship holds an operator name instead of an older phrase such as 'is equal to'. The JSON
 * is loaded and walked from Resources through the first entry's Value.TestCases to every
 * OutcomeConditions list. It is edited in place and saved back whole. Any failure during load,
 * parse, update or save turns into a false result with no error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Upgrade.Upgraders.File
{
	/// <summary>
	/// Upgrades test case resource files so outcome condition relationships use the compare operator names.
	/// </summary>
	[Service(typeof(ITestCaseFileUpgrader))]
	public class TestCaseFileUpgrader : BaseFileUpgrader, ITestCaseFileUpgrader
	{
		private readonly IPersistenceService mPersistenceService;

		private const string VALUE = "Value";
		private const string TEST_CASES = "TestCases";
		private const string RESOURCES = "Resources";
		private const string RELATIONSHIP = "Relationship";
		private const string OUTCOME_CONDITIONS = "OutcomeConditions";
		private const string TESTCASES_FILE_EXTENSION = "TestCases.pResources";
		/// <summary>
		/// These constants are visible to derived classes and to this assembly; each is used as a
		/// case label below.
		/// </summary>
		protected internal const string LOWER_THAN = "lower than";
		protected internal const string LOWER_THAN_OR_EQUALS = "lower than or equals";
		protected internal const string COMPARE_NOT_STARTS_WITH = "not starts with";
		protected internal const string COMPARE_NOT_ENDS_WITH = "not ends with";
		protected internal const string COMPARE_NOT_CONTAINS = "not contains";

		/// <summary>
		/// Initializes a new instance of the <see cref="TestCaseFileUpgrader" /> class
		/// </summary>
		/// <param name="persistenceService">The persistence service.</param>
		public TestCaseFileUpgrader(IPersistenceService persistenceService)
		{
			mPersistenceService = persistenceService;
		}

		/// <summary>
		/// Determines whether the file should be upgraded by this instance.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance should upgrade; otherwise, <c>false</c>.
		/// </returns>
		public override bool ShouldUpgrade()
		{
			// Matching is by suffix and ignores case, so Login.TestCases.pResources and
			// login.testcases.presources both qualify.
			return FilePath.EndsWith(TESTCASES_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Upgrades the specified file.
		/// </summary>
		/// <param name="errors">Any errors encountered, or <c>null</c> if none.</param>
		/// <returns>
		///   <c>true</c> if the file was successfully upgraded, otherwise <c>false</c>.
		/// </returns>
		public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
		{
			errors = null;
			try
			{
				var content = mPersistenceService.Load(FilePath);
				var rootNode = JObject.Parse(content);
				UpdateRelationships(rootNode);
				// The file is rewritten even when nothing changed, in the indented layout
				// JObject.ToString produces.
				mPersistenceService.Save(FilePath, rootNode.ToString());
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void UpdateRelationships(JObject rootNode)
		{
			// Only the first element of Resources is examined. If any step of the path is missing,
			// the method returns without changes.
			var testCaseList = rootNode[RESOURCES]?.FirstOrDefault()?[VALUE]?[TEST_CASES];
			if (testCaseList == null)
			{
				return;
			}
			foreach (var testCase in testCaseList)
			{
				var outcomeConditionList = testCase[OUTCOME_CONDITIONS];
				if (outcomeConditionList == null)
				{
					continue;
				}
				foreach (var outcomeCondition in outcomeConditionList)
				{
					var relationship = outcomeCondition[RELATIONSHIP];
					var relationshipOldValue = relationship?.Value<string>();
					// Values that already parse as a CompareOperator name are left as they are.
					// Enum.TryParse is case-sensitive here and also accepts numeric text, so a
					// value like '3' is kept unchanged.
					if (Enum.TryParse(relationshipOldValue, out CompareOperator relationshipValue))
					{
						continue;
					}
					// Anything not listed below is written as 'Unknown'. This includes a missing
					// Relationship, since null matches no case, and in that case the property is
					// created.
					var value = "Unknown";
					switch (relationshipOldValue)
					{
						case "is null":
							value = nameof(CompareOperator.IsNull);
							break;
						case "is not null":
							value = nameof(CompareOperator.IsNotNull);
							break;
						case "is equal to":
							value = nameof(CompareOperator.IsEqualTo);
							break;
						case "is not equal to":
							value = nameof(CompareOperator.IsNotEqualTo);
							break;
						case "starts with":
							value = nameof(CompareOperator.StartsWith);
							break;
						case COMPARE_NOT_STARTS_WITH:
							// The negated and 'lower than' targets are string literals, so unlike
							// the nameof cases they are not checked against CompareOperator when
							// compiling. For example, 'lower than or equals' becomes
							// LessThanOrEquals.
							value = "DoesNotStartWith";
							break;
						case "ends with":
							value = nameof(CompareOperator.EndsWith);
							break;
						case COMPARE_NOT_ENDS_WITH:
							value = "DoesNotEndWith";
							break;
						case "contains":
							value = nameof(CompareOperator.Contains);
							break;
						case COMPARE_NOT_CONTAINS:
							value = "DoesNotContain";
							break;
						case "greater than":
							value = nameof(CompareOperator.GreaterThan);
							break;
						case "greater than or equals":
							value = nameof(CompareOperator.GreaterThanOrEquals);
							break;
						case LOWER_THAN:
							value = "LessThan";
							break;
						case LOWER_THAN_OR_EQUALS:
							value = "LessThanOrEquals";
							break;
						case "after":
							value = nameof(CompareOperator.After);
							break;
						case "on or after":
							value = nameof(CompareOperator.OnOrAfter);
							break;
						case "before":
							value = nameof(CompareOperator.Before);
							break;
						case "on or before":
							value = nameof(CompareOperator.OnOrBefore);
							break;
						case "throw":
							value = nameof(CompareOperator.Throw);
							break;
						case "does not throw":
							value = nameof(CompareOperator.DoesNotThrow);
							break;
					}
					outcomeCondition[RELATIONSHIP] = value;
				}
			}
		}
	}
}
