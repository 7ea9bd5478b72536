/*
 * Carries the test status and error message reported when a test run completes; both are fixed at
 * construction.
 */
using System;

using RaltaRix = Torrovio.RaltaRix;

namespace Torrovio.Recording.Services
{
    public class TestCompletedEventArgs : EventArgs
    {
        public TestCompletedEventArgs(RaltaRix.Services.TestStatus executionStatus, string errorMessage)
        {
            ExecutionStatus = executionStatus;
            ErrorMessage = errorMessage;
        }

        public RaltaRix.Services.TestStatus ExecutionStatus { get; }

        public string ErrorMessage { get; }
    }
}
