/*
 * A bindable pair of a test case name and one run result for it. Each setter stores the value and
 * raises a change notification every time, even when the value is unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Testing.Models;
using RaltaRix.Design;


namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// A view model for managing test case run results
    /// </summary>
    /// <seealso cref="BindableBase" />
    public class TestCaseResultItemModel : BindableBase
    {
        /// <summary>
        /// Backing fields for the two notifying properties. The names passed to
        /// RaisePropertyChanged are literal strings, so they must be kept in step if the properties
        /// are renamed.
        /// </summary>
        private string mTestCaseName;
        private TestCaseRun mTestCaseResult;

        /// <summary>
        /// Gets or sets the name of the test case.
        /// </summary>
        /// <value>
        /// The name of the test case.
        /// </value>
        public string TestCaseName { get => mTestCaseName; set { mTestCaseName = value; RaisePropertyChanged("TestCaseName"); } }

        /// <summary>
        /// Gets or sets the test case result.
        /// </summary>
        /// <value>
        /// The test case result.
        /// </value>
        public TestCaseRun TestCaseResult { get => mTestCaseResult; set { mTestCaseResult = value; RaisePropertyChanged("TestCaseResult"); } }
    }
}
