/*
 * Message saying whether an automation summary with a given id was accepted; construction fails on
 * a null or empty id.
 */
using System;

namespace Torrovio.Automation.Design.Messages;

public class AutomationSummaryCompletedMessage
{
    public AutomationSummaryCompletedMessage(string id, bool accepted)
    {
        if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

        Id = id;
        Accepted = accepted;
    }

    public string Id { get; private set; }
    public bool Accepted { get; }
}
