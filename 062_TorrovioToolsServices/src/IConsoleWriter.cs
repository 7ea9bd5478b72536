/*
 * Abstracts console output; implementations report each completed line to LineWritten subscribers.
 */
using System;

namespace Torrovio.Tools.Services
{
    public interface IConsoleWriter
    {
        void Write(string message);

        void WriteLine(string message);

        event EventHandler<ConsoleLineEventArgs> LineWritten;
    }
}
