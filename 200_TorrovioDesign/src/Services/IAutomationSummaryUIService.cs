/*
 * Declares a summary text round trip: generate the text, store a new one, and apply edits back to
 * the automation given the previous summary, with a Changed event for listeners.
 */
using System;

namespace Torrovio.Design.Services;

public interface IAutomationSummaryUIService
{
    event EventHandler Changed;

    string GenerateSummary();
    void UpdateSummary(string newSummary);
    void UpdateAutomationFromSummary(string oldSummary);
}
