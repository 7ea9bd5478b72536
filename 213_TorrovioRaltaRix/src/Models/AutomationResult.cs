/*
 * Carries the outcome of one automation run: its identifier, returned value, argument values and
 * the exit point reached, plus either a unit test result or exception details. All members are
 * read-only and set only by the two constructors. ThrewException is derived from whether an
 * exception is stored rather than kept as a separate flag.
 */
using System;

namespace Torrovio.RaltaRix.Models
{
    /// <summary>
    /// Represents the result of an automation execution.
    /// </summary>
    public class AutomationResult
    {
        /// <summary>
        /// Gets the automation ID.
        /// </summary>
        public string AutomationId { get; }
        
        /// <summary>
        /// Gets the result returned by the automation.
        /// </summary>
        public object Result { get; }
        
        /// <summary>
        /// Gets the parameter values passed to the automation.
        /// </summary>
        public object[] ParameterValues { get; }
        
        /// <summary>
        /// Gets the exit point executed.
        /// </summary>
        public string ExitPointExecuted { get; }
        
        /// <summary>
        /// Gets the automation ID where the exception occurred.
        /// </summary>
        public string ExceptionAutomationId { get; } = string.Empty;
        
        /// <summary>
        /// Gets the link ID where the exception occurred.
        /// </summary>
        public int ExceptionLinkId { get; } = -1;
        
        /// <summary>
        /// Gets a value indicating whether an exception was thrown.
        /// </summary>
        public bool ThrewException => ExceptionThrown != null;
        
        /// <summary>
        /// Gets the exception that was thrown.
        /// </summary>
        public Exception ExceptionThrown { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationResult"/> class.
        /// </summary>
        /// <param name="automationId">The automation ID.</param>
        /// <param name="result">The result returned by the automation.</param>
        /// <param name="parameterValues">The parameter values passed to the automation.</param>
        /// <param name="exitPointExecuted">The exit point executed.</param>
        /// <param name="unitTestResult">The unit test result.</param>
        public AutomationResult(string automationId, object result, object[] parameterValues, string exitPointExecuted, UnitTestResult unitTestResult)
        {
            // An empty identifier is rejected as well, and both cases raise ArgumentNullException.
            if (string.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            AutomationId = automationId;
            Result = result;
            ParameterValues = parameterValues;
            ExitPointExecuted = exitPointExecuted;
            // The exception constructor always passes null here, so an instance never carries both
            // a unit test result and exception details.
            this.UnitTestResult = unitTestResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationResult"/> class with exception information.
        /// </summary>
        /// <param name="automationId">The automation ID.</param>
        /// <param name="result">The result returned by the automation.</param>
        /// <param name="parameterValues">The parameter values passed to the automation.</param>
        /// <param name="exitPointExecuted">The exit point executed.</param>
        /// <param name="exceptionThrown">The exception that was thrown.</param>
        /// <param name="exceptionAutomationId">The automation ID where the exception occurred.</param>
        /// <param name="exceptionLinkId">The link ID where the exception occurred.</param>
        public AutomationResult(string automationId, object result, object[] parameterValues, string exitPointExecuted, Exception exceptionThrown, string exceptionAutomationId, int exceptionLinkId) : this(automationId, result, parameterValues, exitPointExecuted, (UnitTestResult)null)
        {
            // The chained constructor runs first, so the same automationId check applies.
            // exceptionThrown may itself be null, in which case ThrewException stays false even
            // though exception location fields were supplied.
            ExceptionThrown = exceptionThrown;
            // These overwrite the initializer defaults of an empty string and -1, so a null
            // exceptionAutomationId is stored as null rather than left empty.
            ExceptionAutomationId = exceptionAutomationId;
            ExceptionLinkId = exceptionLinkId;
        }
        /// <summary>
        /// Gets the unit test result.
        /// </summary>
        public UnitTestResult UnitTestResult { get; }
    }
}
