/*
 * Extends IAutomationDebugger with start and stop control and with test runs of an automation
 * chosen by its string id. It also gives access to the fitting evaluator that reads and writes
 * values during debugging.
 */
using RaltaRix.Automation.Debugging;
using Torrovio.RaltaRix.Models;

namespace RaltaRix.Automation.Design.Debugging
{
    /// <summary>
    /// Provides an API that is suitable for execution of local automations.
    /// </summary>
    public interface IAutomationDebuggerService : IAutomationDebugger
    {
        /// <summary>
        /// Starts the debugger.
        /// </summary>
        /// <param name="attach">Indicates if the debugger should attach to the automated code or not.</param>
        void Start(bool attach);
        /// <summary>
        /// Stops the debugger.
        /// </summary>
        void Stop();
        /// <summary>
        /// Overload of Stop that also takes a TestResult.
        /// </summary>
        void Stop(TestResult result);
        void TestAutomation(string id, bool attach);
        /// <summary>
        /// Fuller overload that also takes parameter values as an object array and a flag for
        /// starting applications.
        /// </summary>
        void TestAutomation(string id, bool attach, object[] paramValues, bool startApplications);
        /// <summary>
        /// Returns the evaluator through which fitting and entry-point parameter values are read
        /// and set.
        /// </summary>
        IFittingEvaluator GetFittingEvaluator();
    }
}
