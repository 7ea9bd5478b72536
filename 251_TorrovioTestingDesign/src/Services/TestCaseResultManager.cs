/*
 * Keeps per-automation histories of test case runs by reading an automation's whole result set
 * through the injected loader, changing it in memory and writing the whole set back with
 * UpdateAutomationTestResultSet. Every changing method follows that read, modify, write order, so
 * a change is stored only once the update call runs. Within each test case the newest run sits at
 * index 0, and the history is capped at MAX_RESULTS entries. Adding a run also raises
 * TestCaseResultAdded after the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Testing.Models;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Testing.Services;
using ServiceAttribute=Torrovio.RaltaRix.ServiceAttribute;
using ServiceType=Torrovio.RaltaRix.ServiceType;
using SupportedContainers=Torrovio.RaltaRix.SupportedContainers;


namespace Torrovio.Testing.Design.Services
{
	/// <summary>
	/// The class keeps no mutable state of its own; all result data lives in what the loader
	/// returns and receives.
	/// </summary>
	[Service(typeof(ITestCaseResultManager), ServiceType.Singleton, SupportedContainers.Studio)]
	public class TestCaseResultManager : ITestCaseResultManager
	{
		#region Events

		/// <inheritdoc />
		public event EventHandler<TestCaseRunEventArgs> TestCaseResultAdded;

		#endregion

		#region Fields

		/// <summary>
		/// Cap on stored runs per test case. When a set already holds 10 runs, the last (oldest) is
		/// removed before the new run is inserted at index 0, so the count stays at 10.
		/// </summary>
		private const int MAX_RESULTS = 10;
		private readonly ITestCaseResultLoader mTestCaseResultLoader;

		#endregion


		#region Constructors

		public TestCaseResultManager(ITestCaseResultLoader testCaseResultLoader)
		{
			mTestCaseResultLoader = testCaseResultLoader;
		}
		#endregion

		#region Explicit Implementation of Interface

		/// <inheritdoc />
		public AutomationTestResultSet GetAutomationTestResultSet(ComponentIdentity automationId)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));
			return mTestCaseResultLoader.GetAutomationTestResultSet(automationId);
		}

		/// <inheritdoc />
		public TestCaseResultSet GetTestCaseResultSet(ComponentIdentity automationId, ComponentIdentity testCaseId)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));
			if (ComponentIdentity.IsNullOrEmpty(testCaseId))
				throw new ArgumentNullException(nameof(testCaseId));

			AutomationTestResultSet automation = GetAutomationTestResultSet(automationId);
			// Returns null both when the automation has no stored result set and when no entry
			// matches testCaseId.
			return automation?.TestCaseResultSet.FirstOrDefault(result => result.TestCaseId == testCaseId);
		}
		
		/// <inheritdoc />
		public void DeleteTestCaseResultSet(ComponentIdentity automationId, ComponentIdentity testCaseId)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));
			if (ComponentIdentity.IsNullOrEmpty(testCaseId))
				throw new ArgumentNullException(nameof(testCaseId));

			AutomationTestResultSet automationResultSet = GetAutomationTestResultSet(automationId);

			TestCaseResultSet resultSetToDelete =
				automationResultSet?.TestCaseResultSet.FirstOrDefault(t => t.TestCaseId == testCaseId);
			// Nothing to delete is a silent no-op, and the loader is not written to.
			if (resultSetToDelete == null)
				return;

			automationResultSet.TestCaseResultSet.Remove(resultSetToDelete);
			mTestCaseResultLoader.UpdateAutomationTestResultSet(automationId, automationResultSet);
		}

		/// <inheritdoc />
		public bool AddTestCaseResult(ComponentIdentity automationId, ComponentIdentity testCaseId,
			TestCaseRun testCaseResult)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));
			if (testCaseResult == null)
				throw new ArgumentNullException(nameof(testCaseResult));

			// When nothing is stored yet, a fresh set is created so the first run for an
			// automation can still be saved.
			AutomationTestResultSet automationResultSet = mTestCaseResultLoader.GetAutomationTestResultSet(automationId) ?? new AutomationTestResultSet(automationId);
			TestCaseResultSet testCaseResultSet = automationResultSet.TestCaseResultSet.FirstOrDefault(result => result.TestCaseId == testCaseId);
			if (testCaseResultSet == null)
			{
				// A new test case starts with a one-run history, so the cap check is only needed
				// in the else branch.
				testCaseResultSet = new TestCaseResultSet(testCaseId);
				testCaseResultSet.TestCaseResults.Add(testCaseResult);
				automationResultSet.TestCaseResultSet.Add(testCaseResultSet);
			}
			else
			{
				// With 10 runs stored, index 9 is removed and the new run goes to index 0, keeping
				// newest first.
				if (testCaseResultSet.TestCaseResults.Count >= MAX_RESULTS)
					testCaseResultSet.TestCaseResults.RemoveAt(testCaseResultSet.TestCaseResults.Count - 1);
				testCaseResultSet.TestCaseResults.Insert(0, testCaseResult);
			}
			// The set is written back before the event is raised, so the store already holds the
			// new run when handlers are invoked.
			mTestCaseResultLoader.UpdateAutomationTestResultSet(automationId, automationResultSet);

			// raise the event to signal the addition
			TestCaseResultAdded?.Invoke(this, new TestCaseRunEventArgs(testCaseResult));
			return true;
		}

		/// <inheritdoc />
		public bool UpdateTestCaseModifiedTime(ComponentIdentity automationId, ComponentIdentity testCaseId, TestCaseRun testCaseResult)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));
			if (ComponentIdentity.IsNullOrEmpty(testCaseId))
				throw new ArgumentNullException(nameof(testCaseId));
			if (testCaseResult == null)
				throw new ArgumentNullException(nameof(testCaseResult));
			AutomationTestResultSet automationResultSet = mTestCaseResultLoader.GetAutomationTestResultSet(automationId);
			TestCaseResultSet testCaseResultSet = automationResultSet?.TestCaseResultSet.FirstOrDefault(result => result.TestCaseId == testCaseId);
			if (testCaseResultSet == null)
				return false;
			// Only the newest run (index 0) takes the modified time. With an empty history nothing
			// changes, yet the set is still written back and true is returned.
			var latest = testCaseResultSet.TestCaseResults.FirstOrDefault();
			if (latest!=null)
				latest.TestCaseModifiedTime = testCaseResult.TestCaseModifiedTime;

			mTestCaseResultLoader.UpdateAutomationTestResultSet(automationId, automationResultSet);
			return true;
		}

		/// <inheritdoc />
		public bool UpdateAutomationModifiedTime(ComponentIdentity automationId, DateTime automationModifiedTime)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));
			var automationResultSet = mTestCaseResultLoader.GetAutomationTestResultSet(automationId);
			if (automationResultSet == null)
				return false;
			// Stamps the newest run of every non-null test case set with the automation's modified
			// time. Older runs keep their earlier values.
			automationResultSet.TestCaseResultSet
				.Where(x => x != null)
				.Select(x => x.TestCaseResults.FirstOrDefault())
				.ForEach(x => x.AutomationModifiedTime = automationModifiedTime, false);
			mTestCaseResultLoader.UpdateAutomationTestResultSet(automationId, automationResultSet);
			return true;
		}
		#endregion
	}
	
}
