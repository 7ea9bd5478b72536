/*
 * Message describing an automation summary changing from an old to a new value for an id, with a
 * settable success flag that defaults to true.
 */
using System;

namespace Torrovio.Automation.Design.Messages;

public class AutomationSummaryUpdatedMessage
{
    public AutomationSummaryUpdatedMessage(string id, string oldSummary, string newSummary)
    {
        if (string.IsNullOrEmpty(id))
            throw new ArgumentNullException("id");

        // The old summary is not checked and may be null or empty.
        if (string.IsNullOrEmpty(newSummary))
            throw new ArgumentNullException("newSummary");

        Id = id;
        OldSummary = oldSummary;
        NewSummary = newSummary;
    }

    public string Id { get; private set; }
    public string OldSummary { get; private set; }
    public string NewSummary { get; private set; }
    public bool IsSuccessful { get; set; } = true;
}
