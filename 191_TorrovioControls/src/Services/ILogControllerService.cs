/*
 * Switches logging on or off, either globally or for one named log, reports whether logging is
 * enabled, and lists the log names that the named overloads accept.
 */
using Torrovio.Shared;

namespace Torrovio.Controls.Services;

public interface ILogControllerService
{
    bool Enabled { get; }

    void TurnLoggingOn();

    void TurnLoggingOn(LogLevel level);

    bool TurnLoggingOn(string name, LogLevel level);

    void TurnLoggingOff();

    bool TurnLoggingOff(string name);

    void RestoreLogging();

    string[] GetLogNames();
}
