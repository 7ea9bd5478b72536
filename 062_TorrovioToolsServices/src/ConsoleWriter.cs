/*
 * Writes messages to the process console. For whole lines only, it then raises LineWritten with
 * the text that was just printed, so other code can observe console output.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Torrovio.RaltaRix;

namespace Torrovio.Tools.Services
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(IConsoleWriter), ServiceType.Unique, SupportedContainers.RaltaRix)]
    public class ConsoleWriter : IConsoleWriter
    {
        public event EventHandler<ConsoleLineEventArgs> LineWritten;

        public void Write(string message)
        {
            Console.Write(message);
        }

        public void WriteLine(string message)
        {
            Console.WriteLine(message);

            // Write does not raise this event, so partial output is never reported.
            LineWritten?.Invoke(this, new ConsoleLineEventArgs(message));
        }
    }

    public class ConsoleLineEventArgs : EventArgs
    {
        public string Line { get; }
        
        public ConsoleLineEventArgs(string line)
        {
            Line = line;
        }
    }
}
