namespace Torrovio.Testing
{
    using System;

    /// <summary>
    /// Exception which should be thrown if a test that is running should break
    /// immediately for any reason. The test run will result in a DID NOT COMPLETE.
    /// </summary>
    public class BreakTestExecutionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BreakTestExecutionException"/> type.
        /// </summary>
        /// <param name="message">Message to be recorded for the test.</param>
        public BreakTestExecutionException(string message)
            : base(message)
        {
        }
    }
}
