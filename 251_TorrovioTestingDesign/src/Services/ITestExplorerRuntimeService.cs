/*
 * Contract for the service that runs test cases, either one case inside its parent set or many
 * sets together. It reports progress through events when the runtime starts and stops, when
 * automation tests start and complete, and when test cases start, complete or are skipped.
 * IsRunning tells whether the runtime is active, and StopRun halts active cases, forcing them when
 * asked.
 */
using System;
using System.Collections.Generic;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.Services
{
	/// <summary>
	/// Start, completion and skip events each carry their own event-args type, so a handler must be
	/// written for each type separately. RunTestCase needs the parent AutomationTestCaseSet along
	/// with the case, while RunTestCases takes only sets.
	/// </summary>
	public interface ITestExplorerRuntimeService
    {
        /// <summary>
        /// Raised whenever a test case starts
        /// </summary>
        event EventHandler<TestCaseEventArgs> TestCaseRunStarted;
        /// <summary>
        /// Raised whenever a test case completes
        /// </summary>
        event EventHandler<TestCaseRunEventArgs> TestCaseRunCompleted;
        /// <summary>
        /// Raised whenever a test case is skipped
        /// </summary>
        event EventHandler<TestCaseRunSkippedEventArgs> TestCaseRunSkipped;
        /// <summary>
        /// Raised whenever an automation test starts
        /// </summary>
        event EventHandler<AutomationTestEventArgs> AutomationTestRunStarted;
        /// <summary>
        /// Raised whenever an automation test completes
        /// </summary>
        event EventHandler<AutomationTestRunEventArgs> AutomationTestRunCompleted;
        /// <summary>
        /// Raised when the test runtime starts
        /// </summary>
        event EventHandler RuntimeStarted;
        /// <summary>
        /// Raised when the test runtime stops
        /// </summary>
        event EventHandler RuntimeStopped;
        /// <summary>
        /// Identifies whether the runtime is active
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Runs the specified tests
        /// </summary>
        /// <param name="testCase">Test Case to Run</param>
        /// <param name="testCaseSet">Parent Automation Test Case Set</param>
        /// <param name="attachDebugger">Identifies whether the debugger should be attached on completion</param>
        void RunTestCase(TestCase testCase, AutomationTestCaseSet testCaseSet, bool attachDebugger);
        /// <summary>
        /// Runs the specified tests
        /// </summary>
        /// <param name="testCaseSets">Test Case Sets to run</param>
        /// <param name="attachDebugger">Identifies whether the debugger should be attached on completion</param>
        void RunTestCases(IEnumerable<AutomationTestCaseSet> testCaseSets, bool attachDebugger);
        /// <summary>
        /// Stops any active test cases - called when the runtime is stopping
        /// </summary>
        /// <param name="forceStop">Identifies whether to force entities to stop</param>
        void StopRun(bool forceStop = false);
    }
}
