using Torrovio.Testing.Services;
using System;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods to and events for changes to test cases.
    /// </summary>
    public interface ITestCaseChangeService
    {
        /// <summary>
        /// Occurs when test cases are changed.
        /// </summary>
        event EventHandler<TestCaseChangedEventArgs> TestCaseChanged;

        /// <summary>
        /// Occurs when automation signature is changed.
        /// </summary>
        event EventHandler<ItemSelectionChangedEventArgs> AutomationSignatureChanged;
    }
}
