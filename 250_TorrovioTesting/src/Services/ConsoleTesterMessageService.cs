/*
 * Writes test-run output straight to standard output, one line per call: the given message, a
 * blank line, or a fixed dashed divider. It holds no state, so every transient instance prints
 * identically.
 */
namespace Torrovio.Testing.Services
{
    using Torrovio.RaltaRix;
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A console tester message service for test runs.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service(typeof(IConsoleTesterMessageService), ServiceType.Transient, SupportedContainers.All)]
    public class ConsoleTesterMessageService : IConsoleTesterMessageService
    {
        /// <inheritdoc/>
        public void DisplayMessage(string message)
        {
            Console.WriteLine(message);
        }

        /// <inheritdoc/>
        public void DisplayEmptyLine()
        {
            Console.WriteLine(string.Empty);
        }

        /// <inheritdoc/>
        public void DisplayDivider()
        {
            // Fixed-length divider that frames the header and summary sections of a run.
            Console.WriteLine("-------------------------------------");
        }
    }
}
