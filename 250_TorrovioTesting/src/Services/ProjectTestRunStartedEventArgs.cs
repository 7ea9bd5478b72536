/*
 * Carries the test environment description with the event raised when a project test run starts.
 * The constructor throws on null, so handlers such as the console runner's can read its properties
 * without checking.
 */
using System;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Event arguments for when a Project TestRun Starts.
    /// </summary>
    public class ProjectTestRunStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectTestRunStartedEventArgs"/> class.
        /// </summary>
        /// <param name="testEnvironment">Environment the tests were run in.</param>
        public ProjectTestRunStartedEventArgs(Models.TestEnvironment testEnvironment)
        {
            this.TestEnvironment = testEnvironment ?? throw new ArgumentNullException(nameof(testEnvironment));
        }

        /// <summary>
        /// Environment the tests were run in.
        /// </summary>
        public Models.TestEnvironment TestEnvironment { get; }
    }
}
